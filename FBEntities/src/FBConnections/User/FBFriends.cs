/*
 * Friends connection holding FBProxyPerson entries; ParseCached reads the "friends" cache entry
 * and parses it as JSON, and leaves the list empty when nothing is cached.
 */
using System;
using System.Collections.Generic;
using FBEntities.FBObjects;
using Newtonsoft.Json.Linq;

namespace FBEntities.FBConnections.User
{
    public class FBFriends : FBConnection
    {
        public FBFriends()
        {
            type = "friends";
			data = new List<FBProxyPerson>();
        }

        public List<FBProxyPerson> data;

        internal void ParseCached()
        {
            var d = FBCache.GetCache("friends");
		
            if (String.IsNullOrEmpty(d))
                return;
			
            var o = JObject.Parse(d);
            Parse(o);
        }
    }
}
