using System;
using Newtonsoft.Json.Linq;

namespace FBEntities.FBObjects
{
    /// <summary>
    /// A Graph object that fills itself from its JSON.
    /// </summary>
    public interface IFBObject
    {
        void Parse(JObject o);
    }

    /// <summary>
    /// An object that tells when it has been filled again.
    /// </summary>
    public interface IFBUpdatable : IFBObject
    {
        event UpdateEventHandler Updated;
    }

    public delegate void UpdateEventHandler(object sender, EventArgs e);

    /// <summary>
    /// A Graph object known by its id and name, such as a school or a home town.
    /// </summary>
    public class FBObject : IFBObject
    {
        public string id;
        public string name;

        public void Parse(JObject o)
        {
            FBParseUtilities.Parse(o, this);
        }
    }

    /// <summary>
    /// Something that can be done with a post, such as "Like" or "Comment".
    /// </summary>
    public class FBAction : FBObject
    {
    }

    public class FBGroup : FBObject
    {
    }
}
