/*
 * Connection for a group's members, stored as FBProxyPerson entries under type "members".
 */
using System.Collections.Generic;
using FBEntities.FBObjects;

namespace FBEntities.FBConnections.User
{
	public class FBMembers : FBConnection
	{
        public FBMembers()
        {
            type = "members";
            data = new List<FBProxyPerson>();
        }

        public List<FBProxyPerson> data;
	}
}
