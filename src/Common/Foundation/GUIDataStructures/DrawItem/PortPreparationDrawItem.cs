/*
 * Places a port decoration on the edge of its block and hands the actual work to one of two inner
 * draw items. A port-info functor yields the anchor point and a side number. PrepareGraphics moves
 * the origin to that point and, except for side 2, rotates by 90 degrees per side before choosing
 * the item. Draw, BoundingBox and Find all go through PrepareAndApply, which wraps that set-up in
 * a GDI+ save and restore, so the inner item sees the transformed space and the caller does not.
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
  /// PortPreparationDrawItem allows drawing the block port decoartion
  /// </summary>
  [ComVisible(false)]
  public class PortPreparationDrawItem<T> : DrawItemBase<T>
  {
    #region Members
    private Functor<T, Pair<PointF, int>> portInfoFunctor;
    private IDrawItem<T> leftSideDrawItem;
    private IDrawItem<T> rightSideDrawItem;
    #endregion


    static public Functor<T, Pair<PointF, int>> CreatePortInfoFunctor1<R>(Functor<T, R> portBlockFunctor, Functor<R, RectangleF> blockRectFunctor, Functor<T, int> portBlockSideFunctor, Functor<T, float> portPositionFunctor)
    {
      // Composes the callbacks: port to block, then block to its outer rectangle. The port's side
      // and position are passed to RectangleHelper.EdgePosition, which turns them into a point on
      // that rectangle. The side is returned as well so that it can select the rotation.
      return delegate(T t)
      {
        R block = portBlockFunctor(t);
        RectangleF blockOuterRectangle = blockRectFunctor(block);

        int side = portBlockSideFunctor(t);
        float position = portPositionFunctor(t);

        return new Pair<PointF, int>(RectangleHelper.EdgePosition(blockOuterRectangle, side, position), side);
      };
    }


    private IDrawItem<T> PrepareGraphics(Graphics gr, T t)
    {
      Pair<PointF, int> portInfo = portInfoFunctor(t);

      PointF pos = portInfo.First;
      int side = portInfo.Second;
      // Compensate Offset
      gr.TranslateTransform(pos.X, pos.Y);

      IDrawItem<T> dI;
      // Side 2 uses the right-side item with no rotation. Any other side rotates the left-side
      // item about the port point, for example by 90 degrees for side 1 and by 270 degrees for
      // side 3.
      if (side == 2)
      {
        dI = rightSideDrawItem;
      }
      else
      {
        gr.RotateTransform(90.0f * portInfo.Second);

        dI = leftSideDrawItem;
      }
      return dI;
    }


    private R PrepareAndApply<R>(IGraphics graphics, T t, Functor<IGraphics, T, IDrawItem<T>, R> f)
    {
      Graphics gr = graphics.Graphics;

      // The state is restored in finally, so the translation and rotation are undone even if the
      // inner item throws.
      GraphicsState gs = gr.Save();
      try
      {
        IDrawItem<T> dI = PrepareGraphics(gr, t);

        return f(graphics, t, dI);
      }
      finally
      {
        // Restore the graphics state
        gr.Restore(gs);
      }
    }


    public PortPreparationDrawItem(Functor<T, Pair<PointF, int>> portInfoFunctor, IDrawItem<T> leftSideDrawItem, IDrawItem<T> rightSideDrawItem)
    {
      this.portInfoFunctor = portInfoFunctor;
      this.leftSideDrawItem = leftSideDrawItem;
      this.rightSideDrawItem = rightSideDrawItem;
    }


    public override bool Draw(IGraphics graphics, T t)
    { 
      return PrepareAndApply(graphics, t, (IGraphics graphics1, T t1, IDrawItem<T> dI) => { return dI.Draw(graphics, t); });
    }


    public override RectangleF  BoundingBox(IGraphics graphics, T t)
    { 
      return PrepareAndApply(graphics, t, (IGraphics graphics1, T t1, IDrawItem<T> dI) => { return dI.BoundingBox(graphics, t); });
    }


    public override bool  Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
    { 
      return PrepareAndApply(graphics, t, (IGraphics graphics1, T t1, IDrawItem<T> dI) => { return dI.Find(graphics, visitor, rect, t); });
    }
  }
}
