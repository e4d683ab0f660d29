/*
 * Event data carrying the XFModalClickResult of a modal click, set once at construction.
 */
using System;
using System.Windows.Forms;
using XFControls.Utils;


namespace XFControls.XFPanels.XFPanelModals {
  public class ModalEventArgs : EventArgs {
    public XFModalClickResult Results { get; private set; }

    public ModalEventArgs( XFModalClickResult results ) {
      Results = results;
    }
  }
}
