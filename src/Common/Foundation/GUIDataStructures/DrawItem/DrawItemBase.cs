#region Using Directives

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

#endregion Using Directives


namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  /// <summary>
  /// the base class for all visitors handling drawing operations of T
  /// </summary>
  /// <typeparam name="T">the type to handle</typeparam>
  [ComVisible(false)]
  abstract public class DrawItemBase<T> : IDrawItem<T>
  {
    #region Methods
    #region Public
    /// <summary>
    /// Functor to get the appropriate Pen to draw T
    /// </summary>
    /// <param name="dI">the drawItem for which the pen should be returned</param>
    /// <param name="graphics">the graphics on which drawing should be done, not allowed to <see langword="null"/></param>
    /// <param name="t">the object to draw, not allowed to <see langword="null"/></param>
    /// <returns>in this base class the default pen is returned</returns>
    static public Pen GetPen(IDrawItem<T> dI, IGraphics graphics, T t)
    {
      // This is the default for the item's pen; the item and the instance are ignored here.
      return graphics.GetDefaultPen();
    }

    /// <summary>
    /// Functor to get the appropriate Brush to draw T
    /// </summary>
    /// <param name="dI">the drawItem for which the pen should be returned</param>
    /// <param name="graphics">the graphics on which drawing should be done, not allowed to <see langword="null"/></param>
    /// <param name="t">the object to draw, not allowed to <see langword="null"/></param>
    /// <returns>in this base class the default brush is returned</returns>
    static public Brush GetBrush(IDrawItem<T> dI, IGraphics graphics, T t)
    {
      return graphics.GetDefaultBrush();
    }

    /// <summary>
    /// Functor to get the appropriate Brush to draw T
    /// </summary>
    /// <param name="dI">the drawItem for which the pen should be returned</param>
    /// <param name="graphics">the graphics on which drawing should be done, not allowed to <see langword="null"/></param>
    /// <param name="rect">the rectangle where the brush is used</param>
    /// <param name="t">the object to draw, not allowed to <see langword="null"/></param>
    /// <returns>in this base class the default brush is returned</returns>
    static public Brush GetBrush(IDrawItem<T> dI, IGraphics graphics, RectangleF rect, T t)
    {
      // Passes rect through so the graphics can build a brush sized to the area, instead of using
      // the plain default.
      return graphics.GetDefaultBrush(rect);
    }

    /// <summary>
    /// Functor to get the appropriate Font to draw T
    /// </summary>
    /// <param name="dI">the drawItem for which the pen should be returned</param>
    /// <param name="graphics">the graphics on which drawing should be done, not allowed to <see langword="null"/></param>
    /// <param name="t">the object to draw, not allowed to <see langword="null"/></param>
    /// <returns>in this base class the default font is returned</returns>
    static public Font GetFont(IDrawItem<T> dI, IGraphics graphics, T t)
    {
      return graphics.GetDefaultFont();
    }

    /// <summary>
    /// Converts world coordinates to device space
    /// </summary>
    /// <param name="graphics">the graphics to use, must not to <see langword="null"/></param>
    /// <param name="p">the points to be converted, must not to <see langword="null"/></param>
    public static PointF ConvertToDeviceCoordinates(IGraphics graphics, PointF p)
    {
      PointF[] pnts = new PointF[] { p };

      // Converts the one-element array in place. The array is needed because TransformPoints works
      // only on arrays.
      graphics.Graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, pnts);

      return pnts[0];
    }

    /// <summary>
    /// Converts world coordinates to device space
    /// </summary>
    /// <param name="graphics">the graphics to use, must not to <see langword="null"/></param>
    /// <param name="rect">the rect to be converted, must not to <see langword="null"/></param>
    public static RectangleF ConvertToDeviceCoordinates(IGraphics graphics, RectangleF rect)
    {
      // Only the two opposite corners are transformed. Under rotation or shear the result
      // therefore will not enclose the whole transformed rectangle.
      PointF[] pnts = new PointF[] { rect.Location, new PointF(rect.Right, rect.Bottom) };
      
      graphics.Graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.World, pnts);

      PointF p1 = pnts[0];
      PointF p2 = pnts[1];

      // A transform with a negative scale can swap the corners. For example, y scaled by -1 maps y
      // 10..30 to -10..-30, so the minimum and absolute difference give top -30 and height 20.
      var x = System.Math.Min(p1.X, p2.X);    
      var y = System.Math.Min(p1.Y, p2.Y);

      return new RectangleF(new PointF(x, y), new SizeF(System.Math.Abs(p2.X - p1.X), System.Math.Abs(p2.Y - p1.Y)));
    }

    /// <summary>
    /// The default implementation for the hit detection in this base class 
    /// </summary>
    /// <param name="graphics">the graphics</param>
    /// <param name="visitor">the visitor visiting each element concurrent with the hit detection</param>
    /// <param name="rect">the rectangle to check</param>
    /// <param name="t">the instance in question</param>
    /// <returns>if <paramref name="rect"/> intersects the oundingBox of <paramref name="t"/> the result of applying <paramref name="visitor"/> on <paramref name="t"/> otherwise <see langword="true"/>.</returns>
    public bool FindSimple(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
    {
      // Hit detection uses only the bounding box of the instance, so any point inside the box
      // counts as a hit, even where nothing is drawn.
      RectangleF boundingBox = BoundingBox(graphics, t);

      // The visitor runs only when rect intersects the box; otherwise true is returned without
      // visiting.
      return !rect.IntersectsWith(boundingBox) || visitor.Visit(t);
    }

    #endregion Public
    #endregion Methods

    #region Construction
    #region Protected
    /// <summary>
    /// Standard constructor
    /// </summary>
    protected DrawItemBase()
    {
    }
    #endregion Protected
    #endregion Construction




    #region IDrawItem<T> members implementation
    #region Public

    /// <summary>
    /// Draws all not DeviceDependent objects of the underlying instance.
    /// </summary>
    /// <param name="graphics">the graphics to draw on, must not to <see langword="null"/></param>
    /// <param name="t">the instance to draw, must not to <see langword="null"/></param>
    /// <returns>if at least of part of the instance is drawn then TRUE otherwise FALSE</returns>
    public abstract bool Draw(IGraphics graphics, T t);

    /// <summary>
    /// Calculates the bounding box of the instance
    /// </summary>
    /// <param name="graphics">the graphics to draw on, must not to <see langword="null"/></param>
    /// <param name="t">the instance, must not to <see langword="null"/></param>
    /// <returns>the rectangle enclosing the instance</returns>
    public abstract RectangleF BoundingBox(IGraphics graphics, T t);

    /// <summary>
    /// Determines whether something of the visible instance intersects with <paramref name="rect"/>
    /// </summary>
    /// <param name="graphics">the graphics to draw on, must not to <see langword="null"/></param>
    /// <param name="visitor">the visitor for visiting the instance found, must not to <see langword="null"/>.</param>
    /// <param name="rect">the rectangle, must not to <see langword="null"/></param>
    /// <param name="t">the instance to draw, must not to <see langword="null"/></param>
    /// <returns>if something is equals to the parameter given or at least one handle intersects with the parameter given, 
    /// then <see langword="true"/> otherwise <see langword="false"/></returns>
    public virtual bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
    {
      // Base behaviour finds nothing and returns true. Derived items override this, or can call
      // FindSimple.
      return true;
    }

    #endregion Public
    #endregion IDrawItem<T> members implementation
  }
}
