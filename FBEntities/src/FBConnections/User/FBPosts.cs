/*
 * Connection for a user's posts: the constructor sets type "posts" and an empty FBPost list.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBPosts : FBConnection
    {
        public FBPosts()
        {
            type = "posts";
            data = new List<FBPost>();
        }

        public List<FBPost> data;
    }
}
