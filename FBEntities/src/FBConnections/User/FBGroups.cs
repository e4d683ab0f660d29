/*
 * Connection for a user's groups: the constructor sets type "groups" and an empty FBGroup list.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBGroups : FBConnection
    {
        public FBGroups()
        {
            type = "groups";
            data = new List<FBGroup>();
        }

        public List<FBGroup> data;
    }
}
