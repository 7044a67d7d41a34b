/*
 * Exposes, read-only, four separate controllers: one for clicks, menus and tooltips, one for the
 * mouse, one for drag-and-drop and one for keys.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IViewControllerProvider
    {
        IViewController ViewController { get; }
        IViewControllerMouse ViewControllerMouse { get; }
        IViewControllerDragDrop ViewControllerDragDrop { get; }
        IViewControllerKey ViewControllerKey { get; }
    }
}
