/*
 * Draws an element of type T onto an IGraphics wrapper, reports the element's bounding box, and
 * searches it against a rectangle with a visitor.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Drawing;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IDrawItem<T>
    {
        bool Draw(IGraphics graphics,T t);
        RectangleF BoundingBox(IGraphics graphics,T t);
        /// <summary>
        /// The search takes the IGraphics as well, so it can measure the element the same way Draw
        /// and BoundingBox do.
        /// </summary>
        bool Find(IGraphics graphics,IVisitor<object> visitor,RectangleF rect,T t);
    }
}
