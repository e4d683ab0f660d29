/*
 * Connection for checkins: the constructor sets type "checkins" and an empty FBCheckin list;
 * FBPerson also uses it for friends' checkins.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;
using FBEntities.FBObjects.User;

namespace FBEntities.FBConnections.User
{
    public class FBCheckins : FBConnection
    {
        public FBCheckins()
        {
            type = "checkins";
            data = new List<FBCheckin>();
        }

        public List<FBCheckin> data;
    }
}
