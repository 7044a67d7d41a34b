/*
 * Receives key down, key up and key press events for a view, each with the sender and
 * ViewControllerEventArgs.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IViewControllerKey
    {
        void KeyDown(object sender, ViewControllerEventArgs eA);
        void KeyUp(object sender, ViewControllerEventArgs eA);
        void KeyPress(object sender, ViewControllerEventArgs eA);
    }
}
