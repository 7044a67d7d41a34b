/*
 * A draw item whose drawing, bounding box and hit search are each supplied as a settable functor.
 * Every member reads its functor into a local and falls back when it is null: true for Draw and
 * Find, an empty rectangle for BoundingBox. Otherwise the member passes this item as the first
 * argument, so the functor can reach the item it serves.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Drawing.Drawing2D;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  [ComVisibleAttribute(false)]
  public class SimpleDrawItem<T> : DrawItemBase<T>
  {
    /// <summary>
    /// Each functor takes the same arguments as the matching member, with the item itself added in
    /// front.
    /// </summary>
    Functor<IDrawItem<T>, IGraphics, T, bool>                           m_DrawFunctor;
    Functor<IDrawItem<T>, IGraphics, T, RectangleF>                     m_BoundingBoxFunctor;
    Functor<IDrawItem<T>, IGraphics, IVisitor<object>, RectangleF, T, bool> m_FindFunctor;

    public Functor<IDrawItem<T>, IGraphics, T, bool>                    DrawFunctor
      {
      get { return m_DrawFunctor; }
      set { m_DrawFunctor = value; }
      }
    
    public Functor<IDrawItem<T>, IGraphics, T, RectangleF>              BoundingBoxFunctor
      {
      get { return m_BoundingBoxFunctor; }
      set { m_BoundingBoxFunctor = value; }
      }
    
    public Functor<IDrawItem<T>, IGraphics, IVisitor<object>, RectangleF, T, bool> FindFunctor
      {
      get { return m_FindFunctor; }
      set { m_FindFunctor = value; }
      }

    #region IDrawItem<T> Member

    public override bool Draw(IGraphics graphics, T t)
      {
      Functor<IDrawItem<T>, IGraphics, T, bool> tmpFunctor=DrawFunctor;
      if(tmpFunctor==null)return true;
      // Passing this lets a draw functor call the item's other members, for example its
      // BoundingBox.
      return tmpFunctor(this, graphics, t);
      }

    public override RectangleF BoundingBox(IGraphics graphics, T t)
      {
      Functor<IDrawItem<T>, IGraphics, T, RectangleF> tmpFunctor=m_BoundingBoxFunctor;
      if(tmpFunctor==null)return new RectangleF();
      return tmpFunctor(this, graphics, t);
      }

    public override bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
      {
      Functor<IDrawItem<T>, IGraphics, IVisitor<object>, RectangleF, T, bool> tmpFunctor=m_FindFunctor;
      // A null FindFunctor reports no hit and returns true, like the null Draw case.
      if(tmpFunctor==null)return true;
      return tmpFunctor(this, graphics, visitor, rect, t);
      }

      #endregion
    }
}
