/*
 * Scrolls a view to an origin, to an origin given together with target coordinates, to a set of
 * items, or by a relative offset.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IScroll
    {
        void ScrollTo(Coordinate xOrigin, Coordinate yOrigin);
        void ScrollTo(Coordinate xOrigin, Coordinate yOrigin, Coordinate xTarget, Coordinate yTarget);
        /// <summary>
        /// Takes a non-generic IEnumerable, so any collection of elements can be passed.
        /// </summary>
        void ScrollTo(IEnumerable eN);
        void ScrollBy(Coordinate xOffset, Coordinate yOffset);
    }
}
