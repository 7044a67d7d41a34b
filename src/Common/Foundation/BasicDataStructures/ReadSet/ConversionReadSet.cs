#region Using directives

using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.ReadSet
{
    /// <summary> <para>
    ///   ConversionReadSet converts elements of type R stored by a base set into elements of type T
    ///   using the ToConverter property. When elements of type T are compared, they are converted with fromConverter
    ///   into elements of type R and compared using the baseSets IsIn.
    /// </para>
    /// </summary>
    [ComVisible(false)]
    public class ConversionReadSet<T, R> : BasicReadSet<T>
    {

        /// <summary>
        /// Both converters return false when an element has no counterpart; such elements are left
        /// out.
        /// </summary>
        FunctorO<T, R, bool> toConverter;
        FunctorO<R, T, bool> fromConverter;

        IReadSet<R> baseSet;

        public ConversionReadSet(IReadSet<R> baseSet, FunctorO<T, R, bool> toConverter, FunctorO<R, T, bool> fromConverter)
            : base()
        {
            this.baseSet = baseSet;
            this.toConverter = toConverter;
            this.fromConverter = fromConverter;

            // Subscription to the base set happens only while this set has handlers, and goes to
            // the base set current at that moment.
            this.ChangedWrapper.ConnectFunctor += (u) => { this.baseSet.Changed += RaiseTranslatedEvent; };
            this.ChangedWrapper.UnConnectFunctor += (u) => { this.baseSet.Changed -= RaiseTranslatedEvent; };
        }

        void RaiseTranslatedEvent(IReadSet<R> rS, ReadSetChangedEventArgs<R> eA)
        {
            // Base set args are of element type R and cannot be passed on as T, so listeners get
            // null and must re-query.
            base.RaiseEvent(null);
        }

        public IReadSet<R> BaseSet
        {
            get { return baseSet; }
            // Replacing the base set does not move a live subscription; it stays on the old set,
            // so replace it only while no handler listens.
            set { baseSet = value; }
        }

        /// <summary>
        ///   converter from elements of the base set into elements of type T
        /// </summary>
        public FunctorO<T, R, bool> ToConverter
        {
            get { return toConverter; }
            set { toConverter = value; }
        }

        /// <summary>
        ///   converter from elements of type T back into elements of the base set
        /// </summary>
        public FunctorO<R, T, bool> FromConverter
        {
            get { return fromConverter; }
            set { fromConverter = value; }

        }

        public override long Count
        {
            get
            {
                // Counts the converted elements, so base elements that toConverter rejects are left
                // out, as in the enumeration.
                return CompareEnumerables.Count<T>(this);
            }
        }

        public override bool IsIn(T t)
        {
            R r;
            // An element with no counterpart in R can never be in the set.
            if (!fromConverter(out r, t))
                return false;
            return BaseSet.IsIn(r);
        }

        public override IEnumerator<T> GetEnumerator()
        {
            foreach (R r in BaseSet)
            {
                T e;
                if (toConverter(out e, r))
                    yield return e;
            }
            yield break;
        }
    }

}
