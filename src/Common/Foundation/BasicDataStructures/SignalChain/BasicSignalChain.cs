/*
 * Declares a signal chain in terms of columns of blocks, the left and right pins of each block,
 * and the connections between pins. Subclasses supply the single-item topology queries and
 * PinDirectionFunction. The sequence overloads here lazily map each input through those queries.
 * Change notification goes through the public ChangedWrapper field: Changed, RaiseEvent and
 * Dispose all dereference it, so it must be assigned before any of them runs.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
    [ComVisible(false)]
    public abstract class BasicSignalChain<T> : DisposableBase, ISignalChain<T>
    {
        public EventWrapper<ISignalChain<T>, SignalChainChangedEventArgs<T>> ChangedWrapper;

        #region Topology inquiry
        public abstract int NumberOfColumns { get; }

        /// <summary>
        /// Deferred through yield return: nothing is queried until the result is enumerated, and
        /// each inner result comes from the abstract BlocksOfColumn(int) overload, in input order.
        /// </summary>
        public virtual IEnumerable<IEnumerable<T>> BlocksOfColumn(IEnumerable<int> eN)
        {
            foreach (var n in eN)
            {
                yield return this.BlocksOfColumn(n);
            }
        }

        /// <summary>
        /// Same lazy one-to-one mapping as BlocksOfColumn; an empty input yields an empty sequence.
        /// </summary>
        public virtual IEnumerable<IForest<T>> LeftPinsOfBlock(IEnumerable<T> eN)
        {
            foreach (var n in eN)
            {
                yield return this.LeftPinsOfBlock(n);
            }
        }

        public virtual IEnumerable<IForest<T>> RightPinsOfBlock(IEnumerable<T> eN)
        {
            foreach (var n in eN)
            {
                yield return this.RightPinsOfBlock(n);
            }
        }

        public virtual IEnumerable<IEnumerable<T>> ConnectionsOfPin(IEnumerable<T> eN)
        {
            foreach (var p in eN)
            {
                yield return this.ConnectionsOfPin(p);
            }
        }

        public IEnumerable<IEnumerable<T>> PinsOfConnection(IEnumerable<T> eN)
        {
            foreach (var p in eN)
            {
                // The single-pin overload is chosen because p is typed T, so this does not recurse
                // into the sequence overload.
                var it = this.PinsOfConnection(p);
                yield return it;
            }
        }


        public abstract IEnumerable<T> BlocksOfColumn(int c);

        public abstract IForest<T> LeftPinsOfBlock(T b);

        public abstract IForest<T> RightPinsOfBlock(T b);

        public abstract IEnumerable<T> ConnectionsOfPin(T p);
        public abstract IEnumerable<T> PinsOfConnection(T cnct);
        #endregion Topology inquiry

        #region Information inquiry
        public abstract IFunction<T, IPinDirection> PinDirectionFunction { get; }
        #endregion Information inquiry

        #region Event tools
        /// <summary>
        /// Subscriptions are stored on ChangedWrapper rather than on a field of this class, so
        /// raising and disposing must go through the wrapper.
        /// </summary>
        public virtual event VoidFunctor<ISignalChain<T>, SignalChainChangedEventArgs<T>> Changed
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

        public virtual void RaiseEvent(SignalChainChangedEventArgs<T> e)
        { this.ChangedWrapper.RaiseEvent(this, e); }

        /// <summary>
        /// Adapter shaped like a standard event handler: sender and e are ignored, and Changed is
        /// raised with null arguments.
        /// </summary>
        public virtual void RaiseEvent(Object sender, EventArgs e)
        { this.RaiseEvent(null); }
        #endregion Event tools

        public override void Dispose()
        {
            // The wrapper is released before base disposal.
            this.ChangedWrapper.Dispose();
            base.Dispose();
        }
    }
}
