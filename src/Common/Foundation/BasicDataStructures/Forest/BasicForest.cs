/*
 * Base for forests: subclasses supply Children for one node, and the batch Children and both
 * IsLeaf overloads are built on it, while TopNodes defaults to an empty list. Changed
 * subscriptions are kept in ChangedWrapper, and RaiseEvent publishes through it with this forest
 * as sender.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
    [ComVisible(false)]
    public abstract class BasicForest<T> : DisposableBase, IForest<T>
    {
        /// <summary>
        /// Public event wrapper through which RaiseEvent publishes changes. Dispose disposes it; as
        /// a struct it needs no assignment before use.
        /// </summary>
        public EventWrapper<IForest<T>, ForestChangedEventArgs<T>> ChangedWrapper;

        public abstract IEnumerable<T> Children(T t);

        public virtual IEnumerable<T> TopNodes
        {
            get
            {
                return new EmptyEnumerable<T>();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Lazy: Children is called for each node only as the result is enumerated.
        /// </summary>
        public virtual IEnumerable<IEnumerable<T>> Children(IEnumerable<T> eN)
        {
            foreach (T eN2 in eN)
            {
                yield return this.Children(eN2);
            }
            yield break;
        }

        /// <summary>
        /// Reads at most the first child and disposes the enumerator, so a node is a leaf exactly
        /// when its children list is empty.
        /// </summary>
        public virtual bool IsLeaf(T t)
        {
            using (IEnumerator<T> enumerator = this.Children(t).GetEnumerator())
            {
                return !enumerator.MoveNext();
            }
        }

        public virtual IEnumerable<bool> IsLeaf(IEnumerable<T> eN)
        {
            foreach (T eN2 in eN)
            {
                yield return this.IsLeaf(eN2);
            }
            yield break;
        }

        public virtual event VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> Changed
        {
            add
            {
                this.ChangedWrapper.Event += value;
            }
            remove
            {
                this.ChangedWrapper.Event -= value;
            }
        }

        public virtual void RaiseEvent(ForestChangedEventArgs<T> eA)
        {
            this.ChangedWrapper.RaiseEvent(this, eA);
        }

        /// <summary>
        /// Forwards to the two-argument RaiseEvent of forwardTo, which raises Changed from
        /// forwardTo with null args.
        /// </summary>
        public static void RaiseEventStatic(IForest<T> sender, ForestChangedEventArgs<T> eA, BasicForest<T> forwardTo)
        {
            forwardTo.RaiseEvent(sender, eA);
        }

        /// <summary>
        /// Both arguments are ignored and Changed is raised with null args, which
        /// AsyncCacheStalePreliminaryForest treats as a change to everything.
        /// </summary>
        public virtual void RaiseEvent(object sender, EventArgs e)
        {
            this.RaiseEvent(null);
        }

        public virtual void ResetEventKnowledge()
        {
        }

        /// <summary>
        /// The wrapper is disposed before the base.
        /// </summary>
        public override void Dispose()
        {
            this.ChangedWrapper.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Formats as "Forest(", then the debug info, then ")".
        /// </summary>
        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Forest(");
            DebugHelper.AppendDebugInfo(this, stringBuilder, true);
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
    }
}
