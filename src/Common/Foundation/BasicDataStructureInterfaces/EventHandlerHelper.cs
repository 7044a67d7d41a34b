/*
 * Builds event handlers that hold their extra target value through a weak reference, so
 * subscribing does not keep that value alive. Create binds a three-argument handler and the value
 * into a private object and returns its Apply as a two-argument delegate. Once the value has been
 * collected, Apply stops calling the handler and raises a thread-static flag instead.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    [ComVisible(false)]
    public static class EventHandlerHelper
    {
        /// <summary>
        /// The returned delegate keeps the wrapper alive; only v is weakly held.
        /// </summary>
        public static VoidFunctor <S, T> Create <S, T, V>(VoidFunctor <S, T, V> f, V v)
        {
            return new EventHandlerImplementation <S, T, V>(f, v).Apply;
        }

        private class EventHandlerImplementation <S, T, V>
        {
            #region Constructors

            public EventHandlerImplementation(VoidFunctor <S, T, V> eventHandler, V v)
            {
                this.eventHandler = eventHandler;
                // A short weak reference (no resurrection tracking), so Target becomes null as
                // soon as v is collected.
                wRef = new WeakReference(v, false);
            }
            #endregion

            #region Methods

            public void Apply(S sender, T eA)
            {
                // Read once into a strong local, so the value cannot be collected between the null
                // check and the call.
                V val = (V) wRef.Target;
                if (null == (object) val)
                {
                    // Marks the handler as dead and signals it through the shared flag; the flag
                    // is only set here, never reset.
                    eventHandler = null;
                    eventHandlerInvalid = true;
                    return;
                }
                eventHandler(sender, eA, val);
            }
            #endregion

            #region Fields and Attributes

            private VoidFunctor <S, T, V> eventHandler;
            readonly WeakReference wRef;
            #endregion

            /// <summary>
            /// Reports "Invalid event handler" after collection, before eventHandler, which is null
            /// by then, would be read.
            /// </summary>
            public override string ToString()
            {
                V val = (V) wRef.Target;
                if (null == (object) val)
                {
                    return "Invalid event handler";
                }
                return
                    string.Format("Weak reference event handler: {0} (Method '{1}')",
                        val, eventHandler.Method.Name);
            }
        }

        /// <summary>
        /// ThreadStatic, so each thread sees only what Apply set on that thread, and the field
        /// initialises to false on each new thread.
        /// </summary>
        [ThreadStatic] public static bool eventHandlerInvalid;
    }
}
