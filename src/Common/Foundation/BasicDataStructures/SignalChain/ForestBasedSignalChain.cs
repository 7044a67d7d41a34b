/*
 * Exposes a signal chain built from separate forests: each column forest's top nodes are the
 * blocks of that column, the left and right pin forests map a block to its pins, and two more
 * forests map pins to connections and connections back to pins. Queries read these forests
 * directly. Changes in any attached forest or in the pin direction property arrive at a private
 * handler, which builds a SimpleSignalChainChangedEventArgs describing what changed and re-raises
 * it through the single Changed event. Dispose detaches everything by assigning null through the
 * same setters used for attachment.
 */
#region Using Directives

using System.Collections.Generic;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
    [ComVisible(false)]
    public partial class ForestBasedSignalChain<T> : DisposableBase, ISignalChain<T>, ISignalChainManipulator<T>
    {
        /// <summary>
        /// Ordered column forests; the list index is the column number used by BlocksOfColumn and
        /// by the change map in ColumnForestEventHandler.
        /// </summary>
        private List<IForest<T>> m_Columns;

        private IForest<T> m_LeftPinForest;
        private IForest<T> m_RightPinForest;

        private IForest<T> m_ConnectionsOfPinForest;
        private IForest<T> m_PinsOfConnectionForest;
        private IProperty<T, IPinDirection> m_PinDirectionProperty;

        /// <summary>
        /// Holds the subscribers of the public Changed event; RaiseEvent reports through it with
        /// this chain as sender.
        /// </summary>
        protected EventWrapper<ISignalChain<T>, SignalChainChangedEventArgs<T>> m_Changed;

        public void AddColumn(IForest<T> f)
        {
            // Forwards to the two-argument overload with false as its second argument.
            AddColumn(f, false);
        }


        public virtual IForest<T> LeftPinForest
        {
            get { return m_LeftPinForest; }
            // Goes through SetForest with LeftPinForestEventHandler, so changes in the new forest
            // are reported as pin changes.
            set { SetForest(ref m_LeftPinForest, value, LeftPinForestEventHandler); }
        }

        public virtual void SetLeftRightPinForests(IForest<T> leftPinForest, IForest<T> rightPinForest)
        {
            LeftPinForest = leftPinForest;
            RightPinForest = rightPinForest;
            // Raised after both assignments with null arguments, in addition to anything the two
            // setters raise themselves.
            RaiseEvent(null);
        }

        public virtual IForest<T> RightPinForest
        {
            get { return m_RightPinForest; }
            set { SetForest(ref m_RightPinForest, value, RightPinForestEventHandler); }
        }

        public IForest<T> ConnectionsOfPinForest
        {
            get { return m_ConnectionsOfPinForest; }
            set { SetForest(ref m_ConnectionsOfPinForest, value, ConnectionsOfPinForestEventHandler); }
        }

        public IForest<T> PinsOfConnectionForest
        {
            get { return m_PinsOfConnectionForest; }
            set { SetForest(ref m_PinsOfConnectionForest, value, PinsOfConnectionForestEventHandler); }
        }

        public IProperty<T, IPinDirection> PinDirectionProperty
        {
            get { return m_PinDirectionProperty; }
            set
            {
                //replace eventhandler
                if (m_PinDirectionProperty != null)
                {
                    // The old property must be unsubscribed before ReplaceAndReferenceCount swaps
                    // the field, otherwise the handler would stay attached to an object this chain
                    // no longer holds.
                    m_PinDirectionProperty.Changed -= new VoidFunctor<object, PropertyChangedEventArgs<T, IPinDirection>>(PinDirectionPropertyEventHandler);
                }
                ReplaceAndReferenceCount(ref m_PinDirectionProperty, value);
                if (m_PinDirectionProperty != null)
                {
                    m_PinDirectionProperty.Changed += new VoidFunctor<object, PropertyChangedEventArgs<T, IPinDirection>>(PinDirectionPropertyEventHandler);
                }
            }
        }

        public IFunction<T, IPinDirection> PinDirectionFunction
        {
            get
            {
                // Without a property there is no getter function to hand out, so null is returned.
                if (PinDirectionProperty == null)
                {
                    return null;
                }
                return PinDirectionProperty.GetterFunction;
            }
            set
            {
                // Each assignment wraps the function in a fresh SimpleProperty, so reading
                // PinDirectionProperty afterwards returns that wrapper, not an object supplied by
                // the caller.
                SimpleProperty<T, IPinDirection> prop = new SimpleProperty<T, IPinDirection>();
                prop.GetterFunction = value;
                PinDirectionProperty = prop;
            }
        }

        public SimpleSignalChainChangedEventArgs<T> CreateEventArgs()
        {
            return new SimpleSignalChainChangedEventArgs<T>(true);
        }

        /// <summary>
        /// Flags every column index whose forest is the sender by reference. For example, with
        /// columns [A, B, A] and a change in A, the map becomes {0: true, 2: true}; if the sender
        /// is not a column, the map stays empty.
        /// </summary>
        private void ColumnForestEventHandler(IForest<T> forest, ForestChangedEventArgs<T> eA)
        {
            SimpleSignalChainChangedEventArgs<T> sscEA = CreateEventArgs();
            ExtendedDictionaryBiDir<int, bool> eDBDBool = new ExtendedDictionaryBiDir<int, bool>();
            int i = 0;
            foreach (IForest<T> c in m_Columns)
            {
                if (c == forest)
                {
                    eDBDBool[i] = true;
                }
                i++;
            }
            sscEA.SetBlocksOfColumnChanged(eDBDBool);
            RaiseEvent(sscEA);
        }

        private void LeftPinForestEventHandler(IForest<T> forest, ForestChangedEventArgs<T> eA)
        {
            SimpleSignalChainChangedEventArgs<T> sscEA = CreateEventArgs();
            // Null arguments give no detail about which nodes changed, so null is passed on for
            // both sets.
            if (eA == null)
            {
                sscEA.SetChildrenOfPinsChanged(null);
                sscEA.SetPinsOfBlocksChanged(null);
            }
            else
            {
                // The same ChildrenChanged set is reported both as pin children changed and as
                // pins of blocks changed.
                sscEA.SetChildrenOfPinsChanged(eA.ChildrenChanged);
                sscEA.SetPinsOfBlocksChanged(eA.ChildrenChanged);
            }
            RaiseEvent(sscEA);
        }

        private void RightPinForestEventHandler(IForest<T> forest, ForestChangedEventArgs<T> eA)
        {
            // Left and right pin changes are reported identically.
            LeftPinForestEventHandler(forest, eA);
        }

        private void PinDirectionPropertyEventHandler(object sender, PropertyChangedEventArgs<T, IPinDirection> eA)
        {
            // Only a fresh argument object is raised, with no detail about which pins changed
            // direction.
            SimpleSignalChainChangedEventArgs<T> sscEA = CreateEventArgs();
            RaiseEvent(sscEA);            
        }

        private void ConnectionsOfPinForestEventHandler(IForest<T> forest, ForestChangedEventArgs<T> eA)
        {
            SimpleSignalChainChangedEventArgs<T> sscEA = CreateEventArgs();
            // Always null: the forest's own change details are not passed on.
            sscEA.SetConnectionsOfPinsChanged(null);
            RaiseEvent(sscEA);
        }

        private void PinsOfConnectionForestEventHandler(IForest<T> forest, ForestChangedEventArgs<T> eA)
        {
            SimpleSignalChainChangedEventArgs<T> sscEA = CreateEventArgs();
            sscEA.SetPinsOfConnectionChanged(null);
            RaiseEvent(sscEA);
        }

        public ForestBasedSignalChain()
        {
            m_Columns = new List<IForest<T>>();
            m_Changed = new EventWrapper<ISignalChain<T>, SignalChainChangedEventArgs<T>>();
        }

        public virtual int NumberOfColumns
        {
            get { return m_Columns.Count; }
        }

        public virtual IEnumerable<T> BlocksOfColumn(int c)
        {
            // A column index outside 0 to NumberOfColumns - 1 makes the List indexer throw
            // ArgumentOutOfRangeException.
            return m_Columns[c].TopNodes;
        }

        public virtual IEnumerable<IEnumerable<T>> BlocksOfColumn(IEnumerable<int> eN)
        {
            // Lazy: indices are read, and BlocksOfColumn is called for each one, only while the
            // result is enumerated.
            foreach (int currentInt in eN)
            {
                yield return BlocksOfColumn(currentInt);
            }
        }


        public virtual IForest<T> LeftPinsOfBlock(T b)
        {
            // The top-node delegate reads m_LeftPinForest each time it runs, so it follows a later
            // replacement of that forest. The ChildNodesFunctor and IsLeafFunctor, by contrast,
            // are bound to the forest instance present when this call is made.
            return new FunctorBasedForest<T>(delegate() { return m_LeftPinForest.Children(b); }) { ChildNodesFunctor = new Functor<T, IEnumerable<T>>(m_LeftPinForest.Children), IsLeafFunctor = new Functor<T, bool>(m_LeftPinForest.IsLeaf) };
        }

        public virtual IEnumerable<IForest<T>> LeftPinsOfBlock(IEnumerable<T> eN)
        {
            foreach (T currentT in eN)
            {
                yield return LeftPinsOfBlock(currentT);
            }
        }

        public virtual IForest<T> RightPinsOfBlock(T b)
        {
            // Mirrors LeftPinsOfBlock, with the same split between the top-node delegate and the
            // instance-bound functors.
            return new FunctorBasedForest<T>(delegate() { return m_RightPinForest.Children(b); }) { ChildNodesFunctor = new Functor<T, IEnumerable<T>>(m_RightPinForest.Children), IsLeafFunctor = new Functor<T, bool>(m_RightPinForest.IsLeaf) };
        }

        public virtual IEnumerable<IForest<T>> RightPinsOfBlock(IEnumerable<T> eN)
        {
            foreach (T currentT in eN)
            {
                yield return RightPinsOfBlock(currentT);
            }
        }

        public virtual IEnumerable<T> ConnectionsOfPin(T p)
        {
            // With no connection forest attached, every pin has no connections instead of causing
            // an error.
            if (ConnectionsOfPinForest == null)
            {
                return new EmptyEnumerable<T>();
            }
            return ConnectionsOfPinForest.Children(p);
        }

        public virtual IEnumerable<IEnumerable<T>> ConnectionsOfPin(IEnumerable<T> eN)
        {
            foreach (T currentT in eN)
            {
                yield return ConnectionsOfPin(currentT);
            }
        }

        public virtual IEnumerable<T> PinsOfConnection(T p)
        {
            // With no forest attached, each connection yields an empty sequence.
            if (PinsOfConnectionForest == null)
            {
                return new EmptyEnumerable<T>();
            }
            return PinsOfConnectionForest.Children(p);
        }

        public virtual IEnumerable<IEnumerable<T>> PinsOfConnection(IEnumerable<T> eN)
        {
            foreach (T currentT in eN)
            {
                yield return PinsOfConnection(currentT);
            }
        }

        public virtual event VoidFunctor<ISignalChain<T>, SignalChainChangedEventArgs<T>> Changed
        {
            add
            {
                m_Changed.Event += value;
            }
            remove
            {
                m_Changed.Event -= value;
            }
        }

        public virtual void RaiseEvent(SignalChainChangedEventArgs<T> eA)
        {
            // Passes this chain as the sender; eA may be null, as in SetLeftRightPinForests.
            m_Changed.RaiseEvent(this, eA);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The event wrapper is disposed before the forests are detached below.
            m_Changed.Dispose();
            if (m_Columns != null)
            {
                // The columns are cleared before the list reference is dropped; the null check
                // makes a repeated Dispose skip this step.
                ClearColumns();
                m_Columns = null;
            }
            // Assigning null through the setters runs the same replacement path as a normal
            // assignment, so handlers attached to the old objects are detached with them.
            ConnectionsOfPinForest = null;
            LeftPinForest = null;
            PinsOfConnectionForest = null;
            RightPinForest = null;
            PinDirectionProperty = null;

        }
    }
}
