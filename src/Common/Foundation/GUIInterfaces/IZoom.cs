/*
 * Zooms a view by x and y scale factors around an origin, from one rectangle onto another, or onto
 * a set of items.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IZoom
    {
        void ZoomBy(double xZoom, double yZoom, Coordinate xOrigin, Coordinate yOrigin);
        /// <summary>
        /// Gives the source rectangle as left, top, width and height and then the target rectangle
        /// the same way, eight coordinates in all.
        /// </summary>
        void ZoomTo(Coordinate xOriginLeft, Coordinate yOriginTop, Coordinate xOriginWidth, Coordinate yOriginHeight,
            Coordinate xTargetLeft, Coordinate yTargetTop, Coordinate xTargetWidth, Coordinate yTargetHeight);
        void ZoomTo(IEnumerable eN);
    }
}
