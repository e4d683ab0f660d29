/*
 * Holds the people tagged in a check-in, filled from a JSON object through the shared parsing
 * helper.
 */
using System.Collections.Generic;

using System.Windows.Forms;

using Newtonsoft.Json.Linq;

using FBEntities;
namespace FBEntities.FBObjects.User
{
    public class FBCheckinTags : IFBObject
    {

        
        #region IFBObject Members

        public void Parse(JObject text)
        {
            FBParseUtilities.Parse(text, this);
        }

        #endregion
    
        /// <summary>
        /// Starts as an empty list, so code reading it before Parse runs finds no tags rather than
        /// null.
        /// </summary>
        public List<FBProxyPerson> data = new List<FBProxyPerson>();
    }
}
