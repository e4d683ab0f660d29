/*
 * Three modal buttons that differ only in their label and in the click result each reports: Yes,
 * No or Cancel.
 */
using XFControls.XFPanels.XFPanelItems;

namespace XFControls.XFPanels.XFPanelModals
{
    public class XFModalYesButton : XFModalButton
    {
        public XFModalYesButton()
        {
            Text = "Yes";
        }

        /// <summary>
        /// The result is fixed by the type, so changing Text afterwards does not change what this
        /// button reports.
        /// </summary>
        public override XFModalClickResult GetClickResult()
        {
            return XFModalClickResult.Yes;
        }
    }

    public class XFModalNoButton : XFModalButton
    {
        public XFModalNoButton()
        {
            Text = "No";
        }

        public override XFModalClickResult GetClickResult()
        {
            return XFModalClickResult.No;
        }
    }

    public class XFModalCancelButton : XFModalButton
    {
        public XFModalCancelButton()
        {
            Text = "Cancel";
        }

        public override XFModalClickResult GetClickResult()
        {
            return XFModalClickResult.Cancel;
        }
    }
}
