namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable
{
    #region Using Directives

    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructures.Enumerator;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;

    #endregion

    /// <summary>
    /// Empty enumerable.
    /// </summary>
    /// <typeparam name="T">Type of enumerated items.</typeparam>
    [ComVisible(false)]
    public class EmptyEnumerable<T> : DisposableBase, IEnumerable<T>
    {
        /// <summary>
        /// Create new empty enumerable.
        /// </summary>
        /// <returns>The enumerable.</returns>
        public static IEnumerable<T> Create()
        {
            // Each call returns a new instance; callers must not rely on reference equality
            // between two empty sequences.
            return new EmptyEnumerable<T>();
        }

        /// <summary>
        /// Get generic IEnumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            // A fresh enumerator per call keeps enumerations independent, so several loops over
            // the same empty sequence never share state.
            return new EmptyEnumerator<T>();
        }

        /// <summary>
        /// Get IEnumerator.
        /// </summary>
        /// <returns>The enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Mirrors the generic path so both interfaces yield nothing.
            return new EmptyEnumerator<T>();
        }
    }
}
