/*
 * Routes help requests for controls either through the WinForms `HelpRequested` event or, when
 * `UseMFCHelpRequest` is set, through the message `WM_COMMANDHELP` passed in by a `WndProc`
 * override.
 */
namespace torneTec.Common.Foundation.GUIDataStructures.Misc {
  using System.Drawing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  [ComVisible(false)]
  public static class HelpRequest {
    public const int WM_COMMANDHELP = 869;

    public static bool UseMFCHelpRequest { get; set; }

    public static void RegisterHelpRequestEventHandler(Control control, HelpEventHandler handler) {
      if(UseMFCHelpRequest == false) {
        // The flag is read only at registration, so changing it later neither attaches nor
        // detaches handlers.
        control.HelpRequested += handler;
      }
    }

    public static bool WndProcHandleHelpMessage(Control control, ref Message m, HelpEventHandler handler) {
      if((handler != null) && (m.Msg == WM_COMMANDHELP)) {
        // The handler receives an empty point (0,0). The method returns false in every case, even
        // after calling it.
        HelpEventArgs args = new HelpEventArgs(new Point());
        handler(control, args);
      }
      return false;
    }
  }
}
