/*
 * A Sense item that only adds a settable Owner reference to another item.
 */
namespace XFSenseUI.XFItems
{
    public class SenseControl : SenseItemBase
    {
        #region Properties
        public SenseItemBase Owner { get; set; }
        #endregion

        #region Constructor
        public SenseControl()
        {
        }
        #endregion
    }
}
