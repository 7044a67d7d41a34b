/*
 * Delegates drawing, bounds and hit testing to a draw item that a functor picks for each call from
 * the graphics context and the element. Each of the three overrides calls the functor again, so
 * the chosen item can differ between calls. A null result means there is nothing to handle for
 * that element.
 */
#region Using directives

using System.Drawing ;
using System.Runtime.InteropServices ;

using torneTec.Common.Foundation.BasicDataStructureInterfaces ;
using torneTec.Common.Foundation.GUIInterfaces ;

#endregion

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  [ComVisible(false)]
  public class CalculatedElementDrawItem<T>
    : DrawItemBase <T>
  {
    #region Private Data
    private readonly Functor <IGraphics, T, IDrawItem <T>> m_CalculateElementFunctor ;
    #endregion

    #region Constructors
    public CalculatedElementDrawItem(Functor <IGraphics, T, IDrawItem <T>> f)
    {
      m_CalculateElementFunctor = f ;
    }
    #endregion

    #region Overrides
    public override bool Draw(IGraphics graphics, T t)
    {
      IDrawItem <T> drawItem = m_CalculateElementFunctor(graphics, t) ;
      // A null item draws nothing but still reports success.
      if (drawItem == null)
        return true ;
      return drawItem.Draw(graphics, t) ;
    }

    public override RectangleF BoundingBox(IGraphics graphics, T t)
    {
      IDrawItem <T> drawItem = m_CalculateElementFunctor(graphics, t) ;
      // With no item the bounds are an empty rectangle at the origin.
      if (drawItem == null)
        return new RectangleF() ;
      return drawItem.BoundingBox(graphics, t) ;
    }

    public override bool Find(IGraphics graphics, IVisitor <object> visitor, RectangleF rect, T t)
    {
      IDrawItem <T> drawItem = m_CalculateElementFunctor(graphics, t) ;
      // With no item the visitor is not called and the search reports true.
      if (drawItem == null)
        return true ;
      return drawItem.Find(graphics, visitor, rect, t) ;
    }
    #endregion
  }
}
