/*
 * Makes the four controllers of IViewControllerProvider settable. The new keyword hides the base
 * get-only properties with get-set properties of the same types.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IViewControllerVisualization : IViewControllerProvider
    {
        new IViewController ViewController { get; set; }
        new IViewControllerMouse ViewControllerMouse { get; set; }
        new IViewControllerDragDrop ViewControllerDragDrop { get;  set; }
        new IViewControllerKey ViewControllerKey { get;  set; }
    }
}
