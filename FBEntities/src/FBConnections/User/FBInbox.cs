/*
 * Connection for mail threads: the constructor sets type "inbox" and an empty FBMail list.
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
    public class FBInbox : FBConnection
    {
        public FBInbox()
        {
            type = "inbox";
            data = new List<FBMail>();
        }

        public List<FBMail> data;
    }
}
