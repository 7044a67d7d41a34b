#region Using Directives

using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation;

#endregion Using Directives


namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  /// <summary>
  /// Handles to make it possible to modify a connection defined by points directly
  /// </summary>
  /// <typeparam name="T"></typeparam>
  [ComVisible(false)]
  public class ConnectionHandlesDrawItem<T> : DrawItemBase<T>
  {
    #region Members
    #region Private
    private Functor<T, IEnumerable<PointF>> pointsFunctor;

    private VoidFunctor<IGraphics> drawHandleFunctor;

    private Functor<T, PointF, int, bool, object> createHandleFunctor;
    #endregion Private
    #endregion Members


    #region Methods
    #region Private
    private void DrawHandle(IGraphics graphics, Triple<PointF, int, bool> handleData)
    {
      if (drawHandleFunctor == null)
        return;

      Graphics g = graphics.Graphics;

      // The state is saved so the translation cannot leak into later drawing. The restore sits in
      // a finally block so it also runs if the functor throws.
      GraphicsState state = g.Save();

      try
      {
        // Moving the origin onto the handle point lets the handle functor draw around (0,0) and
        // stay unaware of where the handle sits.
        g.TranslateTransform(handleData.First.X, handleData.First.Y);

        drawHandleFunctor(graphics);
      }
      finally
      {
        g.Restore(state);
      }
    }

    private Triple<PointF, int, bool> GetHandleData(float x, float y, int index, bool isCorner)
    {
      return FTuple.Get(new PointF(x, y), index, isCorner);
    }

    private float Middle(float f1, float f2)
    {
      return (f1 + f2) / 2;
    }

    /// <summary>
    /// Yields one corner handle per point and, from the second point on, a midpoint handle before
    /// that point's corner. For points A, B, C the order is A, mid(A,B), B, mid(B,C), C, so n
    /// points give 2n-1 handles and an empty sequence gives none.
    /// </summary>
    private IEnumerable<Triple<PointF, int, bool>> GetPositions(IEnumerable<PointF> eN)
    {
      // The index is read before it is incremented. Corner A therefore gets 0, while mid(A,B) and
      // corner B both get 1, and mid(B,C) and corner C both get 2.
      int index = 0;

      // Null until the first point is seen, so no midpoint is produced before the first corner.
      PointF? lastPF = null;

      foreach (PointF pf in eN)
      {
        if (lastPF.HasValue)
        {
          // Midpoints carry false as their third value; corners carry true.
          yield return GetHandleData(Middle(pf.X, lastPF.Value.X), Middle(pf.Y, lastPF.Value.Y), index, false);
        }

        yield return GetHandleData(pf.X, pf.Y, index, true);

        ++index;

        lastPF = pf;
      }
    }
    #endregion Private
    #endregion Methods


    #region Properties
    #region Public
    /// <summary>
    /// Gets or sets the functor to fetch the points from an instance
    /// </summary>
    /// <value>the points functor, see also <see cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor{T, TResult}"/>, 
    /// the functor must not to <see langword="null"/></value>
    public Functor<T, IEnumerable<PointF>> PointsFunctor
    {
      get
      {
        return pointsFunctor;
      }
      set
      {
        pointsFunctor = value;
      }
    }

    /// <summary>
    /// Gets or sets the functor to draw the handle
    /// </summary>
    /// <value>the functor that draws the handle, see also <see cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.VoidFunctor{T}"/>. 
    /// If not explicitly set, a functions is used that draws a square with a size of 3x3. A handle may not detected be the hit dectection  <seealso cref="torneTec.Common.Foundation.GUIDataStructures.DrawItem.DrawItemBase{T}.Find"/>
    /// the functor must not to <see langword="null"/></value>
    public VoidFunctor<IGraphics> DrawHandleFunctor
    {
      get
      {
        return drawHandleFunctor;
      }
      set
      {
        drawHandleFunctor = value;
      }
    }

    /// <summary>
    /// Gets or sets the functor to create the handle, that is the object returned by <see cref="torneTec.Common.Foundation.GUIDataStructures.DrawItem.DrawItemBase{T}.Find"/>
    /// </summary>
    /// <value>the functor that create the handle, see also <see cref="torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor{T1, T2, T3, T4, TResult}"/>. 
    /// If not explicitly set, no handle will be returned by the hit detection <see cref="torneTec.Common.Foundation.GUIDataStructures.DrawItem.DrawItemBase{T}.Find"/>
    /// the functor may be <see langword="null"/></value>
    public Functor<T, PointF, int, bool, object> CreateHandleFunctor
    {
      get
      {
        return createHandleFunctor;
      }
      set
      {
        createHandleFunctor = value;
      }
    }
    #endregion Public
    #endregion Properties


    #region Construction
    #region Public
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pointsFunctor">the points functor, see <see cref="torneTec.Common.Foundation.GUIDataStructures.DrawItem.ConnectionHandlesDrawItem{T}.PointsFunctor"/>, must not to <see langword="null"/>
    /// </param>
    public ConnectionHandlesDrawItem(Functor<T, IEnumerable<PointF>> pointsFunctor)
    {
      this.pointsFunctor = pointsFunctor;

      // A default handle shape is set here. Without it Draw would draw nothing, because DrawHandle
      // returns early when the functor is null.
      DrawHandleFunctor = RectangleHandlesDrawItem<T>.DrawDefaultHandle;
    }
    #endregion Public
    #endregion Construction


    #region IDrawItem<T, GI> members implementation
    #region Public
    /// <summary>
    /// Draws all not DeviceDependent objects of the underlying instance.
    /// </summary>
    /// <param name="graphics">the graphics to draw on, must not to <see langword="null"/></param>
    /// <param name="t">the instance to draw, must not to <see langword="null"/></param>
    /// <returns>if at least of part of the instance is drawn then TRUE otherwise FALSE</returns>
    public override bool Draw(IGraphics graphics, T t)
    {
      // The property is read once into a local so one call works with a single functor throughout.
      Functor<T, IEnumerable<PointF>> pointsFunctor = PointsFunctor;
        
      // A missing functor or a missing point list still returns true; this call never reports
      // false.
      if (pointsFunctor == null)
        return true;
        
      IEnumerable<PointF> points = pointsFunctor(t);

      if (points == null)
        return true;

      foreach (Triple<PointF, int, bool> handleData in GetPositions(points))
      {
        DrawHandle(graphics, handleData);
      }

      return true;
    }

    /// <summary>
    /// Calculates the bounding box of the points of the instance
    /// </summary>
    /// <param name="graphics">the graphics to draw on, must not to <see langword="null"/></param>
    /// <param name="t">the instance, must not to <see langword="null"/></param>
    /// <returns>the rectangle enclosing all points, or an empty rectangle if there are no points</returns>
    public override RectangleF BoundingBox(IGraphics graphics, T t)
    {
      Functor<T, IEnumerable<PointF>> pointsFunctor = PointsFunctor;
      // A default RectangleF (0,0,0,0) is returned when there is no functor or no point list.
      RectangleF rect = new RectangleF();
      
      if (pointsFunctor == null)
        return rect;

      IEnumerable<PointF> points = pointsFunctor(t);

      if (points == null)
        return rect;

      rect = RectangleHelper.GetBoundingRectangle1(points);
      return rect;
    }

    /// <summary>
    /// Detects whether something of the instance intersects
    /// with the handles of the instance
    /// </summary>
    /// <param name="graphics">the graphics to draw on, must not to <see langword="null"/></param>
    /// <param name="visitor">the visitor for processing a object found, must not to <see langword="null"/>.</param>
    /// <param name="rect">the rectangle, must not to <see langword="null"/></param>
    /// <param name="t">the instance to draw, must not to <see langword="null"/></param>
    /// <returns>if something is equals to the parameter given or at least one handle intersects with the parameter given, 
    /// then <see langword="true"/> otherwise <see langword="false"/></returns>
    public override bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
    {
      Functor<T, IEnumerable<PointF>> pointsFunctor = PointsFunctor;
      Functor<T, PointF, int, bool, object> createHandleFunctor = CreateHandleFunctor;

      // Without a creation functor there is no object to hand to the visitor, so hit testing is
      // skipped.
      if (pointsFunctor == null || createHandleFunctor == null)
        return true;

      IEnumerable<PointF> points = pointsFunctor(t);

      if (points == null)
        return true;

      // Handles are tested in the order from GetPositions, and only the first one inside rect is
      // visited. The visitor's result is returned as is.
      foreach (Triple<PointF, int, bool> handleData in GetPositions(points))
      {
        // The test uses the handle's centre point only, not the drawn handle area. A handle counts
        // as hit only when rect covers its exact position.
        if (rect.Contains(handleData.First))
        {
          return visitor.Visit(createHandleFunctor(t, handleData.First, handleData.Second, handleData.Third));
        }
      }

      // True is also returned when no handle lies inside rect.
      return true;
    }
    #endregion Public
    #endregion IDrawItem<T, GI> members implementation
  }
}
