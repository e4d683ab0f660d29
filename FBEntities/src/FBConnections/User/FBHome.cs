/*
 * Connection for the home stream: type "home", an empty FBPost list and a paging field declared
 * here.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBHome : FBConnection
    {
        public FBHome()
        {
            type = "home";
            data = new List<FBPost>();
        }

        public List<FBPost> data;

        public FBPaging paging;
    }
}
