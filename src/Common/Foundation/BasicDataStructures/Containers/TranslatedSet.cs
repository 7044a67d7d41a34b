/*
 * Exposes a set of R as a set of T. convertTo maps a T to its R counterpart or reports false, and
 * convertFrom maps stored R values back to T. Queries read baseReadSet, while adds, removes and
 * clears go to baseChangeSet, which may be a different object. A null set makes reads empty and
 * writes do nothing, and changes of the read set are re-raised as RaiseEvent(null).
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
    [ComVisible(false)]
    public partial class TranslatedSet<T, R> : SetBase<T>
    {
        /// <summary>
        /// Returns false when a T has no R counterpart; every caller then leaves the base set
        /// alone.
        /// </summary>
        private FunctorO<R, T, bool> convertTo;
        private Functor<R, T> convertFrom;

        private IReadSet<R> baseReadSet;
        private IChangeSet<R> baseChangeSet;

        /// <summary>
        /// Forwards base changes without details, as the base arguments describe R values rather
        /// than T.
        /// </summary>
        private void BaseReadSetEventHandler(IReadSet<R> rS, ReadSetChangedEventArgs<R> e)
        {
            RaiseEvent(null);
        }

        private void SetConnectorFunctors()
        {
            if (baseReadSet != null)
            {
                ChangedWrapper.SetConnectFunctors(ConnectFunctor, UnconnectFunctor);
            }
        }

        public TranslatedSet(FunctorO<R, T, bool> convertTo, Functor<R, T> convertFrom, Set<R> baseSet) : this(
            convertTo, convertFrom, baseSet, baseSet)
        {
        }

        public TranslatedSet(FunctorO<R, T, bool> convertTo, Functor<R, T> convertFrom, IReadSet<R> baseReadSet,
            IChangeSet<R> baseChangeSet)
        {
            this.convertTo = convertTo;
            this.convertFrom = convertFrom;
            this.baseReadSet = baseReadSet;
            this.baseChangeSet = baseChangeSet;
            SetConnectorFunctors();
        }

        public void SetBaseReadSet(IReadSet<R> baseReadSet)
        {
            // Disconnects from the old read set before replacing it, then reconnects and signals a
            // change, since the visible contents may differ completely.
            ChangedWrapper.Disconnect();
            this.baseReadSet = baseReadSet;
            SetConnectorFunctors();
            RaiseEvent(null);
        }

        public void SetBaseChangeSet(IChangeSet<R> baseChangeSet)
        {
            // No event here: IsIn, Count and enumeration read only baseReadSet.
            this.baseChangeSet = baseChangeSet;
        }

        public override void ForceAdd(T t)
        {
            // Reads the field once so a concurrent swap cannot turn it null between the check and
            // the call.
            var set = baseChangeSet;
            if (set != null && convertTo(out var res, t))
            {
                set.Add(res);
            }
        }

        public override void ClearHelper()
        {
            var set = baseChangeSet;
            set?.Clear();
        }

        public override bool AddHelper(T t)
        {
            var set = baseChangeSet;

            if (set != null && convertTo(out var res, t))
            {
                set.Add(res);
            }

            // Returns true even when nothing was passed on, because conversion failed or no change
            // set is present.
            return true;
        }

        public override bool RemoveHelper(T t)
        {
            var set = baseChangeSet;

            if (set != null && convertTo(out var res, t))
            {
                set.Remove(res);
            }

            return true;
        }

        public override long Count
        {
            get
            {
                var set = baseReadSet;
                if (set == null)
                {
                    return 0;
                }

                // Counts base elements directly, without applying convertFrom.
                return set.Count;
            }
        }

        public override bool IsIn(T t)
        {
            var set = baseReadSet;

            if (set == null || !convertTo(out var res, t))
            {
                return false;
            }

            return set.IsIn(res);
        }

        public override IEnumerator<T> GetEnumerator()
        {
            var set = baseReadSet;
            if (set != null)
            {
                foreach (R value in set)
                {
                    yield return convertFrom(value);
                }
            }
        }
    }
}
