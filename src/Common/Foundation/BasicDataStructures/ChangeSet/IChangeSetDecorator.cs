/*
 * Forwards every change-set and transaction call to a replaceable inner change set, as a base for
 * wrappers that override only some members. While no inner set is attached, changes are silently
 * dropped, begin calls return null or false, and EndTransaction returns null. Dispose detaches the
 * inner set, so calls made afterwards fall into that same no-op path.
 */
using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;


namespace torneTec.Common.Foundation.BasicDataStructures.ChangeSet
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class IChangeSetDecorator<T> : DisposableBase, IChangeSet<T>
    {
        IChangeSet<T> m_Decorated;
        /// <summary>
        /// Can be swapped at any time; later calls go to the new inner set.
        /// </summary>
        public IChangeSet<T> Decorated { get { return m_Decorated; } set { m_Decorated = value; } }

        public IChangeSetDecorator(IChangeSet<T> decorated)
        {
            Decorated = decorated;
        }

        #region IChangeSet<T> Interface
     
        public virtual void Clear()
        {
            if (m_Decorated == null)
                return;
            m_Decorated.Clear();
        }
        public virtual void Add(T t)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.Add(t);
        }
        /// <summary>
        /// Passed to the inner set as one bulk call instead of looping over Add(T), so a subclass
        /// that overrides only Add(T) does not see items added through this overload.
        /// </summary>
        public virtual void Add(IEnumerable<T> eN)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.Add(eN);
        }
        public virtual void Remove(T t)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.Remove(t);
        }
        public virtual void Remove(IEnumerable<T> eN)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.Remove(eN);
        }
        public virtual void Toggle(T t)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.Toggle(t);
        }
        public virtual void Toggle(IEnumerable<T> eN)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.Toggle(eN);
        }
        #endregion

        /// <summary>
        /// The inner set is only released, not disposed, since it may be shared.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Decorated = null;
        }

        #region Transaction members

        public virtual void BeginTransaction(bool undoRequested)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.BeginTransaction(undoRequested);
        }

        public virtual IUndo EndTransaction()
        {
            if (m_Decorated == null)
                return null;
            return m_Decorated.EndTransaction();
        }

        public virtual ITransactionInstance BeginReadTransaction()
        {
            if (m_Decorated == null)
                return null;
            return m_Decorated.BeginReadTransaction();
        }

        /// <summary>
        /// With no inner set, the out value is set to null and false is returned, so callers treat
        /// it like a timed-out lock.
        /// </summary>
        public virtual bool BeginReadTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            if (m_Decorated == null)
            {
                tI = null;
                return false;
            }
            return m_Decorated.BeginReadTransaction(tS, out tI);
        }
        public virtual void EndReadTransaction(ITransactionInstance tI)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.EndReadTransaction(tI);
        }

        public virtual ITransactionInstance BeginWriteTransaction()
        {
            if (m_Decorated == null)
                return null;
            return m_Decorated.BeginWriteTransaction();
        }

        /// <summary>
        /// Same no-inner-set convention as the timed read lock: null instance and false.
        /// </summary>
        public virtual bool BeginWriteTransaction(TimeSpan tS, out ITransactionInstance tI)
        {
            if (m_Decorated == null)
            {
                tI = null;
                return false;
            }
            return m_Decorated.BeginWriteTransaction(tS, out tI);

        }

        public virtual void EndWriteTransaction(ITransactionInstance tI)
        {
            if (m_Decorated == null)
                return;
            m_Decorated.EndWriteTransaction(tI);
        }
        #endregion
    }
}
