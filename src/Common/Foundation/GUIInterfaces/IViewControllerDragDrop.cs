/*
 * Receives each step of a drag-and-drop, from starting the drag through feedback, entering, moving
 * over and leaving to dropping. Each call gets the sender and ViewControllerEventArgs.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IViewControllerDragDrop
    {
        void StartDrag(object sender, ViewControllerEventArgs eA);
        /// <summary>
        /// QueryContinueDrag and GiveFeedbackDrag mirror the Windows Forms events raised on the
        /// drag source. DragEnter, DragOver, DragLeave and DragDrop mirror those raised on a drop
        /// target.
        /// </summary>
        void QueryContinueDrag(object sender, ViewControllerEventArgs eA);
        void GiveFeedbackDrag(object sender, ViewControllerEventArgs eA);
        void DragEnter(object sender, ViewControllerEventArgs eA);
        void DragLeave(object sender, ViewControllerEventArgs eA);
        void DragOver(object sender, ViewControllerEventArgs eA);
        void DragDrop(object sender, ViewControllerEventArgs eA);
    }
}
