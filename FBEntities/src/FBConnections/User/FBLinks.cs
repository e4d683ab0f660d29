/*
 * Connection for a user's links, stored as FBPost entries under type "links".
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBLinks : FBConnection
    {
        public FBLinks()
        {
            type = "links";
            data = new List<FBPost>();
        }

        public List<FBPost> data;
    }
}
