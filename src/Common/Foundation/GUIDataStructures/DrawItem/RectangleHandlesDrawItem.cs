/*
 * Draws eight square handles around a rectangle that a functor derives from the item, and turns
 * hits on those handles into objects for a visitor. Draw asks rectangleFunctor for the rectangle
 * and gets the corner and edge-midpoint positions from GetPositions. For each position it shifts
 * the graphics origin to that point before calling drawHandleFunctor, which defaults to
 * DrawDefaultHandle. Find walks the same positions, hands the first one inside the searched
 * rectangle to createHandleFunctor, and passes that result to the visitor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIDataStructures;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  [ComVisibleAttribute(false)]
  public class RectangleHandlesDrawItem<T> :   DrawItemBase<T>
  {
    /// <summary>
    /// returns the rectangle, on which the handles are drawn (in world coordinates).
    /// The rectangle must be normalized
    /// </summary>
    Functor<T, RectangleF>               rectangleFunctor;
    /// <summary>
    /// draws where the graphic is already moved to the right position
    /// </summary>
    VoidFunctor<IGraphics>               drawHandleFunctor;
    /// <summary>
    /// Builds the object that Find gives to the visitor from the item and the hit handle position;
    /// while it is null, Find reports nothing.
    /// </summary>
    Functor<T, PointF, object> createHandleFunctor;

    public static void DrawDefaultHandle (IGraphics graphics)
      {
      Graphics g=graphics.Graphics;
      System.Drawing.PointF[] pts=new PointF[]{ new PointF(0,0), new PointF(3,3)};
      // Maps device points into world space, so w and h are the world-space size of 3 device
      // pixels. With a world-to-device scale of 2 they are 1.5, which gives the rectangle (-1.5,
      // -1.5, 3, 3): a handle 6 pixels wide at any zoom.
      g.TransformPoints(CoordinateSpace.World, CoordinateSpace.Device, pts);   
      float w=Math.Abs(pts[0].X-pts[1].X);
      float h=Math.Abs(pts[0].Y-pts[1].Y);
      // Centred on the origin, because DrawHandle has already translated the graphics to the
      // handle position.
      RectangleF rectangle=new RectangleF( -w, -h,2*w,2*h );
      using(Brush brush = new SolidBrush(Color.Green))
        g.FillRectangle(brush,rectangle);
      using(Pen pen = new Pen(Color.Black))
        g.DrawRectangle(pen, rectangle.Left,rectangle.Top,rectangle.Width,rectangle.Height);
      }

    /// moves the graphics to the handle position before drawing the handle
    private void DrawHandle(IGraphics graphics, Pair<PointF, RectangleF> handleData)
      {
      if( drawHandleFunctor==null )return;
      Graphics g=graphics.Graphics;
      // Saving and restoring the state keeps one handle's translation from adding to the next, and
      // the finally restores it even if the handle functor throws.
      GraphicsState gState=g.Save();
      try
        {
        g.TranslateTransform(handleData.First.X, handleData.First.Y);
        drawHandleFunctor.Invoke(graphics);
        }
      finally
        {
        g.Restore(gState);
        }   
      }


    private Pair<PointF, RectangleF> GetHandleData(float x, float y, RectangleF rect)
      {
      return FTuple.Get<PointF, RectangleF>(new PointF(x,y), rect);
      }

    /// <summary>
    /// returns the middle position
    /// </summary>
    private float Middle(float f1, float f2)
      {
      return (f1+f2)/2;
      }

    /// <summary>
    /// Yields eight positions starting at (Left, Top), then down the left edge, along the bottom,
    /// up the right edge and back along the top. For the rectangle (0, 0, 10, 20) they are (0,0),
    /// (0,10), (0,20), (5,20), (10,20), (10,10), (10,0) and (5,0), each paired with the whole
    /// rectangle.
    /// </summary>
    private IEnumerable<Pair<PointF, RectangleF>> GetPositions(RectangleF rect)
      {
      yield return GetHandleData(rect.Left,  rect. Top, rect);
      yield return GetHandleData(rect.Left,   Middle(rect. Top, rect.Bottom), rect);
      yield return GetHandleData(rect.Left,  rect.Bottom, rect);
      yield return GetHandleData(Middle(rect.Left, rect.Right), rect.Bottom, rect);
      yield return GetHandleData(rect.Right, rect.Bottom, rect);
      yield return GetHandleData(rect.Right,   Middle(rect.Bottom, rect.Top), rect);
      yield return GetHandleData(rect.Right, rect.Top, rect);
      yield return GetHandleData(Middle(rect.Left, rect.Right), rect.Top, rect);
      }
    
    public Functor<T, RectangleF> RectangleFunctor
      {
      get { return rectangleFunctor; }
      set { rectangleFunctor = value; }
      }

    public VoidFunctor<IGraphics> DrawHandleFunctor
      {
      get { return drawHandleFunctor; }
      set { drawHandleFunctor = value; }
      }

    public Functor<T, PointF, object> CreateHandleFunctor
      {
      get { return createHandleFunctor; }
      set { createHandleFunctor = value; }
      }

    
    public RectangleHandlesDrawItem(Functor<T, RectangleF> rectangleFunctor)
      {
      this.rectangleFunctor = rectangleFunctor;
      DrawHandleFunctor = new VoidFunctor<IGraphics>(DrawDefaultHandle);
      }


    #region IDrawItem<T> Member

    public override bool Draw(IGraphics graphics, T t)
      {
      // Copying the field to a local makes the null check and the call use the same delegate, even
      // if the property is set to null in between.
      Functor<T, RectangleF> tmpFunctor=rectangleFunctor;
      if( tmpFunctor==null )return true;
      RectangleF rect=tmpFunctor(t);
      // An empty rectangle draws no handles; Draw returns true in every case.
      if( rect.IsEmpty ) return true;
      foreach(Pair<PointF, RectangleF> pair in GetPositions(rect))
        DrawHandle(graphics, pair);
      return true;
      }

    public override RectangleF BoundingBox(IGraphics graphics, T t)
      {
      Functor<T, RectangleF> tmpFunctor=rectangleFunctor;
      if( tmpFunctor==null )return new RectangleF();
      // Returns the handle rectangle itself, with no margin for the parts of the handles drawn
      // outside its edges.
      return tmpFunctor(t);
      }

    public override bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
      {
      Functor<T, RectangleF> tmpFunctor1=rectangleFunctor;
      Functor<T, PointF, object>   tmpFunctor2=CreateHandleFunctor;
      if( tmpFunctor1==null || tmpFunctor2==null )return true;

      RectangleF rectangle = tmpFunctor1(t);
      if(rectangle.IsEmpty) return true;

      // Only the first handle position contained in rect is reported, and the visitor's result
      // becomes the result; when none is contained, true is returned.
      foreach(Pair<PointF, RectangleF> pair in GetPositions(rectangle))
        if(rect.Contains(pair.First))
          return visitor.Visit(tmpFunctor2(t, pair.First));

      return true;
      }


      #endregion
    }
}
