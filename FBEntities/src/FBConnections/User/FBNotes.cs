/*
 * Connection for a user's notes: the constructor sets type "notes" and an empty FBNote list.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBNotes : FBConnection
    {
        public FBNotes()
        {
            type = "notes";
            data = new List<FBNote>();
        }

        public List<FBNote> data;
    }
}
