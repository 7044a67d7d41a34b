#region Using directives

using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.ReadSet
{
    /// <summary> <para>
    ///   BasicReadSet can be the base class for implemenations of IReadSet. </para>
    /// </summary>
    [ComVisible(false)]
    abstract public class BasicReadSet<T> : DisposableBase, IReadSet<T>
    {
        #region Constructors
        public BasicReadSet()
            : base()
        {
        }
        #endregion

        #region Events (ensure const-correctness for callers)

        /// <summary>
        /// Public field so subclasses can attach connect and unconnect callbacks that run when the
        /// first handler is added or the last removed; Changed and RaiseEvent both go through it.
        /// </summary>
        public EventWrapper<IReadSet<T>, ReadSetChangedEventArgs<T>> ChangedWrapper;

        /// <summary>
        ///   An event that is called when the read set
        ///   changes.
        /// </summary>
        public event VoidFunctor<IReadSet<T>, ReadSetChangedEventArgs<T>>
            Changed
        {
            // Subscribing goes only through the wrapper, so any connect callback a subclass set up
            // runs on the wrapper's terms.
            add
            {
                ChangedWrapper.Event += value;
            }

            remove
            {
                ChangedWrapper.Event -= value;
            }
        }

        /// <summary>
        /// Always passes this set as sender; subclasses that forward events from inner sets pass
        /// null or the inner args here.
        /// </summary>
        public void RaiseEvent(ReadSetChangedEventArgs<T> e)
        {
            ChangedWrapper.RaiseEvent(this, e);
        }

        #endregion

        #region IReadSet

        /// <summary>
        ///   Returns the number of elements for the
        ///   subset of type T.
        /// </summary>
        /// <returns>
        ///   Number of elements.
        /// </returns>
        abstract public long Count { get; }

        /// <summary>
        ///   <para>
        ///     <see cref="IsEmpty"/> returns <see cref="true"/>, if there are no elements in
        ///     this subset. Otherwise it returns <see cref="false"/>.
        ///   </para>
        /// </summary>
        public virtual bool IsEmpty
        {
            // Costs a full Count, which some subclasses compute by enumerating every element or by
            // throwing; override where emptiness is cheaper to find.
            get { return this.Count == 0; }
        }

        /// <summary>
        ///   returns whether the <paramref name="t"/> element is in the subset
        /// </summary>
        /// <param name="t"> an element </param>
        /// <returns> whether <paramref name="t"/> is an element of the set.
        ///</returns>
        abstract public bool IsIn(T t);

        /// <summary>
        ///  returns whether the <paramref name="t"/> element is in the subset,
        ///  as an automatic dereference done on <paramref name="t"/> (ref T t = transparent cast from T)
        /// </summary>
        /// <param name="t"> an element </param>
        /// <returns> whether <paramref name="t"/> is an element of the set.
        ///</returns>
        public virtual bool IsIn(ref T t)
        {
            // By default the reference is not updated; only overrides that replace t with the
            // stored equal element give a canonical instance back.
            return IsIn(t);
        }

        /// <summary>
        ///   returns whether the <paramref name="t"/> element is not in the subset
        ///   This is the negation of <see cref="IsIn"/>
        /// </summary>
        /// <param name="t"> an element </param>
        /// <returns> whether <paramref name="t"/> is not an element of the set.
        ///</returns>
        public virtual bool IsNotIn(T t)
        {
            return !IsIn(t);
        }

        #endregion

        #region IFunction

        /// <summary>
        ///   applies <paramref name="t"/> of type domain to the set, to
        ///   determine the existent property
        ///   This is the same as <see cref="IsIn"/>
        /// </summary>
        /// <param name="t"> an element </param>
        /// <returns> is true, if <paramref name="t"/> exists in the set,
        ///          else false is returned </returns>
        public virtual bool Apply(T t)
        {
            return IsIn(t);
        }

        /// <summary>
        ///    applies <paramref name="eN"/> of type domain to the set, to
        ///    determine the existent property
        /// </summary>
        /// <param name="eN"> an enumerator over elements </param>
        /// <returns>
        ///   enumerators of the truth value of the application <see cref="Apply"/>
        /// </returns>
        public virtual IEnumerable<bool> Apply(IEnumerable<T> eN)
        {
            // Lazy: nothing is tested until the caller enumerates the result, and each element is
            // tested against the set's state at that moment.
            foreach (T t in eN)
                yield return Apply(t);
        }

        #endregion

        #region IRelation

        /// <summary>
        ///   an analogy to <see cref="IFunction.Apply(T)"/> as function is a subclass of relation
        /// </summary>
        /// <param name="t1"> for a relation r, (t1, t2) is in r, so that t1 is in the domain of r</param>
        /// <param name="t2"> is in codomain of r, parameter as bool similar to  IFunction.Apply(T)-    returning https://en.wikipedia.org/wiki/Three-valued_logic</param>
        /// <returns> returns three valued logic (boolean) Trivalent Yes(true), No(false), Maybe(NaN)
        ///  i.e.  r(t1,t2) where r is this relation</returns>
        public virtual Bool3 IsIn(T t1, bool t2)
        {
            // Yields true when membership matches t2, so (t, false) holds for every t outside the
            // set; the result is never the third value.
            return new Bool3(Apply(t1) == t2);
        }

        /// <summary>
        ///   is valid, if t1 is not in the set, else t2 is determined
        ///   by the application of t1 to this set
        /// </summary>
        public virtual Bool3 IsIn(Pair<T, bool> v)
        {
            return IsIn(v.First, v.Second);
        }

        /// <summary>
        ///   is valid, if 'eN.First' is not in the set, else Second is determined
        ///   by the application <see cref="IFunction.Apply(T)"/> of First to this set
        /// </summary>
        public virtual IEnumerable<Bool3> IsIn(IEnumerable<Pair<T, bool>> eN)
        {
            foreach (Pair<T, bool> t in eN)
                yield return IsIn(t.First, t.Second);
        }

        /// <summary>
        ///   gets the related entities for a property
        /// </summary>
        /// <param name="t">
        ///   an element from the domain
        /// </param>
        /// <returns>
        ///   the related value for t
        /// </returns>
        virtual public IEnumerable<bool> GetRelatedForward(T t)
        {
            // Always exactly one value: the membership of t.
            yield return IsIn(t);
        }

        /// <summary>
        ///   gibt Elemente der Domaene zurueck,
        ///   fuer die zum Wert r der Relation gehoert oder null, falls dies
        ///   nicht implementiert ist.
        /// </summary>
        /// <param name="t">
        ///   Element aus der Kodomaene
        /// </param>
        /// <returns>
        ///   Elemente, null, wenn ITransform.RelatedBackwardIsImplemented == false
        /// </returns>
        virtual public IEnumerable<T> GetRelatedBackward(bool t)
        {
            // Only the true value maps back to elements (this set itself); the elements mapped to
            // false are not enumerable here, hence null.
            if (t)
                return this;
            else
                return null;
        }

        virtual public IEnumerable<T> PreSet
        {
            get { return this; }
        }

        virtual public IEnumerable<bool> PostSet
        {
            // Null signals that the codomain is not offered as an enumeration.
            get { return null; }
        }

        #endregion


        #region IEnumerable Members

        /// <summary>
        ///   Returns an enumerator over the elements of this subset.
        /// </summary>
        abstract public IEnumerator<T> GetEnumerator();

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Non-generic enumeration reuses the generic enumerator, so subclasses override only one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

}
