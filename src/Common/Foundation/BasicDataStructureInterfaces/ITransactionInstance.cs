using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Token of one open transaction, handed back by BeginTransaction and given to the matching
    /// EndTransaction; callers only pass it on.
    /// </summary>
    [ComVisible(false)]
    public interface ITransactionInstance
    {
    }
}
