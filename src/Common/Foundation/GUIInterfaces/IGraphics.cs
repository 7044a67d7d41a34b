/*
 * Wraps a System.Drawing Graphics together with default drawing resources (pen, brush, font and
 * string format), so drawing code can share one set of defaults.
 */
using System.Drawing;
using torneTec.Common.Foundation.BasicDataStructures;
using System.Windows.Forms;
using Drawing2D = System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IGraphics
    {
        Graphics Graphics { get; }

        Pen GetDefaultPen();
        Brush GetDefaultBrush();
        /// <summary>
        /// This overload takes the area to be filled, so the brush can depend on the rectangle.
        /// GetDefaultBrushForRectFunctor offers the same rectangle-to-brush lookup as a functor.
        /// </summary>
        Brush GetDefaultBrush(RectangleF rect);

        Functor<RectangleF, Brush> GetDefaultBrushForRectFunctor();
        Font GetDefaultFont();
        StringFormat GetDefaultStringFormat();
    }
}
