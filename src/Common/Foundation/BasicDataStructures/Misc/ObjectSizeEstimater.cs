/*
 * Estimates a size or complexity number for an object graph. Apply recurses into anything that
 * implements IEnumerable, adding a fixed base value per enumerable plus the estimate of each item.
 * For an object that is not enumerable it asks the configurable ComplexityFunctor, or counts 1
 * when none is set.
 */
#region Using Directives

using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [ComVisible(false)]
    public class ObjectSizeEstimater
    {
        #region Constructor

        public ObjectSizeEstimater ()
        {
            m_EnumerableBaseComplexity = 1;
        }

        #endregion

        #region Public Propeties

        private long m_EnumerableBaseComplexity;

        public long EnumerableBaseComplexity
        {
            get => m_EnumerableBaseComplexity;
            set => m_EnumerableBaseComplexity = value;
        }

        private Functor<object, long> m_ComplexityFunctor;

        public Functor<object, long> ComplexityFunctor
        {
            get => m_ComplexityFunctor;
            set => m_ComplexityFunctor = value;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Example with the default base of 1 and no functor: a list holding two plain objects
        /// gives 1 + 1 + 1 = 3. A string is also enumerable, so "ab" gives 3 as well. A null object
        /// is not enumerable, so it goes to the functor or counts 1.
        /// </summary>
        public long Apply (object obj)
        {
            var enumerable = obj as IEnumerable;

            if (enumerable != null)
            {
                var compl = EnumerableBaseComplexity;

                foreach (var item in enumerable)
                    compl += Apply(item);

                return compl;
            }

            // The property is read once into a local so that the null check and the call see the
            // same value.
            var complexityFunctor = ComplexityFunctor;

            if (complexityFunctor != null)
                return complexityFunctor.Invoke(obj);

            return 1;
        }
        #endregion
    }
}
