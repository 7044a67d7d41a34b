/*
 * Advances the child enumerators used by the forest enumerators. With a comparer it skips elements
 * already returned since the last Reset; without one it simply calls MoveNext.
 */
using System;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
    internal class ForestEnumerationHelper<T> : IDisposable
    {
        private readonly Func<IEnumerator<T>, bool> moveNext;
        private readonly HashSet<T> processed;
        
        public ForestEnumerationHelper(IEqualityComparer<T> comparer)
        {
            // A null comparer leaves processed null, so there is no duplicate tracking; Reset
            // tolerates this through the null-conditional Clear.
            if (comparer != null)
            {
                this.processed = new HashSet<T>(comparer);
                this.moveNext = this.Next;
            }
            else
            {
                this.moveNext = enumerator => enumerator.MoveNext();
            }
        }

        public bool MoveNext(IEnumerator<T> enumerator)
        {
            return this.moveNext(enumerator);
        }

        public void Reset()
        {
            this.processed?.Clear();
        }

        public void Dispose()
        {
            this.Reset();
        }

        private bool Next(IEnumerator<T> enumerator)
        {
            while (enumerator.MoveNext())
            {
                // Add returns false for an element seen before, so a node reachable from two
                // parents is yielded only the first time.
                if (this.processed.Add(enumerator.Current))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
