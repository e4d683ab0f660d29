using System.Collections.Generic;
using FBEntities.FBObjects;
using Newtonsoft.Json.Linq;

namespace FBEntities.FBConnections
{
    /// <summary>
    /// A connection of an owner id, read from JSON like an object.
    /// </summary>
    public interface IFBConnection : IFBObject
    {
    }

    /// <summary>
    /// The people who like an object, path segment likes, with their total count.
    /// </summary>
    public class FBLikesConnection : FBConnection
    {
        public FBLikesConnection()
        {
            type = "likes";
            data = new List<FBProxyPerson>();
        }

        public int count;
        public List<FBProxyPerson> data;
    }
}
