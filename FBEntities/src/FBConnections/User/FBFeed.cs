/*
 * Connection for a user's feed: type "feed", an empty FBPost list and a paging field declared
 * here.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBFeed : FBConnection
    {
        public FBFeed()
        {
            type = "feed";
            data = new List<FBPost>();
        }

        public List<FBPost> data;

        public FBPaging paging;
    }
}
