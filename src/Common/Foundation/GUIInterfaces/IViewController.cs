/*
 * Handles click, double-click, context menu and tooltip requests for a view. Each call gets the
 * sender and ViewControllerEventArgs, and the last two return what is to be shown.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IViewController
    {
        void Click(object sender,ViewControllerEventArgs eA);
        void DoubleClick(object sender,ViewControllerEventArgs eA);
        System.Windows.Forms.ContextMenuStrip ContextMenu(object sender,ViewControllerEventArgs eA);
        IToolTipInfo ToolTip(object sender,ViewControllerEventArgs eA);
    }
}
