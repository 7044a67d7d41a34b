using System.Collections.Generic;
using System.Drawing;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem {
   /// <summary>
   /// This class represents one layer consisting of several draw items of the same type.
   /// The way the draw items are drawn into the graphics object is defined by the IGraphics and the coordinate space mappings inside.
   /// </summary>
   /// <typeparam name="T">The parameter type of the draw item</typeparam>
   [System.Runtime.InteropServices.ComVisible(false)]
   public class LayeredDrawItem<T> : DrawItemBase<T> {
      /// <summary>
      /// Held by reference, not copied; the list is drawn front to back.
      /// </summary>
      private IList<IDrawItem<T>> m_Children;

      /// <summary>
      /// Returns the parameter if only one child is contained, a new LayeredDrawItem otherwise.
      /// </summary>
      /// <param name="layers">A list of drawitems.</param>
      public static IDrawItem<T> Create(IList<IDrawItem<T>> layers) {
         // With zero layers this builds an empty layer whose Draw and Find return true.
         if (layers.Count == 1) {
            return layers[0];
         }
         else {
            return new LayeredDrawItem<T>(layers);
         }
      }

      /// <summary>
      /// Creates a new Layer with a set of drawitems as its subelements.
      /// </summary>
      /// <param name="children">The list of drawitems which make up this layer.</param>
      public LayeredDrawItem(IList<IDrawItem<T>> children) {
         m_Children = children;
      }

      public override bool Draw(IGraphics graphics, T t) {
         foreach (IDrawItem<T> di in m_Children) {
            // Children draw in list order, so later ones paint over earlier ones; the first false
            // stops the rest.
            if (!di.Draw(graphics, t)) {
               return false;
            }
         }
         return true;
      }

      public override RectangleF BoundingBox(IGraphics graphics, T t) {
         RectangleF rect = new RectangleF();
         foreach (IDrawItem<T> di in m_Children) {
            RectangleF rectTmp = di.BoundingBox(graphics, t);
            rect = RectangleHelper.GetBoundingRectangle(rect, rectTmp);
         }

         return rect;
      }

      public override bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t) {
         //search layers top to bottom
         for (int i = m_Children.Count - 1; i >= 0; i--) {
            if (!m_Children[i].Find(graphics, visitor, rect, t)) {
               return false;
            }
         }
         return true;
      }
   }
}
