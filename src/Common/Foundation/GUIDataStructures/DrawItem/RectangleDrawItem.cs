/*
 * Draws, measures and hit-tests an axis-aligned rectangle whose bounds come from a per-element
 * functor, with optional fill and outline supplied by brush and pen functors. BoundingBox widens
 * the rectangle by the pen, and Find uses that box as a quick reject before checking the fill and
 * the border separately.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  [ComVisible(false)]
  public class RectangleDrawItem<T> : DrawItemBase<T>
  {
    #region Members
    /// <summary>
    /// Yields the rectangle in logical coordinates; it is asked again on every Draw, BoundingBox
    /// and Find call, so changes to the element show up without rebuilding the item.
    /// </summary>
    private Functor<T, RectangleF> m_RectangleFunctor;
    private Functor<IDrawItem<T>, IGraphics, T, Pen> m_PenFunctor;
    private Functor<IDrawItem<T>, IGraphics, RectangleF, T, System.Drawing.Brush> m_BrushFunctor;
    #endregion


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


    /// <summary>
    /// The pen and brush functors start out null, so nothing is drawn until at least one of them is
    /// set.
    /// </summary>
    public RectangleDrawItem(Functor<T, RectangleF> rectFunctor)
    {
      m_RectangleFunctor = rectFunctor;
    }


    public override bool Draw(IGraphics graphics, T t)
    {
      // Rectangle in Logical coordinates
      RectangleF rect = m_RectangleFunctor(t);

      Graphics gr = graphics.Graphics;

      // The fill is drawn before the outline so that the border stays visible on top.
      Functor<IDrawItem<T>, IGraphics, RectangleF, T, Brush> brushFunctor = BrushFunctor;
      if (brushFunctor != null)
      {
        Brush br = brushFunctor(this, graphics, rect, t);

        if (br != null)
        {
          gr.FillRectangle(br, rect);
        }
      }

      Functor<IDrawItem<T>, IGraphics, T, Pen> penFunctor = PenFunctor;
      if (penFunctor != null)
      {
        Pen pen = penFunctor(this, graphics, t);
        
        if (pen != null)
        {
          gr.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
        }
      }
      return true;
    }


    public override RectangleF BoundingBox(IGraphics graphics, T t)
    {
      RectangleF rect = m_RectangleFunctor(t);

      Functor<IDrawItem<T>, IGraphics, T, Pen> penFunctor = PenFunctor;
      if (penFunctor != null)
      {
        // Determine whether pen will be rendered
        Pen pen = penFunctor(this, graphics, t);

        RectangleHelper.Inflate(ref rect, pen);
      }

      return rect;
    }


    public override bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
    {
      // Quick reject: if the query area misses the pen-widened box, true is returned without
      // visiting the element.
      RectangleF boundingBox = this.BoundingBox(graphics, t);
      if (boundingBox.IntersectsWith(rect) == false)
        return true;
   
      RectangleF myRect = m_RectangleFunctor(t);
 
      // See, whether there is a brush...
      Functor<IDrawItem<T>, IGraphics, RectangleF, T, Brush> brushFunctor = BrushFunctor;
      // When a brush is present, the rectangle counts as hit wherever the query area overlaps it.
      if (brushFunctor != null)
      {
        Brush br = brushFunctor(this, graphics, rect, t);
        if (br != null)
        {
          // There is a brush...
          if (myRect.IntersectsWith(rect))
          {
            // accepted!
            return visitor.Visit(t);           
          }
        }
      }

      Functor<IDrawItem<T>, IGraphics, T, Pen> penFunctor = PenFunctor;
      if (penFunctor != null)
      {
        // Determine whether pen will be rendered
        Pen pen = penFunctor(this, graphics, t);

        if (pen != null)
        {
          // Transform the border
          RectangleHelper.Inflate(ref myRect, pen);
          // For the outline alone, a query area lying wholly inside the widened rectangle is not a
          // hit. For example, with a 0..10 square, a query at (2,2) of size 1 is not visited,
          // while one reaching x = 12 extends past the border and is visited.
          if (myRect.Contains(rect) == false)
          {
            return visitor.Visit(t);               
          }
        }
      }      
      return true;
    }
  }
}
