namespace torneTec.Common.Foundation.GUIDataStructures.WindowManager
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Containers;

    /// <summary>
    /// Class that provides methods for the communication between control code and the GUI thread.
    /// </summary>
    [ComVisible(false)]
    public class WindowManager : WindowManagerBase
    {
        #region member
        /// <summary>Reference field to store <see cref="AssociateData"/> information</summary>
        private ExtendedDictionary<Control, Set<object>> m_AssociatedData;
        /// <summary>Reference field to store <see cref="AssociateData"/> information</summary>
        private ExtendedDictionary<object, Set<Control>> m_AssociatedControls;
        /// <summary>Reference field to store <see cref="AddCreateControlFunctor"/> information</summary>
        private ExtendedDictionary<string, Functor<IFunction<string, object>, Control>> m_Creators;
        /// <summary>Reference field to store <see cref="AddCanCreateControlFunctor"/> information</summary>
        private ExtendedDictionary<string, Functor<IFunction<string, object>, bool>> m_CanCreators;
        /// <summary>The lock object</summary>
        private readonly object lockObject = new object();
        #endregion member

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowManager"/> class.
        /// </summary>
        /// <param name="eC">The equality comparer to be used.</param>
        public WindowManager(IEqualityComparer<object> eC)
        {
            // These two dictionaries are the two directions of one relation and must be kept in
            // step. Controls are keyed by the default comparer, while data values are keyed by the
            // comparer passed in, both here and inside each control's set.
            m_AssociatedData = ExtendedDictionary<Control, Set<object>>.Create(null, ctrl => new Set<object>(eC), true);
            m_AssociatedControls = ExtendedDictionary<object, Set<Control>>.Create(eC, (v => new Set<Control>()), true);
            // Creator names are matched as plain dictionary keys.
            m_Creators = new ExtendedDictionary<string, Functor<IFunction<string, object>, Control>>();
            m_CanCreators = new ExtendedDictionary<string, Functor<IFunction<string, object>, bool>>();
        }
        #endregion constructors

        #region methods
        /// <summary>
        /// Adds a <see cref="Functor{T1,TRes}"/> for creating controls.
        /// </summary>
        /// <param name="creatorName">The name of the creator.</param>
        /// <param name="f">The functor.</param>
        public void AddCreateControlFunctor(string creatorName, Functor<IFunction<string, object>, Control> f)
        {
            m_Creators[creatorName] = f;
        }

        /// <summary>
        /// Adds a <see cref="Functor{T1,TRes}"/> for beeing asked about creatability control creation.
        /// </summary>
        /// <param name="creatorName">The name of the creator.</param>
        /// <param name="f">The functor.</param>
        public void AddCanCreateControlFunctor(string creatorName, Functor<IFunction<string, object>, bool> f)
        {
            m_CanCreators[creatorName] = f;
        }
        #endregion methods

        #region methods from WindowManagerBase
        /// <summary>
        /// Makes the <see cref="WindowManager"/> aware of a new control.
        /// </summary>
        /// <param name="ctrl">The control to add.</param>
        public override void AddControl(Control ctrl)
        {
            // One lock guards both dictionaries, so that readers never see one direction updated
            // without the other.
            lock (this.lockObject)
            {
                // Adding a known control again returns early, so the Disposed handler is attached
                // only once.
                if (m_AssociatedData.ContainsKey(ctrl))
                {
                    return;
                }
                else
                {
                    #pragma warning disable 168
                    // Reading the indexer creates the control's empty data set through the factory
                    // given to Create. The value itself is unused.
                    Set<object> data = m_AssociatedData[ctrl];
                    #pragma warning restore 168

                    // register a disposed event handler for automatic clean up
                    ctrl.Disposed += this.ControlDisposedEventHandler;
                }
            }
        }

        /// <summary>
        /// Makes the <see cref="WindowManager"/> forget about a control.
        /// </summary>
        /// <param name="ctrl">The control to be removed.</param>
        public override void RemoveControl(Control ctrl)
        {
            lock (this.lockObject)
            {
                if (!m_AssociatedData.ContainsKey(ctrl))
                {
                    return;
                }

                // The handler is detached first, so a removed control is no longer tracked through
                // its Disposed event.
                ctrl.Disposed -= this.ControlDisposedEventHandler;
                foreach (object data in m_AssociatedData[ctrl])
                {
                    Set<Control> associatedControls = m_AssociatedControls[data];
                    associatedControls.Remove(ctrl);
                    // A data value whose last control has gone is dropped. This way
                    // GetAssociatedData() lists only data that still has a control.
                    if (associatedControls.Count == 0)
                    {
                        m_AssociatedControls.Remove(data);
                    }
                }

                m_AssociatedData.Remove(ctrl);
            }
        }

        /// <summary>
        /// Associates data with a control.
        /// </summary>
        /// <param name="ctrl">The control to associate with.</param>
        /// <param name="data">The data value.</param>
        public override void AssociateData(Control ctrl, object data)
        {
            lock (this.lockObject)
            {
                // This may re-enter the same lock, which Monitor allows on the same thread. It
                // makes sure the control is registered and watched for disposal before the data is
                // linked.
                this.AddControl(ctrl);
                // Both directions are updated under the lock. Associating the same pair twice
                // leaves a single entry, because these are sets.
                m_AssociatedData[ctrl].Add(data);
                m_AssociatedControls[data].Add(ctrl);
            }
        }

        /// <summary>
        /// Gets the controls that are associated with a data value.
        /// </summary>
        /// <param name="data">The data value.</param>
        /// <returns>The controls associated with <paramref name="data"/>.</returns>
        public override IEnumerable<Control> GetControlsByAssociatedData(object data)
        {
            lock (this.lockObject)
            {
                // The result is a snapshot copy, so callers can iterate it after the lock is
                // released while other threads change the maps. An unknown key gives an empty
                // list.
                List<Control> result = new List<Control>();
                if (m_AssociatedControls.ContainsKey(data))
                {
                    result.AddRange(m_AssociatedControls[data]);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the data values that are associated with a control.
        /// </summary>
        /// <param name="ctrl">The control whose associated data should be found.</param>
        /// <returns>The data values associated with <paramref name="ctrl"/>.</returns>
        public override IEnumerable<object> GetAssociatedData(Control ctrl)
        {
            lock (this.lockObject)
            {
                List<object> result = new List<object>();
                if (m_AssociatedData.ContainsKey(ctrl))
                {
                    result.AddRange(m_AssociatedData[ctrl]);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the controls that the WindowManager is aware of.
        /// </summary>
        /// <returns>All controls known to the WindowManager.</returns>
        public override IEnumerable<Control> GetControls()
        {
            lock (this.lockObject)
            {
                // Every registered control is listed, including controls with no data associated.
                return new List<Control>(m_AssociatedData.Keys);
            }
        }

        /// <summary>
        /// Gets the objects that the WindowManager has associated with some control.
        /// </summary>
        /// <returns>All objects that the WindowManager has associated with some control</returns>
        public override IEnumerable<object> GetAssociatedData()
        {
            lock (this.lockObject)
            {
                return new List<object>(m_AssociatedControls.Keys);
            }
        }

        /// <summary>
        /// Creates a new control instance.
        /// </summary>
        /// <param name="creatorName">The name of the creator:</param>
        /// <param name="args">The optional arguments for the creation.</param>
        /// <returns>The new control instance.</returns>
        public override Control CreateControl(string creatorName, IFunction<string, object> args)
        {
            // This is not under the lock, and the creator runs on the caller's thread. The name
            // must have been registered with AddCreateControlFunctor.
            return m_Creators[creatorName](args);
        }

        /// <summary>
        /// Gets a value indicating whether/how often it is possible to create a new instance of the control.
        /// </summary>
        /// <param name="creatorName">The name of the creator:</param>
        /// <param name="args">The optional arguments for the creation.</param>
        /// <returns>
        /// <see langword="true"/> when <see cref="WindowManagerBase.CreateControl(string, IFunction{string, object})"/> can be called, <see langword="false"/> otherwise.
        /// </returns>
        public override bool CanCreateControl(string creatorName, IFunction<string, object> args)
        {
            Functor<IFunction<string, object>, bool> f = m_CanCreators[creatorName];
            // A name with no can-create functor means creation is allowed, which matches the base
            // class default.
            if (f == null)
            {
                // By default, there is no functor...
                return true;
            }

            return f(args);
        }

        /// <summary>
        /// An eventhandler that will be called when a control is disposed of.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Additional event arguments.</param>
        private void ControlDisposedEventHandler(object sender, EventArgs e)
        {
            // The sender is the disposed control that this handler was attached to in AddControl.
            Control ctrl = (Control)sender;
            this.RemoveControl(ctrl);
        }
        #endregion methods
    }
}
