using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Forest
{
  public partial class CombineForestsForest<T>
  {
    /// <summary>
    /// Listens to every combined forest while this forest has listeners.
    /// </summary>
    private void ConnectToEvents(object o)
    {
      if (m_Forests != null)
      {
        foreach (IForest<T> f in m_Forests)
        {
          f.Changed += ForestEventHandler;
        }
      }
    }

    private void UnConnectFromEvents(object o)
    {
      if (m_Forests != null)
      {
        foreach (IForest<T> f in m_Forests)
        {
          f.Changed -= ForestEventHandler;
        }
      }
    }

    /// <summary>
    /// A change of a combined forest is a change of the same nodes here.
    /// </summary>
    private void ForestEventHandler(IForest<T> f, ForestChangedEventArgs<T> eA)
    {
      RaiseEvent(eA);
    }
  }
}
