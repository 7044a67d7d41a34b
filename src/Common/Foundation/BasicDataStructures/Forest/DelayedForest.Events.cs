/*
 * Relays change events of the wrapped m_Forest to this forest's listeners, subscribing and
 * unsubscribing the same handler; a null m_Forest is skipped in both directions.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  public partial class DelayedForest<T>
  {
    /// <summary>
    /// Listens to the delayed forest while this forest has listeners.
    /// </summary>
    private void ConnectToEvents(object o)
    {
      if (m_Forest != null)
      {
        m_Forest.Changed += ForestEventHandler;
      }
    }

    private void UnConnectFromEvents(object o)
    {
      if (m_Forest != null)
      {
        m_Forest.Changed -= ForestEventHandler;
      }
    }

    private void ForestEventHandler(IForest<T> f, ForestChangedEventArgs<T> eA)
    {
      // The event arguments are forwarded unchanged.
      RaiseEvent(eA);
    }
  }
}
