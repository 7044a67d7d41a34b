#pragma warning disable 1591

namespace torneTec.Common.Foundation.BasicDataStructures.LevelledSignalChain
{
using System.Collections.Generic;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.SignalChain;

/// <summary> Specialized utility class to gather <see cref="LevelledSignalChainChangedEventArgs{T}"/>s in an efficient run-time manner, i.e.
///           if there was only on change. No copies of Sets are made.</summary>
/// <typeparam name="T">A type of signal chain object.</typeparam>
[ComVisible(false)]
public class LevelledSignalChainChangedEventArgsGatherer<T>
{
    private int m_TotalNumberOfGatheredEventArgs;
    private int m_NumberOfGatheredEventArgs;
    private bool m_AllChangesPossible;
    private bool m_NumberOfColumnsChanged;
    private torneTec.Common.Foundation.BasicDataStructures.Containers.Set<int> m_BlocksOfColumnChanged;
    private torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T> m_PinsOfBlocksChanged;
    private torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T> m_ChildrenOfPinsChanged;
    private torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T> m_ConnectionsOfPinsChanged;
    private torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T> m_PinsOfConnectionChanged;

    /// <summary>Only necessary initialization. Avoids the creation of objects which are not really used.</summary>
    private void Init()
    {
        m_AllChangesPossible = false;
        m_NumberOfColumnsChanged = false;
        m_BlocksOfColumnChanged = new torneTec.Common.Foundation.BasicDataStructures.Containers.Set<int>();
        m_PinsOfBlocksChanged = new torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T>();
        m_ChildrenOfPinsChanged = new torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T>();
        m_ConnectionsOfPinsChanged = new torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T>();
        m_PinsOfConnectionChanged = new torneTec.Common.Foundation.BasicDataStructures.Containers.Set<T>();
    }

    /// <summary>Utility method to reduce typing.</summary>
    /// <typeparam name="R">A type which might be related with T (corresponding subclass of T), or be T itself.</typeparam>
    /// <param name="f">The handler set. Can be null.</param>
    /// <param name="set">The output reference.</param>
    private void CombineChangeInfo<R>(IFunction<R, bool> f, ref Set<R> @set)
    {
        // A null set means this kind of change was already marked as "unknown", so later notices
        // cannot narrow it again.
        if (@set == null)
        {
            return;
        }
        if (f == null)
        {
            // A missing change function in any single notice makes the combined set null, meaning
            // every item of that kind may have changed.
            @set = null;
            return;
        }
        IEnumerable<R> changedNodes = f.GetRelatedBackward(true);
        if (changedNodes == null)
        {
            @set = null;
            return;
        }
        // Adds the items in place; e.g. notices naming {1,2} and {2,3} give {1,2,3}.
        @set.Add(changedNodes);
        return;
    }

    /// <summary>Resets the object to the state of being newly initialized.</summary>
    public void Reset()
    {
        // Only the per-batch count is cleared; the total count keeps growing across resets.
        NumberOfGatheredEventArgs = 0;
        Init();
    }

    /// <summary>
    /// Since it cannot be predicted whether <see cref="Reset"/> or <see cref="CombinedEventArgs"/> will be called
    /// all the time, it might be *useful* to store the number of currently combined chnages..
    /// </summary>
    public int NumberOfGatheredEventArgs
    {
        get { return this.m_NumberOfGatheredEventArgs; }
        set { this.m_NumberOfGatheredEventArgs = value; }
    }

    /// <summary>Adds an other level signal chain changed event arg to the internal buffers. Most state chnage information is aggregated<br />
    ///          Attention: <paramref name="eA"/>==null will evaluate AllChangesPossible.</summary>
    /// <param name="eA">A level signal chain changed event arg. Can be null.</param>
    public void Add(LevelledSignalChainChangedEventArgs<T> eA)
    {
        m_NumberOfGatheredEventArgs++;
        m_TotalNumberOfGatheredEventArgs++;

        // Once any notice was null, the result is already "everything changed", so the rest of the
        // batch is only counted.
        if (m_AllChangesPossible)
        {
            // If all changes possible aggregation information to Args is useless.
            return;
        }
        if (eA == null)
        {
            m_AllChangesPossible = true;
            return;
        }
        // OR-ed so that a single notice reporting a column count change is enough.
        m_NumberOfColumnsChanged |= eA.NumberOfColumnsChanged;
        CombineChangeInfo(eA.BlocksOfColumnChanged, ref m_BlocksOfColumnChanged);
        CombineChangeInfo(eA.PinsOfBlocksChanged, ref m_PinsOfBlocksChanged);
        CombineChangeInfo(eA.ChildrenOfPinsChanged, ref m_ChildrenOfPinsChanged);
        CombineChangeInfo(eA.ConnectionsOfPinsChanged, ref m_ConnectionsOfPinsChanged);
        CombineChangeInfo(eA.PinsOfConnectionChanged, ref m_PinsOfConnectionChanged);
    }

    /// <summary>
    /// Gets the accumulated as a new instance of <see cref="LevelledSignalChainChangedEventArgs{T}"/>. It calls
    /// reset to reinitialize this object. If this objects AllChangeabled
    /// the actual Args will be null.
    /// </summary>
    /// <returns>The combined Args or null if AllChangesPossible is set to true.</returns>
    public LevelledSignalChainChangedEventArgs<T> CombinedLevelledEventArgs
    {
        get
        {
            LevelledSignalChainChangedEventArgs<T> eA = null;
            if (!m_AllChangesPossible)
            {
                // The inner getter already calls Reset, and this one resets again; reading either
                // property always empties the gatherer.
                eA = new SignalChainLevelledSignalChainChangedEventArgs<T>(this.CombinedEventArgs);
            }
            // Reset runs whether or not a result was built, so a null result also starts a fresh
            // batch.
            Reset();
            return eA;
        }
    }

    /// <summary>
    /// Gets the accumulated as a new instance of <see cref="SignalChainChangedEventArgs{T}"/>. It calls
    /// reset to reinitialize this object. If this objects AllChangeabled
    /// the actual Args will be null.
    /// </summary>
    /// <returns>The combined Args or null if AllChangesPossible is set to true.</returns>
    public SignalChainChangedEventArgs<T> CombinedEventArgs
    {
        get
        {
            SignalChainChangedEventArgs<T> eA = null;
            if (!m_AllChangesPossible)
            {
                SimpleSignalChainChangedEventArgs<T> args = new SimpleSignalChainChangedEventArgs<T>(false);
                // The gatherer's own sets are handed over without copying; Reset then creates new
                // sets, so later additions do not change the returned notice.
                args.SetBlocksOfColumnChanged(m_BlocksOfColumnChanged);
                args.SetChildrenOfPinsChanged(m_ChildrenOfPinsChanged);
                args.SetConnectionsOfPinsChanged(m_ConnectionsOfPinsChanged);
                args.SetNumberOfColumnsChanged(m_NumberOfColumnsChanged);
                args.SetPinsOfBlocksChanged(m_PinsOfBlocksChanged);
                args.SetPinsOfConnectionChanged(m_PinsOfConnectionChanged);
                eA = args;
            }
            Reset();
            return eA;
        }
    }
}
}
#pragma warning restore 1591
