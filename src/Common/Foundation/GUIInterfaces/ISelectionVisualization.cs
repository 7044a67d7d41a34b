/*
 * Extends ISelectionProvider with two settable selection sets, one typed as IReadSet<T> and one
 * typed as IChangeSet<T>.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface ISelectionVisualization<T> : ISelectionProvider<T>
    {
        IReadSet<T> SelectionReadSet { get; set; }
        IChangeSet<T> SelectionChangeSet { get; set; }
    }
}
