/*
 * Connection for status updates: the constructor sets type "statuses" and an empty FBStatus list.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBStatuses : FBConnection
    {
        public FBStatuses()
        {
            type = "statuses";
            data = new List<FBStatus>();
        }

        public List<FBStatus> data;
    }
}
