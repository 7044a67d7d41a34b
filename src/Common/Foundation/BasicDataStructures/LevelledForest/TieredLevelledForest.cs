/*
 * Presents a list of forests as one levelled forest. Level 0 nodes are the top nodes of the first
 * forest, and the children of a node at level i are looked up in forest i+1. AddLevel appends
 * forests and takes a reference on each, and Dispose releases those references along with the
 * change event. The batched Children and IsLeaf overloads evaluate each (level, node) pair in
 * input order and collect the results into a list.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;


namespace torneTec.Common.Foundation.BasicDataStructures.LevelledForest
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "SuppressMessage is ignored by torneTec XAD converter")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TieredLevelledForest<T> : DisposableBase, ILevelledForest<T>
    {
        private List<IForest<T>> m_Forests;

        public void AddLevel(IForest<T> f)
        {
            // Takes a reference before storing the forest. Dispose balances it with a decrement.
            DisposableBase.IncrementRefCounter(f);
            m_Forests.Add(f);
        }

        public TieredLevelledForest()
        {
            m_Forests = new List<IForest<T>>();
        }

        public IEnumerable<T> TopNodes
        {
            get
            {
                // With no levels there are simply no top nodes, rather than an index error.
                if (m_Forests.Count == 0)
                    return new EmptyEnumerable<T>();
                return m_Forests[0].TopNodes;
            }
        }

        public IEnumerable<T> Children(int level, T t)
        {
            // With three levels, Children(1, t) asks forest 2, while Children(2, t) finds no
            // forest 3 and yields an empty sequence.
            if (level + 1 < m_Forests.Count)
                return m_Forests[level + 1].Children(t);
            return new EmptyEnumerable<T>();
        }

        public IEnumerable<IEnumerable<T>> Children(IEnumerable<Pair<int, T>> eN)
        {
            List<IEnumerable<T>> res = new List<IEnumerable<T>>();
            foreach (Pair<int, T>  v in eN)
            {
                res.Add(Children(v.First, v.Second));
            }
            return res;
        }

        public bool IsLeaf(int level, T t)
        {
            // Nodes on the last level have no deeper forest, so they are always reported as
            // leaves.
            if (level + 1 < m_Forests.Count)
                return m_Forests[level + 1].IsLeaf(t);
            return true;
        }

        public IEnumerable<bool> IsLeaf(IEnumerable<Pair<int, T>> eN)
        {
            List<bool> res = new List<bool>();
            foreach (Pair<int, T> v in eN)
            {
                res.Add(IsLeaf(v.First, v.Second));
            }
            return res;
        }

        EventWrapper<ILevelledForest<T>, LevelledForestChangedEventArgs<T>> m_Changed;

        public event VoidFunctor<ILevelledForest<T>, LevelledForestChangedEventArgs<T>> Changed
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

        public void RaiseEvent(LevelledForestChangedEventArgs<T> eA)
        {
            m_Changed.RaiseEvent(this, eA);
        }

        public override void Dispose()
        {
            base.Dispose();
            // The null check lets a second Dispose skip releasing the forests again.
            if (m_Forests != null)
            {
                DisposableBase.DecrementRefCounterList(m_Forests);
                m_Forests = null;
            }
            m_Changed.Dispose();
        }
    }
}
