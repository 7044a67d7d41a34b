/*
 * Defines a change set whose bulk operations reduce to per-element calls, and an adapter that
 * turns elements of one type into another before applying them to a change set.
 * ConversionChangeSet owns no elements: each Add, Remove or Toggle runs the element through the
 * converter and acts on the wrapped set, and every transaction call is handed straight to that
 * wrapped set, so undo and locking come from the wrapped set.
 */
#region Using directives

using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.ChangeSet
{
    ///<summary>
    /// This applies the first changes, only further changes that change this set
    /// will change the base set!
    /// 
    /// Toggleing is done in local set. So if you toggle an element a second time  toggling 
    /// in the target set wlll be undone!
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class ChangeSetBase<T> : BasicDataStructures.Transaction.TransactionBase, IChangeSet<T>
    {
        #region ChangeSet members
        public abstract void Clear();
        public abstract void Add(T t);
        /// <summary>
        /// Calls the single-element Add once per item, in enumeration order, so a subclass only has
        /// to implement Add(T) to get bulk adds too.
        /// </summary>
        public virtual void Add(IEnumerable<T> eN)
        {
            foreach (T t in eN)
                Add(t);
        }
 
        public abstract void Remove(T t);

        /// <summary>
        /// Like the bulk Add, this loops over Remove(T), so any filtering or conversion in the
        /// single-element override also applies here.
        /// </summary>
        public virtual void Remove(IEnumerable<T> eN)
        {
            foreach (T t in eN)
                Remove(t);
        }

        public abstract void Toggle(T t);

        /// <summary>
        /// Each item is toggled on its own; an item listed twice is toggled twice and ends where it
        /// started.
        /// </summary>
        public virtual void Toggle(IEnumerable<T> eN)
        {
            foreach (T t in eN)
                Toggle(t);
        }
        #endregion
    }

    [System.Runtime.InteropServices.ComVisible(false)]
    public class ConversionChangeSet<T, R> : ChangeSetBase<T>
    {
        /// <summary>
        /// Returns true and sets its out value when a T can be mapped to an R; on false the element
        /// is ignored.
        /// </summary>
        FunctorO<R, T, bool> toConverter;
        IChangeSet<R> baseSet;
        
        public ConversionChangeSet(IChangeSet<R> baseSet, FunctorO<R, T, bool> toConverter)
        {
            this.baseSet = baseSet;
            this.toConverter = toConverter;
        }

        #region ChangeSet members
        /// <summary>
        /// Clears the whole wrapped set, including elements that never came through this converter.
        /// </summary>
        public override void Clear()
        {
            baseSet.Clear();
        }
        public override void Add(T t)
        {
            R r;
                
            // Only elements that convert reach the wrapped set; for example, a converter that
            // rejects null leaves a null Add with no effect and no error.
            if (toConverter.Invoke(out r, t))
                baseSet.Add(r);
        }
 
        public override void Remove(T t)
        {
            R r;
            if (toConverter.Invoke(out r, t))
                baseSet.Remove(r);

        }

        public override void Toggle(T t)
        {
            R r;
            if (toConverter.Invoke(out r, t))
                baseSet.Toggle(r);
        }
        #endregion
        #region Transaction members

        /// <summary>
        /// The transaction belongs to the wrapped set, so changes made through this adapter are
        /// grouped and undone with the wrapped set's other changes.
        /// </summary>
        public override void BeginTransaction(bool undoRequested)
        {
            baseSet.BeginTransaction(undoRequested);
        }

        public override IUndo EndTransaction()
        {
            return baseSet.EndTransaction();
        }

        public override ITransactionInstance BeginReadTransaction()
        {
            return baseSet.BeginReadTransaction();
        }

        public override bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            return baseSet.BeginReadTransaction(tS, out tI);
        }

        public override void EndReadTransaction(ITransactionInstance tI)
        {
            baseSet.EndReadTransaction(tI);
        }
        public override ITransactionInstance BeginWriteTransaction()
        {
            return baseSet.BeginWriteTransaction();
        }

        public override bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            return baseSet.BeginWriteTransaction(tS, out tI);
        }
        
        public override void EndWriteTransaction(ITransactionInstance tI)
        {
            baseSet.EndWriteTransaction(tI);
        }
        #endregion
    }
}
