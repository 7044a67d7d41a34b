/*
 * Builds composite draw items for block diagrams out of functors that an args callback looks up by
 * string key. CreateBlockDrawItem stacks a block rectangle, an optional centered name label and an
 * optional per-port layer into one layered item. Any missing pen or brush functor falls back to
 * the DrawItemBase defaults. GetTextInfoFunctor supplies the label tuples for both block and port
 * text. CreateBlocksDrawItem and CreateConnectionsDrawItem wrap one shared rectangle or connection
 * item in an ElementsDrawItem, which draws that item for each element its functor yields.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem {
   [System.Runtime.InteropServices.ComVisible(false)]
   public static class DrawItemHelper {
      /// <summary>
      /// The key is baseName plus "NameFunctor", so "Block" reads "BlockNameFunctor". Null is
      /// returned when no such functor exists. The returned delegate leaves font, brush and string
      /// format null in the tuple; the callers below wrap the text item and set a default brush
      /// and, for some labels, a default string format.
      /// </summary>
      public static Functor<IDrawItem<T>, IGraphics, T, Quintuple<string, Font, Brush, RectangleF, StringFormat>> GetTextInfoFunctor<T>(Functor<T, RectangleF> rectFunctor, Functor<string, object> args, string baseName) {
         // Because of the "as" cast, a value of the wrong delegate type is treated like a missing
         // key.
         Functor<T, string> nameFunctor = args(baseName + "NameFunctor") as Functor<T, string>;
         if (nameFunctor == null) {
            return null;
         }
         return delegate(IDrawItem<T> dI, IGraphics graphics, T t) {
            return new Quintuple<string, Font, Brush, RectangleF, StringFormat>(nameFunctor(t), null, null, rectFunctor(t), null);
         };
      }

      /// <summary>
      /// Without a BlockRectFunctor nothing is built and null is returned. That rectangle also
      /// places the block label and the ports.
      /// </summary>
      public static IDrawItem<BlockType> CreateBlockDrawItem<BlockType, PortType>(Functor<string, object> args) {
         List<IDrawItem<BlockType>> list = new List<IDrawItem<BlockType>>();

         Functor<BlockType, RectangleF> blockRectFunctor = args("BlockRectFunctor") as Functor<BlockType, RectangleF>;
         if (blockRectFunctor == null) {
            return null;
         }

         Functor<IDrawItem<BlockType>, IGraphics, BlockType, Pen> blockPenFunctor = args("BlockPenFunctor") as Functor<IDrawItem<BlockType>, IGraphics, BlockType, Pen>;
         if (blockPenFunctor == null) {
            blockPenFunctor = DrawItemBase<BlockType>.GetPen;
         }

         Functor<IDrawItem<BlockType>, IGraphics, RectangleF, BlockType, Brush> blockBrushFunctor = args("BlockBrushFunctor") as Functor<IDrawItem<BlockType>, IGraphics, RectangleF, BlockType, Brush>;
         if (blockBrushFunctor == null) {
            blockBrushFunctor = DrawItemBase<BlockType>.GetBrush;
         }

         //add the block
         RectangleDrawItem<BlockType> blockDI = new RectangleDrawItem<BlockType>(blockRectFunctor);
         // The list order is the layer order: rectangle first, then the label over it, then the
         // ports on top. LayeredDrawItem.Find walks the same list in reverse.
         blockDI.PenFunctor = blockPenFunctor;
         blockDI.BrushFunctor = blockBrushFunctor;
         list.Add(blockDI);

         //add the text
         Functor<IDrawItem<BlockType>, IGraphics, BlockType, Quintuple<string, Font, Brush, RectangleF, StringFormat>> textInfoFunctor = GetTextInfoFunctor<BlockType>(blockRectFunctor, args, "Block");
         if (textInfoFunctor != null) {
            // The text is centered both ways, kept on one line and cut with an ellipsis when it
            // overflows the block rectangle.
            SetDefaultPrimitivesDrawItem<BlockType> setDefaultTextDrawItem = new SetDefaultPrimitivesDrawItem<BlockType>(new TextDrawItem<BlockType>(textInfoFunctor));
            setDefaultTextDrawItem.SetDefaultBrush(new SolidBrush(Color.Black));
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            stringFormat.FormatFlags = StringFormatFlags.NoWrap;
            stringFormat.Trimming = StringTrimming.EllipsisCharacter;
            setDefaultTextDrawItem.SetDefaultStringFormat(stringFormat);
            list.Add(setDefaultTextDrawItem);
         }

         //add ports
         Functor<RectangleF, BlockType, IEnumerable<PortType>> portsFunctor = args("PortsFunctor") as Functor<RectangleF, BlockType, IEnumerable<PortType>>;
         Functor<PortType, int> portBlockSideFunctor = args("PortBlockSideFunctor") as Functor<PortType, int>;
         Functor<PortType, float> portRelativePositionFunctor = args("PortRelativePositionFunctor") as Functor<PortType, float>;
         // Ports are added only when all three functors are present. Pen, brush and name functors
         // stay optional.
         if (portsFunctor != null && portBlockSideFunctor != null && portRelativePositionFunctor != null) {
            Functor<IDrawItem<PortType>, IGraphics, PortType, Pen> portPenFunctor = args("PortPenFunctor") as Functor<IDrawItem<PortType>, IGraphics, PortType, Pen>;
            if (portPenFunctor == null) {
               portPenFunctor = DrawItemBase<PortType>.GetPen;
            }
            Functor<IDrawItem<PortType>, IGraphics, RectangleF, PortType, Brush> portBrushFunctor = args("PortBrushFunctor") as Functor<IDrawItem<PortType>, IGraphics, RectangleF, PortType, Brush>;
            if (portBrushFunctor == null) {
               portBrushFunctor = DrawItemBase<PortType>.GetBrush;
            }
            Functor<PortType, string> portNameFunctor = args("PortNameFunctor") as Functor<PortType, string>;
            //port draw item
            Functor<BlockType, IDrawItem<PortType>> portDIFunctor = delegate(BlockType block) {
               // This delegate runs once per block. The block's rectangle is computed once here
               // and captured, so the port info functor reuses it instead of calling
               // blockRectFunctor per port.
               RectangleF rect = blockRectFunctor(block);

               //port arrow and info - port
               Functor<PortType, Pair<PointF, int>> portInfoFunctor = PortPreparationDrawItem<PortType>.CreatePortInfoFunctor1(delegate(PortType a) { return block; }, delegate(BlockType a) { return rect; }, portBlockSideFunctor, portRelativePositionFunctor);

               // true builds the input variant and false the output variant. Both share the same
               // pen and brush functors.
               PortDrawItem<PortType> portDI_Input = new PortDrawItem<PortType>(true);
               portDI_Input.PenFunctor = portPenFunctor;
               portDI_Input.BrushFunctor = portBrushFunctor;

               PortDrawItem<PortType> portDI_Output = new PortDrawItem<PortType>(false);
               portDI_Output.PenFunctor = portPenFunctor;
               portDI_Output.BrushFunctor = portBrushFunctor;

               IDrawItem<PortType> port;
               IDrawItem<PortType> portReversed;
               // portNameFunctor is non-null in this branch, so the GetTextInfoFunctor calls
               // below, which read the same "PortNameFunctor" key, never return null here.
               if (portNameFunctor != null) {
                  // The input label box is fixed for every port: 100 wide and 14 high, spanning x
                  // 0 to 100 and y -7 to 7, so it sits to the right of x 0 and is centered on y 0.
                  SetDefaultPrimitivesDrawItem<PortType> portInputTextDrawItem = new SetDefaultPrimitivesDrawItem<PortType>(new TextDrawItem<PortType>(GetTextInfoFunctor<PortType>(delegate(PortType a) { return new RectangleF(0.0f, -7.0f, 100.0f, 14.0f); }, args, "Port")));
                  portInputTextDrawItem.SetDefaultBrush(new SolidBrush(Color.Black));

                  port = new LayeredDrawItem<PortType>(new List<IDrawItem<PortType>>() { portDI_Input, portInputTextDrawItem });

                  // The output label mirrors the input one, spanning x -100 to 0.
                  // StringAlignment.Far right-aligns the text so it ends at x 0.
                  SetDefaultPrimitivesDrawItem<PortType> portOutputTextDrawItem = new SetDefaultPrimitivesDrawItem<PortType>(new TextDrawItem<PortType>(GetTextInfoFunctor<PortType>(delegate(PortType a) { return new RectangleF(-100.0f, -7.0f, 100.0f, 14.0f); }, args, "Port")));
                  portOutputTextDrawItem.SetDefaultBrush(new SolidBrush(Color.Black));
                  StringFormat portStringFormat = new StringFormat();
                  portStringFormat.Alignment = StringAlignment.Far;
                  portOutputTextDrawItem.SetDefaultStringFormat(portStringFormat);

                  portReversed = new LayeredDrawItem<PortType>(new List<IDrawItem<PortType>>() { portDI_Output, portOutputTextDrawItem });
               }
               else {
                  port = portDI_Input;
                  portReversed = portDI_Output;
               }

               PortPreparationDrawItem<PortType> portPreparationDrawItem = new PortPreparationDrawItem<PortType>(portInfoFunctor, port, portReversed);

               return portPreparationDrawItem;
            };

            //elements draw item
            ElementsDrawItem<BlockType, PortType> portsDrawItem = new ElementsDrawItem<BlockType, PortType>(portsFunctor, portDIFunctor);

            list.Add(portsDrawItem);
         }

         // When the list holds only the block rectangle, Create returns that item directly instead
         // of wrapping it in a layer.
         return LayeredDrawItem<BlockType>.Create(list);
      }

      /// <summary>
      /// One rectangle item is shared by all elements and uses the default pen and brush.
      /// ElementsDrawItem passes elemsFunctor the clip bounds when drawing or finding, and a
      /// maximal rectangle when computing the bounding box.
      /// </summary>
      public static IDrawItem<T> CreateBlocksDrawItem<T, R>(Functor<RectangleF, T, IEnumerable<R>> elemsFunctor, Functor<RectangleF, T, IEnumerable<R>> reversedElemsFunctor, Functor<R, RectangleF> rectFunctor) {
         //rectangle draw item
         RectangleDrawItem<R> rectDI = new RectangleDrawItem<R>(rectFunctor);
         rectDI.PenFunctor = DrawItemBase<R>.GetPen;
         rectDI.BrushFunctor = DrawItemBase<R>.GetBrush;

         return new ElementsDrawItem<T, R>(elemsFunctor, rectDI);
      }

      /// <summary>
      /// One connection item is shared by all elements. Each element's shape comes from the points
      /// that pointsFunctor returns for it.
      /// </summary>
      public static IDrawItem<T> CreateConnectionsDrawItem<T, R>(Functor<RectangleF, T, IEnumerable<R>> elemsFunctor, Functor<RectangleF, T, IEnumerable<R>> reverseElemsFunctor, Functor<R, IEnumerable<PointF>> pointsFunctor) {
         //connection draw item
         ConnectionDrawItem<R> conDI = new ConnectionDrawItem<R>(pointsFunctor);

         return new ElementsDrawItem<T, R>(elemsFunctor, conDI);
      }
   }
}
