/*
 * Builds a picture URL for an id when constructed; the class makes no request itself.
 */
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBPicture
    {
        public FBPicture(string id)
        {
            url = "https://graph." + SyveNix.Settings.Domain + ".com/" + id + "/picture?" + FBParseUtilities.authKey;
        }

        public string url;
    }
}
