using System.Collections.Generic;
using System.Drawing;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem {
   /// <summary>
   /// This is a draw item which is dynamic with regard to paramater T.
   /// Dynamic means that depending on the concrete element t of type T, e.g. inside a window, the draw item goes through the relevant subelements of type R of t and draws each.
   /// 
   /// For example, if t represents a diagram model, the t-dependent subelements might be the set of visible blocks and visible lines.
   /// Then, for each visible block, a DrawItem for blocks would perform the drawing retrieving further subelements, like the visible ports etc.
   /// </summary>
   /// <typeparam name="T">The parameter type of the draw items</typeparam>
   [System.Runtime.InteropServices.ComVisible(false)]
   public class ElementsDrawItem<T, R> : DrawItemBase<T> {
      /// <summary>
      /// Given a visible region and t, yields the subelements to process. The region is the clip
      /// bounds when drawing or finding, and the largest rectangle when computing bounds.
      /// </summary>
      private Functor<RectangleF, T, IEnumerable<R>> m_RelevantObjectFunctor;
      /// <summary>
      /// May return null, which makes every operation a no-op: Draw and Find return true and
      /// BoundingBox returns an empty rectangle.
      /// </summary>
      private Functor<T, IDrawItem<R>> m_DrawItemFunctor;

      /// <summary>
      /// Uses one shared draw item for every t.
      /// </summary>
      public ElementsDrawItem(Functor<RectangleF, T, IEnumerable<R>> relevantObjectFunctor, IDrawItem<R> dI)
         : this(relevantObjectFunctor, delegate(T a) { return dI; }) {
      }

      public ElementsDrawItem(Functor<RectangleF, T, IEnumerable<R>> relevantObjectFunctor, Functor<T, IDrawItem<R>> dIFunctor) {
         m_RelevantObjectFunctor = relevantObjectFunctor;
         m_DrawItemFunctor = dIFunctor;
      }

      public override bool Draw(IGraphics graphics, T t) {
         IDrawItem<R> dI = m_DrawItemFunctor(t);
         if (dI == null) {
            return true;
         }

         // Stops at the first child draw that returns false and passes that false up.
         foreach (R r in m_RelevantObjectFunctor(graphics.Graphics.ClipBounds, t)) {
            if (!dI.Draw(graphics, r)) {
               return false;
            }
         }

         return true;
      }

      public override RectangleF BoundingBox(IGraphics graphics, T t) {
         IDrawItem<R> dI = m_DrawItemFunctor(t);
         if (dI == null) {
            return new RectangleF();
         }

         // The maximum rectangle ensures every subelement counts toward the bounds, not only those
         // in the current clip.
         IEnumerable<R> rs = m_RelevantObjectFunctor(RectangleHelper.GetMaxRectangleF(), t);

         // The result starts as an empty rectangle and grows by merging; with no subelements it
         // stays empty.
         RectangleF rect = new RectangleF();
         foreach (R r in rs) {
            RectangleF rectTmp = dI.BoundingBox(graphics, r);
            rect = RectangleHelper.GetBoundingRectangle(rect, rectTmp);
         }

         return rect;
      }

      public override bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t) {
         IDrawItem<R> dI = m_DrawItemFunctor(t);
         if (dI == null) {
            return true;
         }

         // Limited to the clip bounds, so subelements outside the visible area are never reported,
         // even when they intersect rect.
         foreach (R r in m_RelevantObjectFunctor(graphics.Graphics.ClipBounds, t)) {
            if (!dI.Find(graphics, visitor, rect, r)) {
               return false;
            }
         }
         return true;
      }
   }
}
