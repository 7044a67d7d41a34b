/*
 * Wraps an IReadSet that may be null and forwards every read to it. A null inner set acts as an
 * empty set: Count 0, IsEmpty true, IsIn false and an empty enumerator. The constructor registers
 * connect and unconnect functors on ChangedWrapper, and through them the inner set's change
 * notifications are raised again from the inherited Changed event with this set as sender.
 */
#region Using directives

using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.ReadSet
{
    /// <summary> <para>
    ///   DecoratorReadset makes it possible to always have a ReadSet in places that are need it.
    /// </para>
    /// </summary>
    [ComVisible(false)]
    public class DecoratorReadSet<T> : BasicReadSet<T>, IReadSet<T>
    {
        IReadSet<T> decorated;

        /// <summary>
        /// Adapter so inner set events are relayed with this set as sender; it is subscribed to
        /// the inner set only while this set has handlers.
        /// </summary>
        void RaiseEvent(IReadSet<T> sender, ReadSetChangedEventArgs<T> eA)
        {
            // Resolves to the inherited one-argument RaiseEvent, which drops the inner sender and
            // raises the event with this set as sender.
            RaiseEvent(eA);
        }

        public IReadSet<T> Decorated
        {
            get { return decorated; }
            private set { decorated = value; }
        }

        public DecoratorReadSet(IReadSet<T> decorated)
        {
            Decorated = decorated;
            // With a null inner set no functors are registered, so inner changes can never reach
            // Changed handlers of this set.
            if (decorated != null)
            {
                // The lambdas read the field when the wrapper connects, not the constructor
                // argument. The setter is private, so the field keeps the constructor value.
                this.ChangedWrapper.ConnectFunctor += (u) => { this.decorated.Changed += RaiseEvent; };
                this.ChangedWrapper.UnConnectFunctor += (u) => { this.decorated.Changed -= RaiseEvent; };
            }
        }

        public override long Count
        {
            get 
            {
                return decorated == null ? 0 : decorated.Count;
            }
        }

        public override bool IsEmpty
        {
            get
            {
                return decorated == null ? true : decorated.IsEmpty;
            }
        }


        #region IReadSet Members

        public override IEnumerator<T> GetEnumerator()
        {
            if (decorated == null)
            {
                return new EmptyEnumerator<T>();
            }
            else
            {
                return decorated.GetEnumerator();
            }
        }

        #endregion

        #region IFunction Members

        public override bool IsIn(T t)
        {
            if (decorated == null)
                return false;
            return decorated.IsIn(t);
        }

        /// <summary>
        /// The inner check receives t by value, so this overload never changes the caller's t.
        /// </summary>
        public override bool IsIn(ref T t)
        {
            if (decorated == null)
                return false;
            return decorated.IsIn(t);
        }

        #endregion
    }
}
