/*
 * Wraps another draw item and runs it against a graphics whose default pen, brush, rectangle-brush
 * functor, font and string format can be replaced. On every Draw, BoundingBox or Find call,
 * CreateGraphics builds a fresh SimpleGraphics around the incoming graphics and passes it to the
 * wrapped item. The replacements are stored as functors that receive the incoming graphics'
 * current default and return the one to use, so a replacement can be derived from the value it
 * overrides. The plain setters store a functor that ignores that value and returns a fixed object.
 */
using System.Drawing;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIDataStructures;
using torneTec.Common.Foundation.GUIDataStructures.IGraphicsImpl;

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  /// <summary>
  /// This class defines a wrapper around a drawitem, which overrides the defaults of all graphics
  /// </summary>
  [ComVisibleAttribute(false)]
  public class SetDefaultPrimitivesDrawItem<T> : DrawItemBase<T>
  {
    /// <summary>
    /// A functor left null sets no override for its default. The functors are read only when
    /// CreateGraphics runs, so changing one affects the next call onward.
    /// </summary>
    private Functor<Pen, Pen>                                                                                               m_DefaultPenFunctor;
    private Functor<Brush, Brush>                                                                                           m_DefaultBrushFunctor;
    private Functor<Functor<RectangleF, Brush>, Functor<RectangleF, Brush>>                                                 m_DefaultBrushForRectFunctorFunctor;
    private Functor<Font, Font>                                                                                             m_DefaultFontFunctor;
    private Functor<StringFormat, StringFormat>                                                                             m_DefaultStringFormatFunctor;
    private IDrawItem<T>                                                                                                    m_DrawItem;

    private IGraphics CreateGraphics(IGraphics graphics)
      {
      // A new wrapper is built on every call rather than cached, which is why functor changes show
      // up on the next Draw, BoundingBox or Find.
      SimpleGraphics simpleGraphics=new SimpleGraphics(graphics);
      if(m_DefaultPenFunctor!=null          )simpleGraphics.SetDefaultPen(m_DefaultPenFunctor(graphics.GetDefaultPen()));
      if(m_DefaultBrushFunctor!=null        )simpleGraphics.SetDefaultBrush(m_DefaultBrushFunctor(graphics.GetDefaultBrush()));
      // The brush-for-rectangle default is itself a functor from rectangle to brush, so this
      // functor maps the incoming one to its replacement, for example wrapping it to return a
      // different brush for some rectangles.
      if(m_DefaultBrushForRectFunctorFunctor!=null )simpleGraphics.SetDefaultBrushFunctor(m_DefaultBrushForRectFunctorFunctor(graphics.GetDefaultBrushForRectFunctor()));
      if(m_DefaultFontFunctor!=null         )simpleGraphics.SetDefaultFont(m_DefaultFontFunctor(graphics.GetDefaultFont()));
      if(m_DefaultStringFormatFunctor!=null )simpleGraphics.SetDefaultStringFormat(m_DefaultStringFormatFunctor(graphics.GetDefaultStringFormat()));
      return simpleGraphics;
      }

    public void    SetDefaultPenFunctor              (Functor<Pen, Pen>                                               pF) {m_DefaultPenFunctor=pF;}
    /// <summary>
    /// The delegate captures the given pen and returns that same instance on every call, whatever
    /// the incoming default is; this class never disposes it.
    /// </summary>
    public void    SetDefaultPen                     (Pen                                                             pen){
      SetDefaultPenFunctor(delegate(Pen p){return pen;});
     }
    public void    SetDefaultBrushFunctor            (Functor<Brush, Brush>                                           pF) {m_DefaultBrushFunctor=pF;}
    public void    SetDefaultBrush                   (Brush                                                           brush){
      SetDefaultBrushFunctor(delegate(Brush pF){return brush;});
     }
    public void    SetDefaultBrushForRectFunctorFunctor (Functor<Functor<RectangleF, Brush>, Functor<RectangleF, Brush>>                                   f) {
     m_DefaultBrushForRectFunctorFunctor=f;
     }
    public void    SetDefaultBrushForRectFunctor     (Functor<RectangleF, Brush>                                      f) {
      // The same pattern one level up: the stored functor ignores the incoming rectangle-to-brush
      // functor g and always returns f.
      SetDefaultBrushForRectFunctorFunctor(delegate(Functor<RectangleF, Brush> g){return f;});
      }
    public void    SetDefaultFontFunctor             (Functor<Font, Font>                                             pF) {m_DefaultFontFunctor=pF;}
    public void    SetDefaultFont                    (Font                                                            font){
      SetDefaultFontFunctor(delegate(Font f){return font;});
      }
    public void    SetDefaultStringFormatFunctor     (Functor<StringFormat, StringFormat>                             f) {m_DefaultStringFormatFunctor=f;}
    public void    SetDefaultStringFormat            (StringFormat                                                    sF){
      SetDefaultStringFormatFunctor(delegate(StringFormat f){return sF;});
      }

    /// <summary>
    /// No functor is set until a setter is called, so until then the wrapper is built with no
    /// overrides.
    /// </summary>
    public SetDefaultPrimitivesDrawItem(IDrawItem<T> dI)
      {
      m_DrawItem=dI;
      }
    #region IDrawItem<T> Members

    public override  bool Draw(IGraphics graphics, T t)
    {
      IGraphics newGraphics=CreateGraphics(graphics);
      return m_DrawItem.Draw(newGraphics, t);
    }

    public override  RectangleF BoundingBox(IGraphics graphics, T t)
      {
      IGraphics newGraphics=CreateGraphics(graphics);
      // BoundingBox and Find get the same wrapped graphics as Draw, so any measure the inner item
      // takes from the defaults matches what it draws.
      return m_DrawItem.BoundingBox(newGraphics, t);
    }

    public override  bool Find(IGraphics graphics, IVisitor<object> visitor, RectangleF rect, T t)
      {
      IGraphics newGraphics=CreateGraphics(graphics);
      return m_DrawItem.Find(newGraphics, visitor, rect, t);
    }

    #endregion
  }
}
