/*
 * Forwards the seven drag-and-drop callbacks of a view to their own optional functors: starting a
 * drag, querying whether it continues, giving feedback, entering, moving over, leaving and
 * dropping. A callback whose functor is unset does nothing, so a caller sets only the steps it
 * needs. None of the methods returns a value, so a functor can act only through the sender and the
 * event arguments it is given.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;


using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.BasicDataStructures.Containers;

using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.ViewController
{
    [ComVisible(false)]
    public class SimpleViewControllerDragDrop : DisposableBase, IViewControllerDragDrop
    {
        /// <summary>
        /// Each field is written only through its property and read only by the method of the same
        /// step, which skips the call while the field is null.
        /// </summary>
        private VoidFunctor<object, ViewControllerEventArgs> m_StartDragFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_QueryContinueDragFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_GiveFeedbackDragFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_DragEnterFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_DragLeaveFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_DragOverFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_DragDropFunctor;

        /// <summary>
        /// Assigning null turns StartDrag into a no-op. Any property can be reassigned between drag
        /// steps, and the next call uses the new functor.
        /// </summary>
        public VoidFunctor<object, ViewControllerEventArgs> StartDragFunctor
        {
            set { m_StartDragFunctor = value; }
            get { return m_StartDragFunctor; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> QueryContinueDragFunctor
        {
            set { m_QueryContinueDragFunctor = value; }
            get { return m_QueryContinueDragFunctor; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> GiveFeedbackDragFunctor
        {
            set { m_GiveFeedbackDragFunctor = value; }
            get { return m_GiveFeedbackDragFunctor; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> DragEnterFunctor
        {
            set { m_DragEnterFunctor = value; }
            get { return m_DragEnterFunctor; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> DragLeaveFunctor
        {
            set { m_DragLeaveFunctor = value; }
            get { return m_DragLeaveFunctor; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> DragOverFunctor
        {
            set { m_DragOverFunctor = value; }
            get { return m_DragOverFunctor; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> DragDropFunctor
        {
            set { m_DragDropFunctor = value; }
            get { return m_DragDropFunctor; }
        }

        /// <summary>
        /// Sender and event arguments are passed through unchanged, as in every method of this
        /// class.
        /// </summary>
        public void StartDrag(object sender, ViewControllerEventArgs eA)
        {
            if (StartDragFunctor != null)
                StartDragFunctor(sender, eA);
        }   // StartDrag

        /// <summary>
        /// Called once per query with whatever arguments the view supplies; without a functor the
        /// query has no effect here.
        /// </summary>
        public void QueryContinueDrag(object sender, ViewControllerEventArgs eA)
        {
            if (QueryContinueDragFunctor != null)
                QueryContinueDragFunctor(sender, eA);
        }   // QueryContinueDrag

        public void GiveFeedbackDrag(object sender, ViewControllerEventArgs eA)
        {
            if (GiveFeedbackDragFunctor != null)
                GiveFeedbackDragFunctor(sender, eA);
        }   // GiveFeedbackDrag

        public void DragEnter(object sender, ViewControllerEventArgs eA)
        {
            if (DragEnterFunctor != null)
                DragEnterFunctor(sender, eA);
        }   // DragEnter

        public void DragLeave(object sender, ViewControllerEventArgs eA)
        {
            if (DragLeaveFunctor != null)
                DragLeaveFunctor(sender, eA);
        }   // DragLeave

        public void DragOver(object sender, ViewControllerEventArgs eA)
        {
            if (DragOverFunctor != null)
                DragOverFunctor(sender, eA);
        }   // DragOver

        /// <summary>
        /// The last step of a drop is forwarded like the others. With no functor the drop is
        /// ignored by this controller.
        /// </summary>
        public void DragDrop(object sender, ViewControllerEventArgs eA)
        {
            if (DragDropFunctor != null)
                DragDropFunctor(sender, eA);
        }   // DragDrop
    }   // SimpleViewControllerDragDrop
}   // torneTec.Common.Foundation.GUIDataStructures.ViewController
