/*
 * Draws a small port marker anchored at the local origin: a closed curve through three points with
 * its tip towards negative x, flipped towards positive x for the right side. Pen and brush come
 * from replaceable functors, so callers decide per element how the marker is stroked and filled.
 * The static factories build such functors from connection and sanity callbacks and map the
 * tri-state sanity to a colour. Draw and BoundingBox each save the GDI+ state, apply the
 * mirroring, work in that space and restore the state in a finally block, so the transform never
 * leaks to the caller.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;


namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  /// <summary>
  /// PortDrawItem allows drawing a connector like shape
  /// at a fixed position (for the element with the specified rt).
  /// At the left side or rt side.
  /// </summary>
  [ComVisible(false)]
  public class PortDrawItem<T> : DrawItemBase<T>
  {
    #region Members
    /// <summary>
    /// False makes PrepareGraphics flip the x axis, turning the marker so its tip points to
    /// positive x instead of negative x.
    /// </summary>
    private bool m_LeftSide;
    private Functor<IDrawItem<T>, IGraphics, T, Pen> m_PenFunctor;
    private Functor<IDrawItem<T>, IGraphics, RectangleF, T, System.Drawing.Brush> m_BrushFunctor;

    // Points of the port
    public readonly PointF[] PortPoints = new PointF[]{
      new PointF(0, 6), 
      new PointF(-9, 0),
      new PointF(0, -6)
    };

    // rectangle around it
    public readonly RectangleF PortRectangle = new RectangleF(-9, -6, 9, 12);
    #endregion


    /// <summary>
    /// Maps a tri-state sanity to a colour: true gives black, unknown gives yellow and any other
    /// value gives red.
    /// </summary>
    static public Color GetSanityColor(Bool3 sanity)
    {
      if (sanity.IsTrue)
        return Color.Black;

      if (sanity.IsUnknown)
        return Color.Yellow;

      return Color.Red;
    }


    static public Functor<IDrawItem<T>, IGraphics, T, Pen> CreateDefaultPenFunctor1(Functor<T, bool> isConnectedFunctor, Functor<T, Bool3> sanityFunctor)
    {
      if (sanityFunctor == null)
      {
        // Without a sanity callback, every port is stroked with the graphics' default pen.
        return (IDrawItem<T> dI, IGraphics gr, T t) => { return gr.GetDefaultPen(); };
      }
      else
      {
        return delegate(IDrawItem<T> dI, IGraphics gr, T t)
        {
          // A new Pen is created on each call, coloured from the element's sanity; for example,
          // unknown sanity gives a yellow outline.
          return new Pen(GetSanityColor(sanityFunctor(t)));
        };
      }
    }


    static public Functor<IDrawItem<T>, IGraphics, RectangleF, T, Brush> CreateDefaultBrushFunctor1(Functor<T, bool> isConnectedFunctor, Functor<T, Bool3> sanityFunctor)
    {
      // Without a connection callback, the fill is always the graphics' default brush for the
      // given rectangle.
      if (isConnectedFunctor == null)
      {
        return (IDrawItem<T> dI, IGraphics gr, RectangleF rect, T t) => { return gr.GetDefaultBrush(rect); };
      }
      else
      {
        return delegate(IDrawItem<T> dI, IGraphics gr, RectangleF rect, T t)
        {
          if (isConnectedFunctor(t) == false)
            return gr.GetDefaultBrush(rect);

          // A connected port without a sanity callback counts as sane, so it is filled black; with
          // a callback, a false sanity fills it red.
          Bool3 sanity = Bool3.True;
          if (sanityFunctor != null)
            sanity = sanityFunctor(t);
          return new SolidBrush(GetSanityColor(sanity));
        };
      }
    }



    public Functor<IDrawItem<T>, IGraphics, T, Pen> PenFunctor
    {
      get { return m_PenFunctor; }
      set { m_PenFunctor = value; }
    }

    public Functor<IDrawItem<T>, IGraphics, RectangleF, T, Brush> BrushFunctor
    {
      get { return m_BrushFunctor; }
      set { m_BrushFunctor = value; }
    }


    public PortDrawItem(bool leftSide)
    {
      m_LeftSide = leftSide;
      // By default the marker is outlined with GetPen and not filled, because a null BrushFunctor
      // makes Draw skip the fill.
      PenFunctor = GetPen;
      BrushFunctor = null;
    }


    private void PrepareGraphics(Graphics gr, T t)
    {
      // For the right side the x axis is negated, so the tip at x = -9 ends up at x = +9; t is not
      // used here.
      if (m_LeftSide == false)
      {
        // mirroring
        gr.ScaleTransform(-1, 1);
      }
    }


    public override bool Draw(IGraphics graphics, T t)
    {
      Graphics gr = graphics.Graphics;

      // The state is saved so that the mirroring applied below is undone in finally, even if a
      // functor throws.
      GraphicsState gs = gr.Save();
      try
      {
        PrepareGraphics(gr, t);

        // The points (0,6), (-9,0) and (0,-6) put the tip 9 units left of the origin and the base
        // on the y axis from -6 to 6; the closed-curve calls pass a cardinal spline through them,
        // so the outline is rounded rather than a sharp triangle.
        PointF[] points = PortPoints;

        Functor<IDrawItem<T>, IGraphics, RectangleF, T, Brush> brushFunctor = BrushFunctor;
        // Filling comes before stroking so the outline is drawn on top; a null functor or a null
        // brush skips the fill.
        if (brushFunctor != null)
        {
          Brush br = brushFunctor(this, graphics, PortRectangle, t);

          if (br != null)
          {
            gr.FillClosedCurve(br, points);
          }
        }

        Functor<IDrawItem<T>, IGraphics, T, Pen> penFunctor = PenFunctor;
        if (penFunctor != null)
        {
          Pen pen = penFunctor(this, graphics, t);
          
          if (pen != null)
          {
            gr.DrawClosedCurve(pen, points);
          }
        }
        return true;
      }
      finally
      {
        gr.Restore(gs);
      }
    }


    public override RectangleF BoundingBox(IGraphics graphics, T t)
    {
      Graphics gr = graphics.Graphics;

      GraphicsState gs = gr.Save();
      try
      {
        PrepareGraphics(gr, t);

        // PortRectangle, from (-9,-6) with size 9 by 12, encloses the marker points; it is
        // converted after the mirroring, so a right-side port maps to the mirrored area.
        RectangleF deviceRectangle = ConvertToDeviceCoordinates(graphics, PortRectangle);

        Functor<IDrawItem<T>, IGraphics, T, Pen> penFunctor = PenFunctor;
        if (penFunctor != null)
        {
          Pen pen = penFunctor(this, graphics, t);

          // Widens the box by the pen so that the stroked outline lies inside it.
          RectangleHelper.Inflate(ref deviceRectangle, pen);
        }

        return deviceRectangle;
      }
      finally
      {
        gr.Restore(gs);
      }
    }


    /// <summary>
    /// Hit testing is left entirely to FindSimple.
    /// </summary>
    public override bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
    {
      return FindSimple(graphics, visitor, rect, t);
    }
  }
}
