/*
 * Three plain data holders filled by FBParseUtilities. FBPlace names a place and nests an
 * FBLocation, which holds street address parts and coordinates. FBApplication pairs an id with a
 * name and is the type of the application field in notification entries.
 */
namespace FBEntities.FBObjects {
    using Newtonsoft.Json.Linq;

    public class FBPlace : IFBObject {
        public string id;
        public string name;
        public FBLocation location;

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }
    }

    public class FBLocation : IFBObject {
        public string street;
        public string city;
        public string state;
        public string country;
        public string zip;
        public double latitude;
        public double longitude;

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }
    }

    public class FBApplication : IFBObject {
        public string id;
        public string name;

        public void Parse(JObject text) {
            FBParseUtilities.Parse(text, this);
        }
    }
}
