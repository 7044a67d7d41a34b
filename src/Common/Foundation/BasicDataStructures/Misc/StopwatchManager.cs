/*
 * Builds a tree of nested timed sections below one root stopwatch, and also keeps named shared
 * stopwatches that can be used from anywhere. A stack holds the open sections: StartSection starts
 * a child of the innermost one, EndSection stops the innermost, and Close stops the last remaining
 * entry, normally the root started by the constructor. Child lists live in a dictionary whose
 * default function supplies an empty list. Both the XML writer and StopWatchForest walk that
 * dictionary from the root. Add grafts another manager's tree under the current section.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Forest;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [ComVisible(false)]
    public class StopwatchManager
    {
        #region private static methods

        /// <summary>
        /// Walks depth-first: it opens a section for the stopwatch, writes its timing block,
        /// recurses into its children in insertion order, and then closes the section, so children
        /// nest inside their parent's section.
        /// </summary>
        private static void WriteInformation (StopwatchManager sWM, StopwatchExtended sW,
            Functor<object, object> startSectionFunctor,
            VoidFunctor<object, object> endSectionFunctor, Functor<object, object> startTimingInfoFunctor,
            VoidFunctor<object, object> endTimingInfoFunctor, VoidFunctor<string, object> valueFunctor)
        {
            var info = startSectionFunctor.Invoke(sW.Identifier);
            StopwatchExtended.WriteInformation(sW, startTimingInfoFunctor, endTimingInfoFunctor, valueFunctor);
            // For a leaf, the lookup relies on the dictionary's default function to yield an empty
            // list.
            foreach (var child in sWM.children[sW])
                WriteInformation(sWM, child, startSectionFunctor, endSectionFunctor, startTimingInfoFunctor,
                    endTimingInfoFunctor, valueFunctor);
            endSectionFunctor.Invoke(sW.Identifier, info);
        }

        public static void WriteInformation (StopwatchManager sWM,
            Functor<object, object> startSectionFunctor,
            VoidFunctor<object, object> endSectionFunctor, Functor<object, object> startTimingInfoFunctor,
            VoidFunctor<object, object> endTimingInfoFunctor, VoidFunctor<string, object> valueFunctor)
        {
            var topElement = sWM.topElement;
            WriteInformation(sWM, topElement, startSectionFunctor, endSectionFunctor, startTimingInfoFunctor, endTimingInfoFunctor, valueFunctor);
        }

        /// <summary>
        /// Produces nested Section elements named by identifier, each holding a Timing element
        /// whose attributes are the figures written by StopwatchExtended.WriteInformation.
        /// </summary>
        public static void WriteInformationDefault (XmlWriter writer, StopwatchManager sWM)
        {
            WriteInformation(sWM, section =>
            {
                writer.WriteStartElement("Section");
                writer.WriteAttributeString("Name", section.ToString());
                return null;
            }, (section, info) => { writer.WriteEndElement(); }, timer =>
            {
                writer.WriteStartElement("Timing");
                return null;
            }, (timer, info) => { writer.WriteEndElement(); }, (key, v) => writer.WriteAttributeString(key, v.ToString()));
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Guards the stack and the child lists during StartSection, EndSection and Add.
        /// </summary>
        private object lockObject = new object();

        public StopwatchManager (object identifier)
        {
            sharedStopwatches = new ExtendedDictionary<object, StopwatchExtended>();
            // An unknown name gets a new stopwatch named after it from the default function.
            sharedStopwatches.SetDefaultFunction(name => new StopwatchExtended(name));
            sharedStopwatches.CacheCaculatedValue = true;
            children = new ExtendedDictionary<StopwatchExtended, IList<StopwatchExtended>>();
            children.SetDefaultFunction(sW1 => new List<StopwatchExtended>());
            children.CacheCaculatedValue = true;
            stack = new Stack<StopwatchExtended>();
            // The root is pushed and started at once, so it runs from construction until Close.
            topElement = new StopwatchExtended(identifier);
            stack.Push(topElement);
            topElement.Start();
        }

        #endregion

        #region Public Methods

        public void StartSection (object identifier)
        {
            lock (lockObject)
            {
                // The new section becomes a child of the innermost open section and stays the
                // innermost until EndSection.
                var parent = stack.Peek();
                var newSW = new StopwatchExtended(identifier);
                children[parent].Add(newSW);
                stack.Push(newSW);
                newSW.Start();
            }
        }

        /// <summary>
        /// Ends whichever section is innermost rather than a named one, so calls must pair with
        /// StartSection. With only the root left it stops the root, and on an empty stack Pop
        /// throws InvalidOperationException.
        /// </summary>
        public void EndSection ()
        {
            lock (lockObject)
            {
                var stopwatch = stack.Pop();
                stopwatch.Stop();
            }
        }

        public void Close ()
        {
            var stopwatch = stack.Pop();
            stopwatch.Stop();
        }

        /// <summary>
        /// The returned object starts the stopwatch immediately and stops it on Dispose, so a using
        /// block times its body.
        /// </summary>
        public IDisposable StartSharedStopwatch (object name)
        {
            StopwatchExtended sW;
            lock (sharedStopwatches)
            {
                sW = sharedStopwatches[name];
            }
            return new SharedStopwatch(this, sW);
        }

        /// <summary>
        /// Returns a list built under the lock, so callers can enumerate it while other threads
        /// look up further names.
        /// </summary>
        public IEnumerable<StopwatchExtended> GetSharedStopwatches ()
        {
            lock (sharedStopwatches)
            {
                var sWList = new List<StopwatchExtended>();
                foreach (var key in sharedStopwatches.Keys)
                    sWList.Add(sharedStopwatches[key]);
                return sWList;
            }
        }

        /// <summary>
        /// Attaches another manager's root as a child of the current innermost section, then points
        /// this manager's entries at that manager's child lists. The lists are shared, not copied,
        /// so later changes in either manager show in both. The other root is not stopped here.
        /// </summary>
        public void Add (StopwatchManager sWM)
        {
            if (sWM == null)
                return;
            lock (lockObject)
            {
                var location = stack.Peek();
                var child = sWM.topElement;
                children[location].Add(child);
                Add(child, sWM);
            }
        }

        /// <summary>
        /// Recurses over the other manager's tree; for a leaf, that manager's default function
        /// yields an empty list, which is then stored here too.
        /// </summary>
        private void Add (StopwatchExtended parent, StopwatchManager sWM)
        {
            var childList = sWM.children[parent];
            children[parent] = childList;
            foreach (var child in childList)
                Add(child, sWM);
        }
        #endregion

        #region Inner Classes

        /// <summary>
        /// Each instance starts its stopwatch once in the constructor and stops it in Dispose, so
        /// disposing twice makes Stop throw.
        /// </summary>
        private class SharedStopwatch : IDisposable
        {
            private StopwatchManager stopwatchManager;
            private StopwatchExtended stopwatch;

            public SharedStopwatch (StopwatchManager sWM, StopwatchExtended sW)
            {
                stopwatchManager = sWM;
                stopwatch = sW;
                sW.Start();
            }
            public void Dispose ()
            {
                stopwatch.Stop();
            }
        }
        #endregion

        #region Private Fields
        private ExtendedDictionary<StopwatchExtended, IList<StopwatchExtended>> children;
        private StopwatchExtended topElement;
        private Stack<StopwatchExtended> stack;
        private ExtendedDictionary<object, StopwatchExtended> sharedStopwatches;
        #endregion
        #region Public Properties

        /// <summary>
        /// Builds a new forest view on each read, with the root as its single top node and each
        /// node's children taken from the dictionary. It reads the live child lists, so sections
        /// added later show up.
        /// </summary>
        public IForest<StopwatchExtended> StopWatchForest
        {
            get =>
                new FunctorBasedForest<StopwatchExtended>(
                    () => new OneValueEnumerable<StopwatchExtended>(topElement))
                    {
                        ChildNodesFunctor = children.Apply
                    };
        }

        #endregion
    }
}
