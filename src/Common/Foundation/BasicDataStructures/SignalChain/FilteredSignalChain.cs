/*
 * Presents a filtered view of another ISignalChain<T>. Each block, pin and connection query is
 * forwarded to the base chain, and its result goes, together with the queried key, through a
 * filter functor given at construction. The column count and the pin direction function come
 * straight from the base chain. Create builds the case where only the left and right pin forests
 * are narrowed by a boolean property, and routes change events of the base chain and of the
 * property into this chain's Changed event. The base chain and the filters are held through
 * reference counting and released in Dispose.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
  [ComVisible(false)]
  public class FilteredSignalChain<T> : BasicSignalChain<T>
  {

    #region Member

    /// <summary>
    /// Guards only the swap to null in Dispose. Queries read the fields without taking it.
    /// </summary>
    private readonly object lockObject = new object();
    private ISignalChain<T> baseSignalChain;
    Functor<int, IEnumerable<T>, IEnumerable<T>> blocksFilter;
    Functor<T, IForest<T>, IForest<T>> leftPinsFilter;
    Functor<T, IForest<T>, IForest<T>> rightPinsFilter;
    Functor<T, IEnumerable<T>, IEnumerable<T>> connectionsOfPinsFilter;
    Functor<T, IEnumerable<T>, IEnumerable<T>> pinsOfConnectionsFilter;

    #endregion // Member

    /// <summary>
    /// Returns elems unchanged and ignores the key r. Its shape fits the blocks, connections-of-pin
    /// and pins-of-connection filter slots.
    /// </summary>
    public static IEnumerable<T> IdentityFilter<R>(R r, IEnumerable<T> elems)
    {
      return elems;
    }

    #region constructor/destructor
    public static ISignalChain<T> Create(ISignalChain<T> baseSignalChain,
      IProperty<T, bool> pinsFilter)
    {
      // Blocks and both connection queries pass through unchanged. Each pin query wraps the base
      // forest in a new FilteredForest that uses pinsFilter.
      FilteredSignalChain<T> sC = new FilteredSignalChain<T>(baseSignalChain, 
        (int r, IEnumerable<T> blocks) => blocks,
        (b,f) => new FilteredForest<T>(f, pinsFilter), 
        (b, f) => new FilteredForest<T>(f, pinsFilter),
        (T p, IEnumerable<T> p2) => p2,
        (T p, IEnumerable<T> p2) => p2);
      
      // Events handling:                             
      VoidFunctor<ISignalChain<T>, SignalChainChangedEventArgs<T>> sCEH = (ISignalChain<T> sender, SignalChainChangedEventArgs<T> eA) => { sC.RaiseEvent(null); };
      // Both handlers drop sender and arguments and raise Changed with null arguments, so
      // subscribers learn only that something changed. They are kept in locals so that the
      // unconnect functor removes the same delegate instances that the connect functor added.
      VoidFunctor<object, PropertyChangedEventArgs<T, bool>> pEH = (object sender, PropertyChangedEventArgs<T, bool> eA) => { sC.RaiseEvent(null); };
      
      // set the event handlers, when ChangedWrapper connects
      // and unconnects:
      sC.ChangedWrapper.SetConnectFunctors(
        (object e) => { baseSignalChain.Changed += sCEH; pinsFilter.Changed += pEH; },
        (object e) => { baseSignalChain.Changed -= sCEH; pinsFilter.Changed -= pEH; }
      );
      return (sC);
    }

    /// <summary>
    /// Each argument is stored through ReplaceAndReferenceCount, and Dispose hands the same six
    /// back through DecrementRefCounter. The filters are invoked on every query, so a null filter
    /// makes that query throw.
    /// </summary>
    public FilteredSignalChain(ISignalChain<T> baseSignalChain, 
                               Functor<int, IEnumerable<T>, IEnumerable<T>> blocksFilter,
                               Functor<T, IForest<T>, IForest<T>> leftPinsFilter,
                               Functor<T, IForest<T>, IForest<T>> rightPinsFilter,
                               Functor<T, IEnumerable<T>, IEnumerable<T>> connectionsOfPinsFilter,
                               Functor<T, IEnumerable<T>, IEnumerable<T>> pinsOfConnectionsFilter)
    {
      ReplaceAndReferenceCount<ISignalChain<T>>(ref this.baseSignalChain, baseSignalChain);
      ReplaceAndReferenceCount<Functor<int, IEnumerable<T>, IEnumerable<T>>>(ref this.blocksFilter, blocksFilter);
      ReplaceAndReferenceCount<Functor<T, IForest<T>, IForest<T>>>(ref this.leftPinsFilter, leftPinsFilter);
      ReplaceAndReferenceCount<Functor<T, IForest<T>, IForest<T>>>(ref this.rightPinsFilter, rightPinsFilter);
      ReplaceAndReferenceCount<Functor<T, IEnumerable<T>, IEnumerable<T>>>(ref this.connectionsOfPinsFilter, connectionsOfPinsFilter);
      ReplaceAndReferenceCount<Functor<T, IEnumerable<T>, IEnumerable<T>>>(ref this.pinsOfConnectionsFilter, pinsOfConnectionsFilter);
    }
    #endregion // constructor/destructor
    #region ISignalChain<T> Members

    public override int NumberOfColumns
    {
      get 
      {
        return (baseSignalChain.NumberOfColumns); 
      }
    }

    public override IEnumerable<T> BlocksOfColumn(int c)
    {
      return(blocksFilter(c, baseSignalChain.BlocksOfColumn(c)));
    }

    public override IForest<T> LeftPinsOfBlock(T b)
    {
      return (leftPinsFilter(b, baseSignalChain.LeftPinsOfBlock(b)));
    }

    public override IForest<T> RightPinsOfBlock(T b)
    {
      return (rightPinsFilter(b, baseSignalChain.RightPinsOfBlock(b)));
    }

    public override IEnumerable<T> ConnectionsOfPin(T p)
    {
      return (connectionsOfPinsFilter(p, baseSignalChain.ConnectionsOfPin(p)));
    }

    public override IEnumerable<T> PinsOfConnection(T cnct)
    {
      return (pinsOfConnectionsFilter(cnct, baseSignalChain.PinsOfConnection(cnct)));
    }

    public override IFunction<T, IPinDirection> PinDirectionFunction
    {
      get { return (baseSignalChain.PinDirectionFunction); }
    }

    #endregion

    /// <summary>
    /// Fields are read and set to null under lockObject, so a concurrent or repeated Dispose gets
    /// null locals. The decrements run after the lock is released, then base disposal follows.
    /// </summary>
    public override void Dispose()
    {
      ISignalChain<T> bS;
      Functor<int, IEnumerable<T>, IEnumerable<T>> pF;
      Functor<T, IForest<T>, IForest<T>> lF;
      Functor<T, IForest<T>, IForest<T>> rF;
      Functor<T, IEnumerable<T>, IEnumerable<T>> cF;
      Functor<T, IEnumerable<T>, IEnumerable<T>> ophF;

      lock (lockObject)
      {
        bS = baseSignalChain;
        baseSignalChain = null;
        pF = blocksFilter;
        blocksFilter = null;
        lF = leftPinsFilter;
        leftPinsFilter = null;
        rF = rightPinsFilter;
        rightPinsFilter = null;
        cF = connectionsOfPinsFilter;
        connectionsOfPinsFilter = null;
        ophF = pinsOfConnectionsFilter;
        pinsOfConnectionsFilter = null;
      }

      DecrementRefCounter(bS);
      DecrementRefCounter(pF);
      DecrementRefCounter(lF);
      DecrementRefCounter(rF);
      DecrementRefCounter(cF);
      DecrementRefCounter(ophF);
      base.Dispose();
      return;
    }
  }
}
