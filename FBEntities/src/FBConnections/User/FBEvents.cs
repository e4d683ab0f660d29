/*
 * Connection for a user's events: the constructor sets type "events" and an empty FBEvent list.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBEvents : FBConnection
    {
        public FBEvents()
        {
            type = "events";
            data = new List<FBEvent>();
        }

        public List<FBEvent> data;
    }
}
