namespace torneTec.Common.Foundation.GUIDataStructures.Menus
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Decides if a ToolStripMenuItem [collection] is enabled according to the predicate and the sets
    /// it is registered to.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    [ComVisible(false)]
    public class MenuEnabler : DisposableBase
    {
        private List<ToolStripMenuItem>? m_ToolStripMenuItems;

        private Functor<bool>? m_DetermineEnabledFct;

        private List<VoidFunctor>? m_UnregisterEventHandlers;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tSMI">Menu item.</param>
        /// <param name="fct">Functor determining the enabled state of the menu, determining the enabled ranges..</param>
        public MenuEnabler(ToolStripMenuItem tSMI, Functor<bool>? fct)
            : base()
        {
            m_ToolStripMenuItems = new List<ToolStripMenuItem>();
            AddMenuItem(tSMI);
            m_DetermineEnabledFct = fct;
            m_UnregisterEventHandlers = new List<VoidFunctor>();
        }

        /// <summary>
        /// Adds a toolstrip menuitem to the set of relevant menu items.
        /// </summary>
        /// <param name="tSMI">The menu item to add.  Ignored if <c>null</c>.</param>
        public void AddMenuItem(ToolStripMenuItem? tSMI)
        {
            if (tSMI != null)
            {
                // After Dispose the list is null, so adding an item then throws.
                m_ToolStripMenuItems!.Add(tSMI);
            }
        }

        /// <summary>
        /// The event handler which calculates the enabled property.
        /// </summary>
        [AlsoAcceptedAs("There is no recommendation of Microsoft that methods must either be static or be instance methods in this situation.")]
        private void EventHandler()
        {
            bool isEnabled = true;
            Functor<bool>? detEnabled = m_DetermineEnabledFct;
            // Without a predicate every registered item is enabled.
            if (detEnabled != null)
            {
                isEnabled = detEnabled();
            }
            foreach (ToolStripMenuItem tS in m_ToolStripMenuItems!)
            {
                tS.Enabled = isEnabled;
            }
        }

        /// <summary>
        /// Gets called when read set content has changed. Enables/disables menu item(s) depending on
        /// the state of the sets.
        /// </summary>
        /// <param name="set">The changed set.</param>
        /// <param name="cD">Changes on the set</param>
        private void EventHandler<T>(IReadSet<T> set, ReadSetChangedEventArgs<T> cD)
        {
            EventHandler();
        }

        /// <summary>
        /// Register a sender to this instance which notifies this instance when its content changes.
        /// </summary>
        /// <param name="rS">The set to observe.  Ignored if <c>null</c>.</param>
        public void Register<T>(IReadSet<T>? rS)
        {
            if (rS == null)
            {
                return;
            }
            // The unsubscribe is kept as a closure, so Dispose can detach from sets of any element
            // type.
            rS.Changed += this.EventHandler<T>;
            m_UnregisterEventHandlers!.Add(() => { rS.Changed -= this.EventHandler<T>; });

            // The state is evaluated right after registering, so the items match the sets before
            // the first change arrives.
            EventHandler();
        }

        public override void Dispose()
        {
            // Nulling the fields first means a change event raised while handlers are being
            // detached cannot touch items any more.
            m_DetermineEnabledFct = null;
            m_ToolStripMenuItems = null;
            if (m_UnregisterEventHandlers != null)
            {
                foreach (VoidFunctor unreg in m_UnregisterEventHandlers)
                {
                    unreg();
                }
                m_UnregisterEventHandlers = null;
            }
            base.Dispose();
        }
    }
}
