/*
 * Answers set queries over an IEnumerable by pulling its elements only as far as needed and
 * caching each one in a Set built with the given comparer. IsIn and Count share one enumerator:
 * IsIn stops at the first match and leaves the enumerator positioned there, while Count drains the
 * rest. Whichever reaches the end nulls the field, so later calls rely on the cache alone.
 * Enumeration ignores the cache and walks the source again.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Containers;

namespace torneTec.Common.Foundation.BasicDataStructures.ReadSet
{
    /// <summary> <para>
    ///   Set which works with a IEnumerable and maintains the target of the enumary as a cache.     
    /// </para>
    /// </summary>
    [ComVisible(false)]
    public class LazyIEnumerableBasedReadSet<T> : BasicReadSet<T>
    {
        IEnumerable<T> elements;
        IEnumerator<T> elementsEnumerator;
        IEqualityComparer<T> eC;
        Set<T> cache;

        public LazyIEnumerableBasedReadSet(IEnumerable<T> elements)
            : this(elements, null)
        {
        }

        public LazyIEnumerableBasedReadSet(IEnumerable<T> elements, IEqualityComparer<T> eC)
        {
            if (eC == null)
                eC = EqualityComparer<T>.Default;

            this.elements = elements;
            // The source enumerator is obtained here, so a null elements argument fails at
            // construction rather than at the first query.
            this.elementsEnumerator = elements.GetEnumerator();
            this.eC = eC;
            this.cache = new Set<T>(eC);
        }

        public override long Count
        {
            get
            {
                if (elementsEnumerator != null)
                { 
                    while (elementsEnumerator.MoveNext())
                        cache.Add(elementsEnumerator.Current);
                    elementsEnumerator = null;
                }
                return cache.Count;
            }
        }

        /// <summary>
        /// Example: for source a, b, c, IsIn(b) caches a and b and returns true. A later IsIn(c)
        /// misses the cache, resumes at c and returns true. A miss after that reaches the end and
        /// nulls the enumerator.
        /// </summary>
        public override bool IsIn(T t)
        {
            if (cache.IsIn(t))
                return true;

            if (elementsEnumerator != null)
            {
                while (elementsEnumerator.MoveNext())
                {
                    T sth = elementsEnumerator.Current;
                    cache.Add(sth);
                    if (eC.Equals(t, sth))
                        return true;
                }
                elementsEnumerator = null;
            }            
            return false;
        }

        public override bool IsIn(ref T t)
        {
            if (cache.IsIn(ref t))
                return true;

            if (elementsEnumerator != null)
            {
                while (elementsEnumerator.MoveNext())
                {
                    T sth = elementsEnumerator.Current;
                    cache.Add(sth);
                    if (eC.Equals(t, sth))
                    {
                        // On a match t is replaced by the element taken from the source, so the
                        // caller gets the instance the cache now holds.
                        t = sth;
                        return true;
                    }
                }
                elementsEnumerator = null;
            }
            return false;
        }

        public override IEnumerator<T> GetEnumerator()
        {
            return elements.GetEnumerator();
        }  
        
    }
}
