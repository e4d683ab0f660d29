/*
 * Connection for a user's albums: the constructor sets type "albums" and an empty FBAlbum list.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBAlbums : FBConnection
    {
        public FBAlbums()
        {
            type = "albums";
            data = new List<FBAlbum>();
        }

        public List<FBAlbum> data;
    }
}
