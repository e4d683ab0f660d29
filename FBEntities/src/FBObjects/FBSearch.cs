/*
 * Search result page parsed from Graph JSON into a list of FBPost entries and paging data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FBEntities.FBObjects
{
    public class FBSearch : IFBObject
    {
        public FBSearch()
        {
            data = new List<FBPost>();
        }

        public List<FBPost> data;

        public FBPaging paging;
        
        public void Parse(JObject o)
        {
            FBParseUtilities.Parse(o, this);
        }
    }
}
