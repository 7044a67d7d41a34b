#region Using Directives

using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    /// <summary>
    /// Base of disposable objects that can be shared by reference counting. A new object holds one
    /// reference, that of its creator. Owners that store it take a reference with IncrementRefCounter
    /// (or ReplaceAndReferenceCount) and give it back with DecrementRefCounter; the object is disposed
    /// when the last reference is given back. A creator that hands its object over calls
    /// DecrementRefCounterNoFree, which gives up its reference without disposing.
    /// Objects that are no DisposableBase are not counted.
    /// </summary>
    [ComVisible(false)]
    public class DisposableBase : IDisposable
    {
        private int m_RefCounter = 1;
        private VoidFunctor<DisposableBase, EventArgs> m_DisposeEvent;

        /// <summary>
        /// Raised once, when the object is disposed.
        /// </summary>
        public event VoidFunctor<DisposableBase, EventArgs> DisposeEvent
        {
            add { lock (this) { m_DisposeEvent += value; } }
            remove { lock (this) { m_DisposeEvent -= value; } }
        }

        /// <summary>
        /// Overrides release their resources and then call base.Dispose, which raises DisposeEvent.
        /// </summary>
        public virtual void Dispose()
        {
            VoidFunctor<DisposableBase, EventArgs> disposeEvent;
            lock (this)
            {
                disposeEvent = m_DisposeEvent;
                m_DisposeEvent = null;
            }
            if (disposeEvent != null)
                disposeEvent(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gives up a reference without disposing, also when it was the last one.
        /// </summary>
        public void DecrementRefCounterNoFree()
        {
            Interlocked.Decrement(ref m_RefCounter);
        }

        /// <summary>
        /// Gives up a reference to o without disposing it, when o is counted.
        /// </summary>
        public static void DecrementRefCountNoFree1(object o)
        {
            DisposableBase dB = Counted(o);
            if (dB != null)
                dB.DecrementRefCounterNoFree();
        }

        /// <summary>
        /// Takes a reference to o, when o is counted.
        /// </summary>
        public static void IncrementRefCounter(object o)
        {
            DisposableBase dB = Counted(o);
            if (dB != null)
                Interlocked.Increment(ref dB.m_RefCounter);
        }

        /// <summary>
        /// Gives up a reference to o and disposes o when it was the last one.
        /// </summary>
        public static void DecrementRefCounter(object o)
        {
            DisposableBase dB = Counted(o);
            if (dB != null && Interlocked.Decrement(ref dB.m_RefCounter) == 0)
                dB.Dispose();
        }

        /// <summary>
        /// Gives up a reference to every element of eN.
        /// </summary>
        public static void DecrementRefCounterList(IEnumerable eN)
        {
            if (eN == null)
                return;
            // A copy is walked, since disposing an element may change the list.
            foreach (object o in ToArrayList(eN))
                DecrementRefCounter(o);
        }

        /// <summary>
        /// Stores newValue in field, taking a reference to the new value and giving up the one to the
        /// old value. A functor counts for the object it is bound to.
        /// </summary>
        public static void ReplaceAndReferenceCount<T>(ref T field, T newValue)
        {
            T oldValue = field;
            field = newValue;
            IncrementRefCounter(newValue);
            DecrementRefCounter(oldValue);
        }

        private static ArrayList ToArrayList(IEnumerable eN)
        {
            ArrayList l = new ArrayList();
            foreach (object o in eN)
                l.Add(o);
            return l;
        }

        private static DisposableBase Counted(object o)
        {
            Delegate d = o as Delegate;
            if (d != null)
                o = d.Target;
            return o as DisposableBase;
        }
    }
}
