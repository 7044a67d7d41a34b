using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Visits elements; returning false stops the traversal. StartVisitHierarchical and
    /// StopVisitHierarchical bracket the visit of the children of an element.
    /// </summary>
    [ComVisible(false)]
    public interface IVisitor<in T>
    {
        bool Visit(T t);
        bool StartVisitHierarchical(T t);
        bool StopVisitHierarchical(T t);
    }
}
