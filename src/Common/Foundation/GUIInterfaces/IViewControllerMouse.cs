/*
 * Receives mouse down, mouse up and mouse move events for a view, each with the sender and
 * ViewControllerEventArgs.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IViewControllerMouse
    {
        void MouseDown(object sender, ViewControllerEventArgs eA);
        void MouseUp(object sender, ViewControllerEventArgs eA);
        void MouseMove(object sender, ViewControllerEventArgs eA);
    }
}
