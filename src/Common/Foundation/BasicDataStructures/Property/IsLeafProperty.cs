using System;
using System.Runtime.InteropServices;      

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Implements a property which returns true if an element is a leaf in a forest and false otherwise.
    /// </summary>
    [ComVisible(false)]
    public class IsLeafProperty<T> : SimpleProperty<T, bool>
    {
        #region Local Variables
        private IForest<T> m_Forest;
        private bool m_Invert;
        #endregion
        #region Accessors and Setters

        /// <summary>
        /// Gets the forest.
        /// </summary>
        public IForest<T> Forest
        {
            get { return m_Forest; }
            private set
            {
                lock (lockObject)
                {
                    if (m_Forest != null)
                        m_Forest.Changed -= ForestEventHandler;
                    ReplaceAndReferenceCount(ref m_Forest, value);
                    if (m_Forest != null)
                        m_Forest.Changed += ForestEventHandler;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to invert.
        /// </summary>
        /// <value><c>true</c> if invert; otherwise, <c>false</c>.</value>
        public bool Invert
        {
            get { return m_Invert; }
            set { m_Invert = value; }
        }

        private readonly Object lockObject = new Object();
        #endregion
        #region Constr and Initialzation

        /// <summary>
        /// Initializes a new instance of the <see cref="IsLeafProperty&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="f">The forest.</param>
        public IsLeafProperty(IForest<T> f)
        {
            Forest = f;
            SetGetterFunction(Apply);
        }

        #endregion

        #region Event Handling Methods
        /// <summary>
        /// Handles a change event of the forest.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The forest changed event args.</param>
        public void ForestEventHandler(object sender, ForestChangedEventArgs<T> e)
        {
            // The returned changed 'property event values' contains only a dummy object.
            SimplePropertyChangedEventArgs<T, bool> eventArguments = new SimplePropertyChangedEventArgs<T, bool>();
            // An empty additional-information dictionary is attached, so listeners never get a
            // null there.
            eventArguments.SetAdditionalInformationChanged(
                new Containers.ExtendedDictionary<string, bool>());

            // If reinit, simply return an empty PropertyChangedEventArg, so that all connected
            // properties will recalculate.
            if (e != null)
            {
                eventArguments.SetChanged(e.ChildrenChanged);
                eventArguments.SetMetaDataChanged(e.MetaDataChanged);
            }

            RaiseEvent(eventArguments);

        }
        #endregion
        #region Applying
        /// <summary>
        /// Returns true, if t is a leaf (or if inverted: is not a leaf) in m_Forest.
        /// </summary>
        /// <param name="t">Object to test.</param>
        /// <returns>True, if t is a leaf (or if inverted: is not a leaf) in m_Forest</returns>
        public bool Apply(T t)
        {
            // XOR with Invert flips the result. For example, a leaf with Invert set gives true ^
            // true = false.
            return m_Forest.IsLeaf(t) ^ Invert;
        }
        #endregion
        #region Misc

        /// <summary>
        /// Cleanup this instance.
        /// </summary>
        public override void Dispose()
        {
            Forest = null;

            base.Dispose();
        }
        #endregion
    }

}
