/*
 * Connection for a user's photos: type "photos", an empty FBPhoto list and a paging field declared
 * here.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBPhotos : FBConnection
    {
        public FBPhotos()
        {
            type = "photos";
            data = new List<FBPhoto>();
        }

        public List<FBPhoto> data;

        public FBPaging paging;
    }
}
