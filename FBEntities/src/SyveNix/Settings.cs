using System;

namespace SyveNix
{
    /// <summary>
    /// The program's settings and its English texts. Every Graph and REST address is built as
    /// https://graph.{Domain}.com/... or https://api.{Domain}.com/...; the environment variable
    /// SYVENIX_DOMAIN replaces "facebook", for example with "stub@localhost:8443/fb" for a server
    /// on this machine (the part before '@' is dropped from the address).
    /// </summary>
    public static class Settings
    {
        public static string Domain = Environment.GetEnvironmentVariable("SYVENIX_DOMAIN") ?? "facebook";

        /// <summary>
        /// The picture files offered for upload: lower-case extensions, comma-separated.
        /// </summary>
        public static string pictureFileExtensions = "jpg,jpeg,png,gif,bmp";

        public static class LocalizationStrings
        {
            public static string webLogin = "Log in on the web";
            public static string incorrectPassword = "Incorrect e-mail or password.";
            public static string serverTimeout = "The server did not answer in time.";
            public static string unknownError = "An unknown error occurred.";

            public static string uploadPhotosHeader = "Upload Photos";
            public static string choosePicture = "Choose a picture";
            public static string noPicture = "No picture chosen";
            public static string uploadPictureButton = "Upload the picture";
            public static string percentImageUpload = "Upload progress";
            public static string photoUploadError = "The picture could not be uploaded.";
            public static string photoUploadSuccess = "The picture was uploaded.";
            public static string pickAFile = "Choose a picture first.";

            public static string Loading = "Loading...";

            public static string dayAgo = "day ago";
            public static string daysAgo = "days ago";
            public static string hourAgo = "hour ago";
            public static string hoursAgo = "hours ago";
            public static string minAgo = "minute ago";
            public static string minsAgo = "minutes ago";
            public static string secAgo = "second ago";
            public static string secsAgo = "seconds ago";
            public static string momentsAgo = "moments ago";

            // Shown after a count, as in "(3) Comments".
            public static string Comment = " Comment";
            public static string Comments = " Comments";
            public static string Like = " Like";
            public static string Likes = " Likes";
        }
    }
}
