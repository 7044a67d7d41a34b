/*
 * Draws a polyline through the points a functor yields for an element, and uses the same points
 * for the bounding box and hit testing. The pen comes from PenFunctor, whose setter installs
 * GetPen in place of null, so a pen delegate is in place from construction on. Draw and Find walk
 * the points pairwise as consecutive line segments.
 */
#region Using directives

using System.Collections.Generic ;
using System.Drawing ;
using System.Runtime.InteropServices ;

using torneTec.Common.Foundation.BasicDataStructureInterfaces ;
using torneTec.Common.Foundation.BasicDataStructures.Misc ;
using torneTec.Common.Foundation.GUIInterfaces ;

#endregion

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  /// <summary>
  /// Draws a connection between a collection of objects.
  /// Enumeration order is the same as the sequence of points
  /// to be connected.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  [ComVisible(false)]
  public class ConnectionDrawItem<T>
    : DrawItemBase
      <T>
  {
    #region Private Data
    private Functor <T, IEnumerable <PointF>> m_PointsFunctor ;
    private Functor <IDrawItem <T>, IGraphics, T, Pen> m_PenFunctor ;
    #endregion

    #region Properties
    public Functor <IDrawItem <T>, IGraphics, T, Pen> PenFunctor
    {
      get { return m_PenFunctor ; }
      // Assigning null restores the GetPen default instead of storing null, so the overrides can
      // call PenFunctor without checking it.
      set
      {
        if (value == null)
          m_PenFunctor = GetPen ;
        else
          m_PenFunctor = value ;
      }
    }
    #endregion

    #region Constructors
    public ConnectionDrawItem(Functor <T, IEnumerable <PointF>> pointsFunctor)
    {
      m_PointsFunctor = pointsFunctor ;
      // Goes through the setter so the GetPen default is installed.
      PenFunctor = null ;
    }
    #endregion

    #region DrawItem
    public override bool Draw(IGraphics graphics, T t)
    {
      Pen pen = PenFunctor(this, graphics, t) ;
      Graphics g = graphics.Graphics ;


      var points = m_PointsFunctor(t) ;
      var enu    = points.GetEnumerator() ;
      // With no points nothing is drawn. A single point also draws nothing, because the loop needs
      // a second point.
      if (!enu.MoveNext())
        return true ;
      PointF lastPoint = enu.Current ;
      // Each new point is joined to the one before it: points A, B, C give the segments A–B and
      // B–C.
      while (enu.MoveNext())
      {
        PointF nextPoint = enu.Current ;
        g.DrawLine(pen, lastPoint, nextPoint) ;
        lastPoint = nextPoint ;
      }
      return true ;
    }

    public override RectangleF BoundingBox(IGraphics graphics, T t)
    {
      var      points = m_PointsFunctor(t) ;
      RectangleF rect = new RectangleF() ;
      // Grows the rectangle to take in each point in turn.
      foreach (PointF point in points)
        rect = RectangleHelper.GetBoundingRectangle(rect, point) ;

      Pen pen = PenFunctor(this, graphics, t) ;
      // Passes the pen to Inflate so the box is adjusted for the drawn line.
      rect.Inflate(pen) ;

      return ConvertToDeviceCoordinates(graphics, rect) ;
    }

    public override bool Find(IGraphics graphics, IVisitor <object> visitor, RectangleF rect, T t)
    {
      Pen pen = PenFunctor(this, graphics, t) ;
      Graphics g = graphics.Graphics ;

      var points = m_PointsFunctor(t) ;

      var enu = points.GetEnumerator() ;
      if (!enu.MoveNext())
        return true ;
      PointF lastPoint = enu.Current ;
      while (enu.MoveNext())
      {
        PointF nextPoint = enu.Current ;
        // Each segment gets its own bounding box. The box is converted to device coordinates so it
        // can be compared with rect.
        RectangleF deviceRect =
          RectangleHelper.GetBoundingRectangle(new[] { lastPoint, nextPoint }) ;
        deviceRect = ConvertToDeviceCoordinates(graphics, deviceRect) ;
        // The first segment whose box meets rect ends the search with the visitor's result for the
        // element, and later segments are not checked.
        if (rect.IntersectsWith(deviceRect))
          return visitor.Visit(t) ;
        lastPoint = nextPoint ;
      }

      return true ;
    }
    #endregion
  }
}
