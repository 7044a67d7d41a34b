namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Class containing useful static methods for working with <see cref="RectangleF"/> objects.
    /// </summary>
    [ComVisible(false)]
    public static class RectangleHelper
    {
        /// <summary>
        /// Returns a rectangle that contains all possibilities for edges.
        /// </summary>
        /// <returns>A rectangle that contains all possibilities for edges.</returns>
        public static RectangleF GetMaxRectangleF()
        {
            // This is a fixed box from -1e6 to +1e6 on both axes, with a width and height of 2e6.
            // Coordinates beyond it are not covered.
            return new RectangleF(-1e6f, -1e6f, 2e6f, 2e6f);
        }

        /// <summary>
        /// Computes the rectangle comprising a single point.
        /// </summary>
        /// <param name="p">The point.</param>
        /// <returns>The point represented as rectangle.</returns>
        public static RectangleF GetRectangleF(PointF p)
        {
            // The size is tiny but not zero, so the result is not IsEmpty. This lets
            // GetBoundingRectangle keep a lone point instead of treating it as no rectangle at
            // all.
            return new RectangleF(p, new SizeF(0.0001f, 0.0001f));
        }

        /// <summary>
        /// Computes the bounding rectangle of two rectangles.
        /// </summary>
        /// <param name="rect1">A rectangle.</param>
        /// <param name="rect2">Another rectangle.</param>
        /// <returns>The bounding rectangle of <paramref name="rect1"/> and <paramref name="rect2"/>.</returns>
        public static RectangleF GetBoundingRectangle(RectangleF rect1, RectangleF rect2)
        {
            // An empty rectangle counts as "nothing yet" and is not merged. This means the bounds
            // never get pulled toward the origin. For example, merging empty with (5,5,1,1) gives
            // (5,5,1,1).
            if (rect1.IsEmpty)
            {
                return rect2;
            }

            if (rect2.IsEmpty)
            {
                return rect1;
            }

            // The result covers both rectangles. For example, (0,0,2,2) and (3,1,2,4) give left 0,
            // top 0, right 5, bottom 5, which is (0,0,5,5).
            float left = Math.Min(rect1.Left, rect2.Left);
            float top = Math.Min(rect1.Top, rect2.Top);
            float right = Math.Max(rect1.Right, rect2.Right);
            float bottom = Math.Max(rect1.Bottom, rect2.Bottom);
            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Computes the bounding rectangle of a rectangle and a point.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="p">The Point.</param>
        /// <returns>The bounding rectangle of <paramref name="rect"/> and <paramref name="p"/>.</returns>
        public static RectangleF GetBoundingRectangle(RectangleF rect, PointF p)
        {
            // The first point starts a tiny non-empty rectangle, so later points grow it instead
            // of restarting it.
            if (rect.IsEmpty)
            {
                return RectangleHelper.GetRectangleF(p);
            }

            float left = Math.Min(rect.Left, p.X);
            float top = Math.Min(rect.Top, p.Y);
            float right = Math.Max(rect.Right, p.X);
            float bottom = Math.Max(rect.Bottom, p.Y);
            return new RectangleF(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Computes the bounding rectangle of a set of points.
        /// </summary>
        /// <param name="points">The set of points.</param>
        /// <returns>The bounding rectangle of <paramref name="points"/>.</returns>
        public static RectangleF GetBoundingRectangle(params PointF[] points)
        {
            return RectangleHelper.GetBoundingRectangle1(points);
        }

        /// <summary>
        /// Computes the bounding rectangle of a set of points.
        /// </summary>
        /// <param name="points">The set of points.</param>
        /// <returns>The bounding rectangle of <paramref name="points"/>.</returns>
        public static RectangleF GetBoundingRectangle1(IEnumerable<PointF> points)
        {
            // This starts empty, so an empty sequence returns an empty rectangle. A single point
            // returns a 0.0001 by 0.0001 rectangle.
            RectangleF result = new RectangleF();
            foreach (PointF p in points)
            {
                result = RectangleHelper.GetBoundingRectangle(result, p);
            }

            return result;
        }

        /// <summary>
        /// Gets the mid point of a rectangle.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <returns>The mid point of <paramref name="rect"/>.</returns>
        public static PointF MidPoint(RectangleF rect)
        {
            // This is the centre, worked out from the edges. For example, (2,4,6,8) gives (5,8).
            return new PointF((rect.Left + rect.Right) / 2.0f, (rect.Top + rect.Bottom) / 2.0f);
        }

        /// <summary>
        /// Gets the position on a rectangle edge.
        /// </summary>
        /// <param name="rect">The rectangle.</param>
        /// <param name="side">An encoding for the side: 1: top, 2: right, 3: bottom, other: left.</param>
        /// <param name="relativePosition">The relative position between  0 and 1.</param>
        /// <returns>The position on  <paramref name="rect"/> edge defined by <paramref name="side"/> and <paramref name="relativePosition"/>.</returns>
        public static PointF EdgePosition(RectangleF rect, int side, float relativePosition)
        {
            float x;
            float y;
            // Sides 1, 2 and 3 are top, right and bottom, and any other value means left.
            // relativePosition is not clamped, so values outside 0 to 1 land beyond the edge. For
            // example, on (0,0,10,20) with side 2 and 0.5, the result is (10,10).
            switch (side)
            {
                default: // 0
                    x = rect.Left;
                    y = rect.Top + (relativePosition * rect.Height);
                    break;
                case 1:
                    x = rect.Left + (relativePosition * rect.Width);
                    y = rect.Top;
                    break;
                case 2:
                    x = rect.Right;
                    y = rect.Top + (relativePosition * rect.Height);
                    break;
                case 3:
                    x = rect.Left + (relativePosition * rect.Width);
                    y = rect.Bottom;
                    break;
            }

            return new PointF(x, y);
        }

        /// <summary>
        /// Inflates a rectangle so as to encompass a pen.
        /// </summary>
        /// <param name="rect">The rectangle to be inflated.</param>
        /// <param name="pen">The pen.</param>
        public static void Inflate(this ref RectangleF rect, Pen pen)
        {
            // A null pen needs no room and is skipped.
            if (pen == null)
            {
                return;
            }

            float w = pen.Width;
            // A pen one unit wide or thinner adds nothing. For example, a pen 3 wide gives 2 on
            // each side.
            w = Math.Max(w - 1.0f, 0.0f);
            rect.Inflate(new SizeF(w, w));
        }
    }
}
