using System.Collections.Generic;
using System.Runtime.InteropServices;
using Interfaces = torneTec.Common.Foundation.BasicDataStructureInterfaces;
using Collections = torneTec.Common.Foundation.BasicDataStructures.Containers;

namespace torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter
{
    /// <summary>
    /// Variable scope used by <see cref="SimpleInterpreter"/>; lookups and assignments fall back to the parent scope if the variable is not defined locally
    /// </summary>
    [ComVisible(false)]
    public class Scope
    {
        #region private/protected members
        private Scope m_Parent;
        private Collections.ExtendedDictionary<object, object> m_Variables;
        #endregion

        #region public properties
        /// <summary>
        /// The enclosing scope or <c>null</c> for the outermost scope
        /// </summary>
        public Scope Parent
        {
            get
            {
                return m_Parent;
            }
        }
        #endregion

        #region constructors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">The enclosing scope, may be <c>null</c></param>
        public Scope(Scope parent)
        {
            m_Parent = parent;
            // Comparer and functor are passed as their defaults; the two flags are handed to the
            // dictionary unchanged and decide how it behaves.
            m_Variables = new Collections.ExtendedDictionary<object, object>(default(IEqualityComparer<object>), default(Interfaces.Functor<object, object>), false, true);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Creates (or overwrites) the variable <paramref name="name"/> in this scope
        /// </summary>
        /// <param name="name">Name of the variable, ignored if <c>null</c></param>
        /// <param name="value">Value of the variable</param>
        public void Create(object name, object value)
        {
            // A null name cannot be stored as a dictionary key, so it is silently dropped instead
            // of throwing.
            if (name == null)
                return;
            m_Variables[name] = value;
        }

        /// <summary>
        /// Removes the variable <paramref name="name"/> from this scope
        /// </summary>
        /// <param name="name">Name of the variable, ignored if <c>null</c></param>
        public void Remove(object name)
        {
            if (name == null)
                return;
            m_Variables.Remove(name);
        }

        /// <summary>
        /// Assigns <paramref name="value"/> to the variable in the innermost scope defining it, or in the outermost scope if none does
        /// </summary>
        /// <param name="name">Name of the variable, ignored if <c>null</c></param>
        /// <param name="value">Value to assign</param>
        public void Assign(object name, object value)
        {
            if (name == null)
                return;
            // Only the outermost scope creates a variable that no scope defines yet, so an
            // assignment to an unknown name becomes a global rather than a local of the innermost
            // scope.
            if (m_Parent == null || m_Variables.ContainsKey(name))
            {
                m_Variables[name] = value;
                return;
            }
            // The name is not defined here and a parent exists, so the search moves one level
            // outwards; the recursion depth equals the nesting depth.
            m_Parent.Assign(name, value);
        }

        /// <summary>
        /// Returns the value of the variable from the innermost scope defining it
        /// </summary>
        /// <param name="name">Name of the variable</param>
        /// <returns>Value of the variable or <c>null</c> if <paramref name="name"/> is <c>null</c></returns>
        public object Contents(object name)
        {
            if (name == null)
                return null;
            // The outermost scope answers even for names it does not contain, so what an unknown
            // name yields is decided by the dictionary's indexer there rather than by this method.
            if (m_Parent == null || m_Variables.ContainsKey(name))
                return m_Variables[name];
            return m_Parent.Contents(name);
        }
        #endregion
    }
}
