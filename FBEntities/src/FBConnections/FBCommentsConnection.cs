/*
 * Connection for an object's comments: the constructor sets type "comments" and starts with an
 * empty FBComment list.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections
{
    public class FBCommentsConnection : FBConnection
    {
        public FBCommentsConnection()
        {
            type = "comments";
            data = new List<FBComment>();
        }

        public List<FBComment> data;
    }
}
