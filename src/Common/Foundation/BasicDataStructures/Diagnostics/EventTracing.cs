using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Diagnostics
{
    [ComVisible(false)]
    public static class EventTracing
    {
        private static bool enabled;

        /// <summary>
        /// Per thread: each thread keeps its own last raising element and its own prepared element.
        /// </summary>
        [ThreadStatic]
        internal static EventTracingElement lastElementThatRaisedAnEvent;
        [ThreadStatic]                
        internal static EventTracingElement preparedElement;
        
        private static readonly IList<EventTracingElement> rootEventTracingElements;

        public static bool Enabled
        {
            internal get { return enabled; }
            // Turning tracing off clears the collected roots before the flag changes. Turning it
            // on keeps whatever roots were there.
            set
            {
                if (value == false)
                    ResetRootEventTracingElements();
                enabled = value;
            }
        }

        static EventTracing()
        {
            rootEventTracingElements = new List<EventTracingElement>();
        }

        internal static void MemorizeRootEventTracingElements(EventTracingElement rootEventTracingElement)
        {
            lock (rootEventTracingElements)
            {
                rootEventTracingElements.Add(rootEventTracingElement);
            }
        }

        /// <summary>
        /// Returns the root events from the last event tracing at the moment.
        /// </summary>
        /// <returns></returns>
        public static IReadOnlyCollection<EventTracingElement> GetRootEventTracingElements()
        {
            lock (rootEventTracingElements)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while other
                // threads keep adding roots.
                return rootEventTracingElements.ToList();
            }
        }

        /// <summary>
        /// Resets the <see cref="GetRootEventTracingElements"/> to empty collection.
        /// </summary>
        public static void ResetRootEventTracingElements()
        {
            lock (rootEventTracingElements)
            {
                rootEventTracingElements.Clear();
            }
        }

        /// <summary>
        /// Prepare a tracing element. Only if tracing is enabled.
        /// </summary>
        /// <param name="actual">The object the tracing element stands for.</param>
        /// <returns>A tracing element, or <c>null</c>, if tracing is disabled.</returns>
        public static EventTracingElement PrepareEventTracingElement(object actual)
        {
            // When tracing is off this returns null; the later calls accept null and do nothing.
            if (Enabled)
                return new EventTracingElement(actual);
            return null;
        }

        /// <summary>
        /// Apply the prepared event tracing element. This method should be called
        /// from inside the method that should be traced. It retrieves the tracing element
        /// created with <see cref="PrepareEventTracingElement"/> and stores it in a thread local
        /// variable for further use.
        /// </summary>
        /// <param name="prepared">A prepared tracing element.</param>
        public static void ApplyPreparedEventTracingElement(ref EventTracingElement prepared)
        {
            if (Enabled && prepared != null)
            {
                // The element moves into the thread slot and the caller's reference is cleared, so
                // it cannot be applied twice.
                preparedElement = prepared;
                prepared = null;
            }
        }

        /// <summary>
        /// Memorizes the given event tracing element temporarily and links
        /// this element with an event occurence that will happen after this call.
        /// </summary>
        /// <param name="prepared">The tracing element do record.</param>
        public static void MemorizeTriggeredBy(EventTracingElement prepared)
        {
            // Does nothing unless this thread has already raised a traced event.
            if (Enabled && prepared != null && lastElementThatRaisedAnEvent != null)
                lastElementThatRaisedAnEvent.ExchangeLastTriggers(prepared);
        }
    }

    [ComVisible(false)]
    public sealed class EventTracingElement
    {
        private readonly object lockObject;
        private readonly object actual;
        private readonly System.Reflection.MethodInfo listener;
        private readonly List<EventTracingElement> triggeredBy;
        private readonly List<EventTracingElement> triggers;

        internal EventTracingElement(object actual)
        {
            lockObject = new object();
            this.actual = actual;
            triggeredBy = new List<EventTracingElement>();
            triggers = new List<EventTracingElement>();
        }

        internal EventTracingElement(object actual, System.Reflection.MethodInfo listener)
            : this(actual)
        {
            this.listener = listener;
        }

        public Object Actual
        {
            get { return actual; }
        }

        public System.Reflection.MethodInfo Listener
        {
            get { return listener; }
        }

        public IReadOnlyCollection<EventTracingElement> TriggeredBy
        {
            get
            {
                lock (lockObject)
                {
                    return triggeredBy.ToList();
                }
            }
        }

        public IReadOnlyCollection<EventTracingElement> Triggers
        {
            get
            {
                lock (lockObject)
                {                    
                    return triggers.ToList();
                }
            }
        }

        internal void AddTriggers(EventTracingElement eventTracingElement)
        {
            lock (lockObject)
            {
                triggers.Add(eventTracingElement);
            }
            eventTracingElement.AddTriggeredBy(this);
        }

        /// <summary>
        /// Replaces the most recent trigger with the given element and links it back; it throws if
        /// there are no triggers yet.
        /// </summary>
        internal void ExchangeLastTriggers(EventTracingElement eventTracingElement)
        {
            lock (lockObject)
            {
                triggers.RemoveAt(triggers.Count - 1);
                triggers.Add(eventTracingElement);
            }
            // The back link takes the other element's lock only after this one is released, so two
            // elements linking to each other at once on different threads cannot deadlock.
            eventTracingElement.AddTriggeredBy(this);
        }

        private void AddTriggeredBy(EventTracingElement eventTracingElement)
        {
            lock (lockObject)
            {
                triggeredBy.Add(eventTracingElement);
            }
        }

        /// <summary>
        /// Throws if Actual is null.
        /// </summary>
        public override string ToString()
        {
            return actual.ToString();
        }
    }
}
