/*
 * Forwards key down, key up and key press events to three optional functors, such as those built
 * by KeyBoardFunctors. An unset functor makes its event a no-op, and each functor can be replaced
 * at any time through its property.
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
    public class SimpleViewControllerKey : DisposableBase, IViewControllerKey
    {
        /// <summary>
        /// Each field is set only through its property, and null means the matching event is
        /// ignored.
        /// </summary>
        private VoidFunctor<object, ViewControllerEventArgs> m_KeyDownFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_KeyUpFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_KeyPressFunctor;

        public VoidFunctor<object, ViewControllerEventArgs> KeyDownFunctor
        {
            get { return m_KeyDownFunctor; }
            set { m_KeyDownFunctor = value; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> KeyUpFunctor
        {
            get { return m_KeyUpFunctor; }
            set { m_KeyUpFunctor = value; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> KeyPressFunctor
        {
            get { return m_KeyPressFunctor; }
            set { m_KeyPressFunctor = value; }
        }

        public void KeyDown(object sender, ViewControllerEventArgs eA)
        {
            // The property is read once into a local, so the null test and the call use the same
            // handler even if the property is reassigned in between.
            VoidFunctor<object, ViewControllerEventArgs> functor = KeyDownFunctor;
            if (functor != null)
                functor(sender, eA);
        }   // KeyDown

        public void KeyUp(object sender, ViewControllerEventArgs eA)
        {
            // Same single read as in KeyDown.
            VoidFunctor<object, ViewControllerEventArgs> functor = KeyUpFunctor;
            if (functor != null)
                functor(sender, eA);
        }   // KeyUp

        public void KeyPress(object sender, ViewControllerEventArgs eA)
        {
            // Same single read as in KeyDown; a functor from the key press command makes this call
            // do nothing.
            VoidFunctor<object, ViewControllerEventArgs> functor = KeyPressFunctor;
            if (functor != null)
                functor(sender, eA);
        }   // KeyPress
    }   // SimpleViewControllerKey
}   // torneTec.Common.Foundation.GUIDataStructures.ViewController
