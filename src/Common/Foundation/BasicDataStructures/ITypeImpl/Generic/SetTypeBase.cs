using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;
using JetBrains.Annotations;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic
{
    /// <summary>
    /// Base class for an <see cref="ISetType{T, TValue}"/>. The subclass has to return an
    /// implementation of <see cref="IType{T, TValue}"/> for the elements of the set and
    /// to implement the remaining abstract members such as <see cref="AddRemoveElements"/>.
    /// </summary>
    /// <typeparam name="T">The type of the owner object for which an implementation of this
    /// <see cref="IType{T}"/>-interface is needed.</typeparam>
    /// <typeparam name="TValue">The type of the element values in this set.</typeparam>
    [ComVisible(false)]
    public abstract class SetTypeBase<T, TValue> : OtherTypeBase<T, IEnumerable<TValue>>, ISetType<T, TValue>
    {
        #region ISetType<T,TValue> implementation
        #region IType<T,TValue> abstract members

        /// <inheritdoc />
        public abstract IEnumerable<TValue> AddRemoveElements(
            T obj, [NotNull] IEnumerable<TValue> v, [CanBeNull] IEnumerable<TValue> addElems, [CanBeNull] IEnumerable<TValue> removeElems);

        /// <inheritdoc />
        public abstract bool Create(T obj, [NotNull] ref IEnumerable<TValue> v, [NotNull] IEnumerable<TValue> elems);

        /// <inheritdoc />
        public abstract bool IsOrderDependent(T obj);

        /// <inheritdoc />
        public abstract bool SupportsMultipleOccurrences(T obj);

        /// <inheritdoc />
        public abstract IType<T, TValue> ElementType { get; }

        #endregion
        #endregion
        #region IAdaptableType<T> implementation

        /// <inheritdoc />
        public override IType Adapt(T entity = default(T))
        {
            // The adapter holds this set type together with the entity, so the non-generic view
            // answers every query for that one owner object.
            return new SetTypeAdapter<T, TValue>(this, entity);
        }

        #endregion

        #region ITypeBase<T,IEnumerable<TValue>> implementation

        /// <inheritdoc />
        public override string GetName(T obj, string staticEnv, string dynEnv)
        {
            // Builds "Set(<element type name>)". If ElementType is null the result is just
            // "Set()". The element name is resolved with the same obj and environments as this
            // call.
            StringBuilder sb = new StringBuilder();
            sb.Append("Set(");
            var elemType = ElementType;
            if (elemType != null)
            {
                sb.Append(elemType.GetName(obj, staticEnv, dynEnv));
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <inheritdoc />
        public override bool IsSmaller(T obj, IEnumerable<TValue> v1, IEnumerable<TValue> v2)
        {
            // Sets have no order among themselves, so no value is ever smaller than another.
            return false;
        }

        /// <inheritdoc />
        public override IEnumerable<IEnumerable<TValue>> Values(T obj)
        {
            // Returns null rather than an empty sequence, because the possible sets are not
            // listed.
            return null;
        }

        /// <inheritdoc />
        public override string Unit(T obj)
        {
            // Set values carry no unit of their own.
            return null;
        }

        /// <inheritdoc />
        public override IEqualityComparer<IEnumerable<TValue>> EqualityComparer(T obj)
        {
            // The comparer is built again on every call. It takes the element comparer and the
            // order flag for this particular obj, so both may differ between owner objects.
            return new SetEqualityComparer(ElementType.EqualityComparer(obj), IsOrderDependent(obj));
        }

        #endregion
        #region Other public methods

        /// <inheritdoc />
        /// <remarks><inheritdoc cref="ISetType{T,TValue}.AddElements"/></remarks>
        public virtual IEnumerable<TValue> AddElements(T obj, [NotNull] IEnumerable<TValue> v, [CanBeNull] IEnumerable<TValue> elems)
        {
            // Passes an empty sequence for the removals rather than null, so AddRemoveElements
            // gets a non-null argument on that side.
            return AddRemoveElements(obj, v, elems, System.Linq.Enumerable.Empty<TValue>());
        }

        /// <inheritdoc />
        /// <remarks><inheritdoc cref="ISetType{T,TValue}.RemoveElements"/></remarks>
        public virtual IEnumerable<TValue> RemoveElements(T obj, [NotNull] IEnumerable<TValue> v, [CanBeNull] IEnumerable<TValue> elems)
        {
            // Passes an empty sequence for the additions rather than null, for the same reason as
            // in AddElements.
            return AddRemoveElements(obj, v, System.Linq.Enumerable.Empty<TValue>(), elems);
        }

        #endregion

        /// <summary>
        ///  Helper class that implements <see cref="IEqualityComparer{T}"/> for an <see cref="ISetType{T,TValue}"/>.
        /// </summary>
        private sealed class SetEqualityComparer : IEqualityComparer<IEnumerable<TValue>>
        {
            /// <summary>
            /// This comparer decides element equality in the order-relevant path and when building
            /// the hash set from v1.
            /// </summary>
            [NotNull] private readonly IEqualityComparer<TValue> elementComparer;
            private readonly bool orderIsRelevant;

            /// <summary>
            /// Creates a new SetEqualityComparer.
            /// </summary>
            /// <param name="elementComparer">The comparer for the elements of the sets.</param>
            /// <param name="orderIsRelevant">True if the sets have to contain equal elements in the same order;
            /// false if two sets are equal when they contain the same elements, regardless of their order and
            /// of multiple occurrences.
            /// </param>
            internal SetEqualityComparer([NotNull] IEqualityComparer<TValue> elementComparer, bool orderIsRelevant)
            {
                this.elementComparer = elementComparer;
                this.orderIsRelevant = orderIsRelevant;
            }

            #region Implementation of IEqualityComparer<in IEnumerable<TValue>>

            /// <inheritdoc />
            public bool Equals(IEnumerable<TValue> v1, IEnumerable<TValue> v2)
            {
                // This check covers two null arguments, which count as equal.
                if (ReferenceEquals(v1, v2))
                {
                    return true;
                }

                // Exactly one argument is null here, so the two cannot be equal.
                if (v1 == null || v2 == null)
                {
                    return false;
                }

                if (orderIsRelevant)
                {
                    // Order matters here, so both sequences must have the same length and equal
                    // elements at each position: [a,b] differs from [b,a].
                    return v1.SequenceEqual(v2, elementComparer);
                }

                // A v1 that is already a HashSet is used with its own comparer. Any other v1 is
                // copied into a hash set built with elementComparer. Duplicates collapse either
                // way.
                HashSet<TValue> hash1 = v1 as HashSet<TValue> ?? new HashSet<TValue>(v1, elementComparer);
                // SetEquals ignores order and repeats, so {a,a,b} equals {b,a}.
                return hash1.SetEquals(v2);
            }

            /// <inheritdoc />
            public int GetHashCode(IEnumerable<TValue> obj)
            {
                // When order matters, the hash is computed from the sequence itself and does not use
                // elementComparer. Otherwise it combines the hashes of the distinct elements under
                // elementComparer, so order and repeats do not change it.
                if (orderIsRelevant || obj == null)
                {
                    return CompareEnumerables.CalculateHashCode(obj, null);
                }
                int hash = 0;
                foreach (TValue elem in new HashSet<TValue>(obj, elementComparer))
                {
                    hash ^= elem == null ? 0 : elementComparer.GetHashCode(elem);
                }
                return hash;
            }
            #endregion
        }
    }
}
