/*
 * Repeats an inner draw item over a grid of offsets, where each offset is the origin plus an index
 * times the step in each axis. Draw and Find both turn a rectangle into index ranges with
 * GetRange. For each index pair they translate the graphics to the offset, call the inner item and
 * then restore the graphics state. Draw uses the visible clip as that rectangle, and Find uses the
 * searched rectangle.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  [ComVisibleAttribute(false)]
  public class RepetitionDrawItem<T> : 
    DrawItemBase<T>
  {
    private double m_XOrigin, m_YOrigin, m_XStep, m_YStep;
    private IDrawItem<T> m_DrawItem;
    
    public RepetitionDrawItem(double xOrigin, double yOrigin, 
      double xStep, double yStep, IDrawItem<T> dI)
    {
      m_XOrigin=xOrigin;
      m_YOrigin=yOrigin;
      m_XStep=xStep;
      m_YStep=yStep;
      m_DrawItem=dI;
    }

    /// returns the first index to draw and the index behind the last one
    private Pair<int,int> GetRange(double lower, double higher, double origin, double step)
    {
      // Example: lower 10, higher 35, origin 0 and step 10 give from = floor(1) = 1 and to =
      // ceil(3.5) + 1 = 5. Indices 1 to 4 then place copies at 10, 20, 30 and 40. Flooring
      // includes the copy at or before lower, and the extra index reaches one copy past higher.
      int from=(int)Math.Floor((lower-origin)/step);
      int to=(int)Math.Ceiling((higher-origin)/step)+1;
      return new Pair<int,int>(from, to);
    }

    #region IDrawItem<T> Members

    public override bool Draw(IGraphics graphics, T t)
    {
      RectangleF clipBounds=graphics.Graphics.VisibleClipBounds;
      if( clipBounds.IsEmpty ) return true;

      Pair<int,int> xRange=GetRange(clipBounds.Left, clipBounds.Right, m_XOrigin, m_XStep);
      Pair<int,int> yRange=GetRange(clipBounds.Top, clipBounds.Bottom, m_YOrigin, m_YStep);

      Graphics g=graphics.Graphics;
        
      // Columns run in the outer loop and rows in the inner loop. The first inner Draw that
      // returns false ends both loops and returns false, and the finally still restores the state.
      for(int x=xRange.First;x<xRange.Second;x++)
        for(int y=yRange.First;y<yRange.Second;y++)
        {
          GraphicsState gState=g.Save();
          try
          {
            // Offsets by the origin plus index times step.
            g.TranslateTransform((float)(m_XOrigin+x*m_XStep), (float)(m_YOrigin+y*m_YStep));
            if(!m_DrawItem.Draw(graphics, t)) return false;
          }
          finally
          {
            g.Restore(gState);
          }
        }
      
        return true;
    }

    public override RectangleF BoundingBox(IGraphics graphics, T t)
    {
      // Reports an empty rectangle rather than the extent of the repeated copies.
      return new RectangleF();
    }

    public override bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
    {
      // With an empty clip nothing is drawn, so nothing can be hit.
      RectangleF clipBounds=graphics.Graphics.ClipBounds;
      if( clipBounds.IsEmpty ) return true;

      // Only tiles at the searched rectangle can be hit; the clip may be unbounded, so it does not
      // bound the loops.
      Pair<int,int> xRange=GetRange(rect.Left, rect.Right, m_XOrigin, m_XStep);
      Pair<int,int> yRange=GetRange(rect.Top, rect.Bottom, m_YOrigin, m_YStep);

      Graphics g=graphics.Graphics;
        
      for(int x=xRange.First;x<xRange.Second;x++)
        for(int y=yRange.First;y<yRange.Second;y++)
        {
          GraphicsState gState=g.Save();
          try
          {
            g.TranslateTransform((float)(m_XOrigin+x*m_XStep), (float)(m_YOrigin+y*m_YStep));
            // A false from the inner Find stops the search over all remaining offsets and is
            // returned at once.
            if(!m_DrawItem.Find(graphics, visitor, rect, t)) return false;
          }
          finally
          {
            g.Restore(gState);
          }
        }
      
        return true;
    }

    #endregion
  }
}
