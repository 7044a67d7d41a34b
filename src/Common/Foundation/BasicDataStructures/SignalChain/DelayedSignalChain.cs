/*
 * Adds artificial latency to another ISignalChain<T>. Each ISignalChain query first sleeps for
 * CallDelay, and calls that pass or return data also sleep for whatever DataDelayFunctor returns
 * for that data. Results come back from the wrapped chain unchanged, except that forests and the
 * pin direction function are wrapped in DelayedForest and DelayedFunction, which carry the same
 * delay settings. Changed events of the wrapped chain are raised again with this chain as sender,
 * after one call delay. Static and per-instance counters record how many delays were taken.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Forest;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.SignalChain
{
  [ComVisible(false)]
  public class DelayedSignalChain<T>
    : DisposableBase, ISignalChain<T>
  {

    #region Number of calls counting
    
    /// <summary>
    /// Counts WaitCallDelay calls across all instances of one closed generic type, since a static
    /// field exists once per DelayedSignalChain&lt;T&gt; for each T.
    /// </summary>
    static long m_NumCallDelaysAll = 0;
    
    public static long NumCallDelaysAll 
    {
      get
      {
        return (m_NumCallDelaysAll);
      }
    }                                                

    public static void ResetNumCallDelaysAll()
    {
      m_NumCallDelaysAll = 0;
    }
      
    long m_NumCallDelays = 0;

    public long NumCallDelays 
    {
      get
      {
        return (m_NumCallDelays);
      }
    }                                                

    public void ResetNumCallDelays()
    {
      m_NumCallDelays = 0;
    }
    #endregion
      
    #region Number of data call delays
    
    /// <summary>
    /// Rises on every WaitDataDelay, even when no DataDelayFunctor is set, so it counts data points
    /// rather than actual sleeps.
    /// </summary>
    static long m_NumDataDelaysAll = 0;

    long m_NumDataDelays = 0;
    
    
    #endregion

    #region Members
    
    ISignalChain<T> m_SignalChain = null;

    EventWrapper<ISignalChain<T>, SignalChainChangedEventArgs<T>> m_Changed;
    
    bool m_DelayForests = true;
    
    public bool DelayForests
    {
      get
      {
        return (m_DelayForests);
      }
      set
      {
        m_DelayForests = value;
      }
    }

    bool m_DelayFunctions = true;

    public bool DelayFunctions
    {
      get
      {
        return (m_DelayFunctions);
      }
      set
      {
        m_DelayFunctions = value;
      }
    }

    /// <summary>
    /// Zero by default, which makes Thread.Sleep only yield. A negative value other than -1 ms
    /// makes Thread.Sleep throw ArgumentOutOfRangeException, and -1 ms blocks forever.
    /// </summary>
    TimeSpan m_CallDelay = new TimeSpan(0);

    public TimeSpan CallDelay
    {
      get
      {
        return (m_CallDelay);
      }
      set
      {
        m_CallDelay = value;
      }
    }
    
    /// <summary>
    /// Maps the data of a call (an argument collection or a result) to how long to sleep for it.
    /// When null, no data sleep happens, but the call is still counted.
    /// </summary>
    Functor<object, TimeSpan> m_DataDelayFunctor = null;

    public Functor<object, TimeSpan> DataDelayFunctor
    {
      get
      {
        return (m_DataDelayFunctor);
      }
      set
      {
        m_DataDelayFunctor = value;
      }
    }

    #endregion

    #region Helper functions
    private void WaitCallDelay()
    {
      m_NumCallDelaysAll++;
      m_NumCallDelays++;
      TimeSpan ts = CallDelay;
      Thread.Sleep(ts);
    }
    
    private void WaitDataDelay(object obj )
    {
      m_NumDataDelaysAll++;
      m_NumDataDelays++;
      // Copied to a local before the null test, so a concurrent set to null cannot fall between
      // the test and the call.
      Functor<object, TimeSpan> ddF = DataDelayFunctor;
      if (ddF != null)
      {
        TimeSpan ts = ddF(obj);
        Thread.Sleep(ts);
      }
    }
    #endregion

    #region Signal chain decoration                              
    /// <summary>
    /// Wraps only while DelayForests is true. The wrapper gets this chain's CallDelay and
    /// DataDelayFunctor as they are at the moment of wrapping.
    /// </summary>
    private IForest<T> PrepareForest(IForest<T> f)
    {
      return ((DelayForests)? 
              new DelayedForest<T>(f)
                {
                  CallDelay = this.CallDelay, 
                  DataDelayFunctor = this.DataDelayFunctor
                } : f);
    }
    
    /// <summary>
    /// A null function is passed through unwrapped, as is any function while DelayFunctions is
    /// false.
    /// </summary>
    private IFunction<P, Q> PrepareFunction<P, Q>(IFunction<P, Q> f)
    {
      return (f == null || (!DelayFunctions)? 
              f :
                new DelayedFunction<P, Q>(f)
                  {
                    CallDelay = this.CallDelay, 
                    DataDelayFunctor = this.DataDelayFunctor
                  }
             );
    }
    #endregion

    #region Constructor/Destructor
    public DelayedSignalChain(ISignalChain<T> sC)
    {
      m_SignalChain = sC;
      // m_Changed calls these functors to hook RaiseEvent(ISignalChain, args) onto the wrapped
      // chain's Changed event and to unhook it. Both do nothing once m_SignalChain is null.
      m_Changed.ConnectFunctor = (object o) => { if (m_SignalChain != null) m_SignalChain.Changed += this.RaiseEvent; };
      m_Changed.UnConnectFunctor = (object o) => { if (m_SignalChain != null) m_SignalChain.Changed -= this.RaiseEvent; };
    }

    public override void Dispose()
    {
      m_SignalChain = null;
      m_DataDelayFunctor = null;
      base.Dispose();
    }
    #endregion
    
    #region ISignalChain<T> Members

    public int NumberOfColumns
    {
      get 
      {
        WaitCallDelay();
        return(m_SignalChain.NumberOfColumns);
      }
    }

    public IEnumerable<T> BlocksOfColumn(int c)
    {
      WaitCallDelay();
      IEnumerable<T> r =  m_SignalChain.BlocksOfColumn(c);
      WaitDataDelay(r);
      return(r);
    }

    /// <summary>
    /// Batch overloads sleep three times: once for the call, once for the argument collection and
    /// once for the result. With CallDelay 10 ms and a functor returning 5 ms, this call sleeps 20
    /// ms and a single-item query sleeps 15 ms.
    /// </summary>
    public IEnumerable<IEnumerable<T>> BlocksOfColumn(IEnumerable<int> eN)
    {
      WaitCallDelay();
      WaitDataDelay(eN);
      IEnumerable<IEnumerable<T>> r = m_SignalChain.BlocksOfColumn(eN);
      WaitDataDelay(r);
      return (r);
    }

    public IForest<T> LeftPinsOfBlock(T b)
    {
      WaitCallDelay();
      IForest<T> r = m_SignalChain.LeftPinsOfBlock(b);
      WaitDataDelay(r);
      return (PrepareForest(r));
    }

    public IEnumerable<IForest<T>> LeftPinsOfBlock(IEnumerable<T> eN)
    {
      WaitCallDelay();
      WaitDataDelay(eN);
      IEnumerable<IForest<T>> r = m_SignalChain.LeftPinsOfBlock(eN);
      WaitDataDelay(r);
      // The results are copied into a new list so that each forest can be wrapped by
      // PrepareForest. This enumerates the inner result at once, after its data delay.
      List<IForest<T>> r2 = new List<IForest<T>>();

      foreach (IForest<T> f in r)
        r2.Add(PrepareForest(f));

      return (r2);
    }

    public IForest<T> RightPinsOfBlock(T b)
    {
      WaitCallDelay();
      IForest<T> r = m_SignalChain.RightPinsOfBlock(b);
      WaitDataDelay(r);
      return (PrepareForest(r));
    }

    public IEnumerable<IForest<T>> RightPinsOfBlock(IEnumerable<T> eN)
    {
      WaitCallDelay();
      WaitDataDelay(eN);
      IEnumerable<IForest<T>> r = m_SignalChain.RightPinsOfBlock(eN);
      WaitDataDelay(r);
      List<IForest<T>> r2 = new List<IForest<T>>();

      foreach (IForest<T> f in r)
        r2.Add(PrepareForest(f));

      return (r2);
    }

    public IEnumerable<T> ConnectionsOfPin(T p)
    {
      WaitCallDelay();
      IEnumerable<T> r = m_SignalChain.ConnectionsOfPin(p);
      WaitDataDelay(r);
      return (r);
    }

    public IEnumerable<IEnumerable<T>> ConnectionsOfPin(IEnumerable<T> eN)
    {
      WaitCallDelay();
      WaitDataDelay(eN);
      IEnumerable<IEnumerable<T>> r = m_SignalChain.ConnectionsOfPin(eN);
      WaitDataDelay(r);
      return (r);
    }

    public IEnumerable<T> PinsOfConnection(T cnct)
    {
      WaitCallDelay();
      IEnumerable<T> r = m_SignalChain.PinsOfConnection(cnct);
      WaitDataDelay(r);
      return (r);
    }

    public IEnumerable<IEnumerable<T>> PinsOfConnection(IEnumerable<T> eN)
    {
      WaitCallDelay();
      WaitDataDelay(eN);
      IEnumerable<IEnumerable<T>> r = m_SignalChain.PinsOfConnection(eN);
      WaitDataDelay(r);
      return (r);
    }

    public IFunction<T, IPinDirection> PinDirectionFunction
    {
      get 
      {
        WaitCallDelay();
        // Only the call delay is taken here. No data delay applies to the returned function.
        return (PrepareFunction(m_SignalChain.PinDirectionFunction)); 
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

    /// <summary>
    /// Raises Changed with this chain as sender, without any delay.
    /// </summary>
    public virtual void RaiseEvent(SignalChainChangedEventArgs<T> eA)
    {
      m_Changed.RaiseEvent(this, eA);
    }

    /// <summary>
    /// Handler hooked onto the wrapped chain. It ignores the original sender f, waits one call
    /// delay and raises the event again with this chain as sender.
    /// </summary>
    public virtual void RaiseEvent(ISignalChain<T> f, SignalChainChangedEventArgs<T> eA)
    {
      WaitCallDelay();
      m_Changed.RaiseEvent(this, eA);
    }
    #endregion
  }

}
