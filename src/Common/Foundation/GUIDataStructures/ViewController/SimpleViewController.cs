/*
 * Holds four optional functors and forwards view events to them. Click and double click become
 * no-ops while their functor is unset, and context menu and tool tip requests yield null then. The
 * functors can be replaced at any time through their properties, and each call uses the one set at
 * that moment.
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
    /// <summary>
    /// this class contains the most basic implementations on how to react on
    /// gui views diverse events
    /// </summary>
    [ComVisible(false)]
    public class SimpleViewController : DisposableBase, IViewController
    {
        private VoidFunctor<object, ViewControllerEventArgs> m_ClickFunctor;
        private VoidFunctor<object, ViewControllerEventArgs> m_DoubleClickFunctor;
        /// <summary>
        /// Produces the menu for a view event; ContextMenu passes its result straight to the
        /// caller.
        /// </summary>
        private Functor<object, ViewControllerEventArgs, ContextMenuStrip> m_ContextMenuFunctor;
        /// <summary>
        /// Produces the tool tip data for a view event; ToolTip passes its result straight to the
        /// caller.
        /// </summary>
        private Functor<object, ViewControllerEventArgs, IToolTipInfo> m_ToolTipFunctor;

        public VoidFunctor<object, ViewControllerEventArgs> ClickFunctor
        {
            set { m_ClickFunctor = value; }
            get { return m_ClickFunctor; }
        }

        public VoidFunctor<object, ViewControllerEventArgs> DoubleClickFunctor
        {
            set { m_DoubleClickFunctor = value; }
            get { return m_DoubleClickFunctor; }
        }

        public Functor<object, ViewControllerEventArgs, ContextMenuStrip> ContextMenuFunctor
        {
            set { m_ContextMenuFunctor = value; }
            get { return m_ContextMenuFunctor; }
        }

        public Functor<object, ViewControllerEventArgs, IToolTipInfo> ToolTipFunctor
        {
            set { m_ToolTipFunctor = value; }
            get { return m_ToolTipFunctor; }
        }

        /// <summary>
        /// Sender and arguments reach the functor unchanged; without one the click is dropped.
        /// </summary>
        public void Click(object sender, ViewControllerEventArgs eA)
        {
            if (ClickFunctor != null)
                ClickFunctor(sender, eA);
        }   // Click

        public void DoubleClick(object sender, ViewControllerEventArgs eA)
        {
            if (DoubleClickFunctor != null)
                DoubleClickFunctor(sender, eA);
        }   // DoubleClick

        /// <summary>
        /// Without a functor the caller gets null, the same result as a functor that supplies no
        /// menu.
        /// </summary>
        public ContextMenuStrip ContextMenu(object sender, ViewControllerEventArgs eA)
        {
            return (ContextMenuFunctor != null) ? ContextMenuFunctor(sender, eA) : null;
        }   // ContextMenu

        /// <summary>
        /// Without a functor the caller gets null instead of tool tip data.
        /// </summary>
        public IToolTipInfo ToolTip(object sender, ViewControllerEventArgs eA)
        {
            return (ToolTipFunctor != null) ? ToolTipFunctor(sender, eA) : null;
        }   // ToolTip
    }   // SimpleViewController
}   // torneTec.Common.Foundation.GUIDataStructures.ViewController
