namespace torneTec.Common.Foundation.GUIDataStructures.WindowManager
{
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.GUIDataStructures.Misc;
    using torneTec.Common.Foundation.GUIInterfaces;

    /// <summary>
    /// An abstract base class for <see cref="IWindowManager"/> implementations.
    /// </summary>
    [ComVisible(false)]
    public abstract class WindowManagerBase : IWindowManager
    {
        #region abstract members from IWindowManager
        /// <summary>
        /// Makes the WindowManager aware of a new control.
        /// </summary>
        /// <param name="ctrl">The control to add.</param>
        public abstract void AddControl(Control ctrl);

        /// <summary>
        /// Makes the WindowManager forget about a control.
        /// </summary>
        /// <param name="ctrl">The control to be removed.</param>
        public abstract void RemoveControl(Control ctrl);

        /// <summary>
        /// Associates data with a control.
        /// </summary>
        /// <param name="ctrl">The control to associate with.</param>
        /// <param name="data">The data value.</param>
        public abstract void AssociateData(Control ctrl, object data);

        /// <summary>
        /// Gets the controls that are associated with a data value.
        /// </summary>
        /// <param name="data">The data value.</param>
        /// <returns>The controls associated with <paramref name="data"/>.</returns>
        public abstract IEnumerable<Control> GetControlsByAssociatedData(object data);

        /// <summary>
        /// Gets the data values that are associated with a control.
        /// </summary>
        /// <param name="ctrl">The control whose associated data should be found.</param>
        /// <returns>The data values associated with <paramref name="ctrl"/>.</returns>
        public abstract IEnumerable<object> GetAssociatedData(Control ctrl);

        /// <summary>
        /// Gets the controls that the WindowManager is aware of.
        /// </summary>
        /// <returns>All controls known to the WindowManager.</returns>
        public abstract IEnumerable<Control> GetControls();

        /// <summary>
        /// Gets the objects that the WindowManager has associated with some control.
        /// </summary>
        /// <returns>All objects that the WindowManager has associated with some control</returns>
        public abstract IEnumerable<object> GetAssociatedData();

        /// <summary>
        /// Creates a new control instance.
        /// </summary>
        /// <param name="creatorName">The name of the creator:</param>
        /// <param name="args">The optional arguments for the creation.</param>
        /// <returns>The new control instance.</returns>
        public abstract Control CreateControl(string creatorName, IFunction<string, object> args);
        #endregion abstract members from IWindowManager

        #region overridable members from IWindowManager
        /// <summary>
        /// Calls a method of a control within the GUI thread.
        /// </summary>
        /// <param name="data">The data associated with the targeted control.</param>
        /// <param name="method">The method name.</param>
        /// <param name="args">The arguments.</param>
        public virtual void CallMethod(object data, string method, IFunction<string, object> args)
        {
            // foreach associated control
            foreach (Control ctrl in this.GetControlsByAssociatedData(data))
            {
                // Each control that is bound to the data gets the call. When no control is bound,
                // nothing happens.
                AdditionalControlData.CallMethod(ctrl, method, args);
            }
        }

        /// <summary>
        /// Gets a value indicating whether/how often it is possible to create a new instance of the control.
        /// </summary>
        /// <param name="creatorName">The name of the creator:</param>
        /// <param name="args">The optional arguments for the creation.</param>
        /// <returns>
        /// <see langword="true"/> when <see cref="CreateControl(string, IFunction{string, object})"/> can be called, <see langword="false"/> otherwise.
        /// </returns>
        public virtual bool CanCreateControl(string creatorName, IFunction<string, object> args)
        {
            // The base class never refuses a creation. Subclasses narrow this per creator.
            return true;
        }
        #endregion overridable members from IWindowManager
    }
}
