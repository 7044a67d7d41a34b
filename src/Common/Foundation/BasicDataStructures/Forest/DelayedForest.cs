/*
 * Wraps a forest and blocks the calling thread before forwarding each query. Every query and
 * RaiseEvent first waits CallDelay. The batch Children and IsLeaf overloads also wait a data delay
 * on their input and again on their result, with the length chosen by DataDelayFunctor for that
 * object. For example, a CallDelay of 10 ms and a functor returning 5 ms make IsLeaf(eN) block for
 * about 20 ms. Call counts are kept per instance and across all instances, and both can be read
 * and reset.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  /// <summary>
  /// Forest that may introduce call delays (delayed return) and data delays (time depending on data size returned)
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public partial class DelayedForest<T> : BasicForest<T>
  {
    private static long m_NumCallDelaysAll = 0;
    private long m_NumCallDelays = 0;
    private static long m_NumDataDelaysAll = 0;
    private long m_NumDataDelays = 0;

    private IForest<T> m_Forest = null;
    /// <summary>
    /// Zero by default, so an instance adds no call delay until CallDelay is set. Thread.Sleep
    /// throws for negative spans other than an infinite one.
    /// </summary>
    private TimeSpan m_CallDelay = new TimeSpan(0);
    /// <summary>
    /// The default returns zero for every object; setting the functor to null skips data delays
    /// entirely.
    /// </summary>
    private Functor<object, TimeSpan> m_DataDelayFunctor = new Functor<object, TimeSpan>(obj =>
    {
      // default value
      return TimeSpan.Zero;
    });
    private void WaitCallDelay()
    {
      m_NumCallDelaysAll++;
      m_NumCallDelays++;
      TimeSpan delay = this.m_CallDelay;
      Thread.Sleep(delay);
    }


    private void WaitDataDelay(object obj)
    {
      m_NumDataDelaysAll++;
      m_NumDataDelays++;
      // Read into a local once, so a change to DataDelayFunctor, such as Dispose setting it to
      // null, cannot take effect between the null check and the call.
      Functor<object, TimeSpan> functor = m_DataDelayFunctor;
      if (functor != null)
      {
        TimeSpan delay = functor.Invoke(obj);
        Thread.Sleep(delay);
      }
    }

    public static long NumCallDelaysAll { get { return m_NumCallDelaysAll; } }

    public static void ResetNumCallDelaysAll() { m_NumCallDelaysAll = 0; }

    public long NumCallDelays { get { return m_NumCallDelays; } }

    public void ResetNumCallDelays() { this.m_NumCallDelays = 0; }

    public TimeSpan CallDelay { get { return this.m_CallDelay; } set { m_CallDelay = value; } }

    public Functor<object, TimeSpan> DataDelayFunctor { get { return this.m_DataDelayFunctor; } set { this.m_DataDelayFunctor = value; } }

    public DelayedForest(IForest<T> f)
    {
      m_Forest = f;
      this.ChangedWrapper.ConnectFunctor = new VoidFunctor<object>(ConnectToEvents);
      this.ChangedWrapper.UnConnectFunctor = new VoidFunctor<object>(UnConnectFromEvents);
    }

    public override IEnumerable<T> TopNodes
    {
      get
      {
        WaitCallDelay();
        return m_Forest.TopNodes;
      }
    }

    public override IEnumerable<T> Children(T t)
    {
      WaitCallDelay();
      return m_Forest.Children(t);
    }

    public override IEnumerable<IEnumerable<T>> Children(IEnumerable<T> t)
    {
      WaitCallDelay();
      WaitDataDelay(t);
      IEnumerable<IEnumerable<T>> childs = m_Forest.Children(t);
      // The functor is handed the result sequence object itself, before any caller enumerates it.
      WaitDataDelay(childs);

      return childs;
    }

    public override bool IsLeaf(T t)
    {
      WaitCallDelay();
      return m_Forest.IsLeaf(t);
    }

    public override IEnumerable<bool> IsLeaf(IEnumerable<T> eN)
    {
      WaitCallDelay();
      WaitDataDelay(eN);
      IEnumerable<bool> res = m_Forest.IsLeaf(eN);
      WaitDataDelay(res);

      return res;
    }

    public override void RaiseEvent(ForestChangedEventArgs<T> eA) { WaitCallDelay(); base.RaiseEvent(eA); }

    public override void Dispose()
    {
      base.Dispose();
      m_Forest = null;
      this.DataDelayFunctor = null;
    }
  }
}
