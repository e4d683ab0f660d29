/*
 * Builds a POST place-search request centred on a latitude/longitude point, and fills `data` from
 * a JSON response by handing the parsed object to FBParseUtilities.
 */
using System.Collections.Generic;
using XFControls.Utils;

namespace FBEntities.FBObjects {
    public class FBPlaces {
        private string _lat;
        private string _lon;
        private string _search;

        public List<FBPlace> data;
        public int Distance = 1000;

        public FBPlaces(string lat, string lon) {
            _lat = lat;
            _lon = lon;
            data = new List<FBPlace>();
        }

        public string Search {
            get => _search;
            set => _search = value;
        }

        public void Parse(string json) {
            // Null or empty input leaves `data` unchanged instead of letting JObject.Parse throw.
            if (string.IsNullOrEmpty(json)) {
                return;
            }

            var jo = Newtonsoft.Json.Linq.JObject.Parse( json );
            FBParseUtilities.Parse( jo, this );
        }

        public WebDownloaderWrapper GetDownloadWrapper() {
            var url = "https://graph." + SyveNix.Settings.Domain + ".com/search";
            var post = new Dictionary<string, string>();
            post.Add( "type", "place" );
            // Without a search term the query is by location and distance only.
            if (!string.IsNullOrEmpty( Search )) post.Add( "search", Search );
            // Comma decimals such as "52,37" become "52.37", since the center value itself uses a
            // comma to separate latitude from longitude.
            var lat = _lat.Replace( ',', '.' );
            var lon = _lon.Replace( ',', '.' );
            post.Add( "center", lat + "," + lon );
            post.Add( "distance", Distance.ToString() );
            post.Add( "access_token", FBParseUtilities.authKeySplit );
            return new WebDownloaderWrapper( url ) { PostData = post };
        }
    }
}
