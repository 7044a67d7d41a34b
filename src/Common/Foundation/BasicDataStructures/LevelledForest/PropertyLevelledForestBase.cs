using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.LevelledForest
{
    /// <summary>
    /// Base of the levelled forests that group the objects of ObjectPool by the values of the
    /// properties in PropertyList, one property per level; Converter turns a property value into the
    /// node that stands for the group. Derived classes compute the nodes and keep their caches; this
    /// base watches the pool and the properties and reports their changes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class PropertyLevelledForestBase<T, R> : DisposableBase, ILevelledForest<T>
    {
        private IReadSet<T> m_ObjectPool;
        private IList<IProperty<T, R>> m_PropertyList = new List<IProperty<T, R>>();
        private List<VoidFunctor<object, PropertyChangedEventArgs<T, R>>> m_PropertyHandlers = new List<VoidFunctor<object, PropertyChangedEventArgs<T, R>>>();
        private Functor<R, T> m_Converter;
        private EventWrapper<ILevelledForest<T>, LevelledForestChangedEventArgs<T>> m_Changed;

        /// <summary>
        /// The objects grouped by this forest.
        /// </summary>
        public IReadSet<T> ObjectPool
        {
            get { return m_ObjectPool; }
            set
            {
                if (m_ObjectPool != null)
                    m_ObjectPool.Changed -= ReadSetChanged;
                m_ObjectPool = value;
                if (m_ObjectPool != null)
                    m_ObjectPool.Changed += ReadSetChanged;
                InvalidateCache();
            }
        }

        /// <summary>
        /// The property of each level; the list is read, so set a new list to change it.
        /// </summary>
        public IList<IProperty<T, R>> PropertyList
        {
            get { return m_PropertyList; }
            set
            {
                UnConnectProperties();
                m_PropertyList = value ?? new List<IProperty<T, R>>();
                for (int level = 0; level < m_PropertyList.Count; level++)
                {
                    int l = level;
                    VoidFunctor<object, PropertyChangedEventArgs<T, R>> handler = (sender, eA) => PropertyChanged(sender, eA, l);
                    m_PropertyHandlers.Add(handler);
                    m_PropertyList[level].Changed += handler;
                }
                InvalidateCache();
            }
        }

        /// <summary>
        /// Turns a property value into the node of its group.
        /// </summary>
        public Functor<R, T> Converter
        {
            get { return m_Converter; }
            set
            {
                m_Converter = value;
                InvalidateCache();
            }
        }

        public IEnumerable<T> TopNodes
        {
            get { return GetTopNodes(); }
        }

        public abstract IEnumerable<T> Children(int level, T t);

        public IEnumerable<IEnumerable<T>> Children(IEnumerable<Pair<int, T>> eN)
        {
            List<IEnumerable<T>> l = new List<IEnumerable<T>>();
            foreach (Pair<int, T> p in eN)
                l.Add(Children(p.First, p.Second));
            return l;
        }

        public bool IsLeaf(int level, T t)
        {
            IEnumerable<T> children = Children(level, t);
            return children == null || !children.GetEnumerator().MoveNext();
        }

        public IEnumerable<bool> IsLeaf(IEnumerable<Pair<int, T>> eN)
        {
            List<bool> l = new List<bool>();
            foreach (Pair<int, T> p in eN)
                l.Add(IsLeaf(p.First, p.Second));
            return l;
        }

        public event VoidFunctor<ILevelledForest<T>, LevelledForestChangedEventArgs<T>> Changed
        {
            add { m_Changed.Event += value; }
            remove { m_Changed.Event -= value; }
        }

        /// <summary>
        /// The sender argument is ignored; the event is raised with this forest as sender.
        /// </summary>
        public void RaiseEvent(object sender, LevelledForestChangedEventArgs<T> eA)
        {
            m_Changed.RaiseEvent(this, eA);
        }

        /// <summary>
        /// Drops all cached groups, as a change of the whole pool does, and reports it.
        /// </summary>
        protected void InvalidateCache()
        {
            ReadSetChanged(m_ObjectPool, null);
        }

        protected abstract IEnumerable<T> GetTopNodes();

        protected abstract void ReadSetChanged(IReadSet<T> readSet, ReadSetChangedEventArgs<T> eA);

        protected abstract void PropertyChanged(object sender, PropertyChangedEventArgs<T, R> eA, int level);

        public override void Dispose()
        {
            UnConnectProperties();
            if (m_ObjectPool != null)
                m_ObjectPool.Changed -= ReadSetChanged;
            m_Changed.Dispose();
            base.Dispose();
        }

        private void UnConnectProperties()
        {
            for (int level = 0; level < m_PropertyHandlers.Count && level < m_PropertyList.Count; level++)
                m_PropertyList[level].Changed -= m_PropertyHandlers[level];
            m_PropertyHandlers.Clear();
        }
    }
}
