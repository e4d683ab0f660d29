/*
 * Connection for posts the user is tagged in, stored as FBPost entries under type "tagged".
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBTagged : FBConnection
    {
        public FBTagged()
        {
            type = "tagged";
            data = new List<FBPost>();
        }

        public List<FBPost> data;
    }
}
