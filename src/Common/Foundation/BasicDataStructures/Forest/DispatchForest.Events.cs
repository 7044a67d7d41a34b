using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  public partial class DispatchForest<T>
  {
    /// <summary>
    /// Forwards the events of a forest used for an answer, once per forest, until ReleaseForests.
    /// </summary>
    private void RegisterWithForest(IForest<T> f)
    {
      lock (lockObject)
      {
        if (m_DispatchedForests.IsIn(f))
        {
          return;
        }
        m_DispatchedForests.Add(f);
      }
      f.Changed += ForestEventHandler;
    }

    /// <summary>
    /// Stops forwarding the events of all registered forests; they register again when used.
    /// </summary>
    private void ReleaseForests()
    {
      List<IForest<T>> forests;
      lock (lockObject)
      {
        forests = new List<IForest<T>>(m_DispatchedForests);
        m_DispatchedForests.Clear();
      }
      foreach (IForest<T> f in forests)
      {
        f.Changed -= ForestEventHandler;
      }
    }

    private void ForestEventHandler(IForest<T> f, ForestChangedEventArgs<T> eA)
    {
      RaiseEvent(f, eA);
    }
  }
}
