using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Display text of a value together with its context (its ancestors), for a static and a
    /// dynamic environment.
    /// </summary>
    [ComVisible(false)]
    public interface IValueWithContext<T> : IFunctor<T, string, string, string>
    {
    }
}
