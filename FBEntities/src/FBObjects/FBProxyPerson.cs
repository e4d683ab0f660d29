/*
 * Lightweight person reference with an id, name, category and picture URL. The id constructor
 * fills name and category from the cached friends list when the person is found there. FBFrom is
 * the same type and serves as a post's author, and FBTo holds a list of recipients.
 */
using System.Collections.Generic;
using System.Linq;
using FBEntities.FBConnections.User;
using Newtonsoft.Json.Linq;

namespace FBEntities.FBObjects
{
    public class FBProxyPerson : IFBObject
    {
        public FBProxyPerson()
        {
        }

        public FBProxyPerson(string personId)
        {
            id = personId;
            Picture = new FBPicture(id);
 
            // Each call reads and parses the whole friends cache; when nothing matches, only id
            // and Picture are set.
            FBFriends f = new FBFriends();
            f.ParseCached();
            var res = f.data.FirstOrDefault(p => p.id == personId);
            if (res == null)
                return;
            name = res.name;
            category = res.category;
        }

        public FBEntities.FBConnections.User.FBPicture Picture;
        
        public string category;
        
        public string id;
        
        public string name;
        
        public string status;

        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
            // Picture is rebuilt after parsing, so its URL uses the id read from the JSON.
            Picture = new FBPicture(id);
        }

        public FBEntities.FBObjects.User.FBPerson ToPerson()
        {
            return new User.FBPerson()
            {
                id = id,
                name = name
            };
        }
    }

    public class FBFrom : FBProxyPerson
    {
        public FBFrom()
            : base()
        {
        }
    }

    public class FBTo : IFBObject
    {
        public FBTo()
        {
            data = new List<FBProxyPerson>();
        }

        public List<FBProxyPerson> data;

        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
        }
    }
}
