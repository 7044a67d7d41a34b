/*
 * Describes where a dragged element of type T may be dropped. Each method returns a bool and,
 * through its ref parameters, can hand back the target element, the two neighbours of a drop
 * between elements, a section, or a named extra value.
 */
using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IDropOnDescription<T>
    {
        bool HasDropOn(ref T t);
        bool HasDropOn(ref T t, ref Bool3 horizontal, ref Bool3 vertical);
        bool HasDropBetween(ref T t1,ref T t2);
        bool HasSection(ref object section);
        /// <summary>
        /// Generic over R, so the caller states the expected type of the named value through the
        /// ref argument.
        /// </summary>
        bool HasAdditionalValue<R>(string name,ref R v);
    }
}
