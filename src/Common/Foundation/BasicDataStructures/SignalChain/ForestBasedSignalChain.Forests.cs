using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
    public partial class ForestBasedSignalChain<T>
    {
        /// <summary>
        /// Appends a column; its blocks are the top nodes of f. The chain holds a counted reference
        /// to f and reports the changes of f as changes of the column.
        /// </summary>
        /// <param name="f">the forest of the new column</param>
        /// <param name="raiseEvent">whether listeners are told that the number of columns changed</param>
        public void AddColumn(IForest<T> f, bool raiseEvent)
        {
            DisposableBase.IncrementRefCounter(f);
            m_Columns.Add(f);
            f.Changed += ColumnForestEventHandler;
            if (raiseEvent)
            {
                SimpleSignalChainChangedEventArgs<T> sscEA = CreateEventArgs();
                sscEA.SetNumberOfColumnsChanged(true);
                RaiseEvent(sscEA);
            }
        }

        /// <summary>
        /// Removes all columns and releases their references.
        /// </summary>
        public void ClearColumns()
        {
            foreach (IForest<T> f in m_Columns)
            {
                f.Changed -= ColumnForestEventHandler;
            }
            DisposableBase.DecrementRefCounterList(m_Columns);
            m_Columns.Clear();
        }

        /// <summary>
        /// The handler is detached from the old forest before the swap and attached to the new one
        /// afterwards; no event is raised here.
        /// </summary>
        private void SetForest(ref IForest<T> field, IForest<T> value, VoidFunctor<IForest<T>, ForestChangedEventArgs<T>> handler)
        {
            if (field != null)
            {
                field.Changed -= handler;
            }
            DisposableBase.ReplaceAndReferenceCount(ref field, value);
            if (field != null)
            {
                field.Changed += handler;
            }
        }
    }
}
