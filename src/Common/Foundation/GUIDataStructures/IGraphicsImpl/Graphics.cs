using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.IGraphicsImpl
{
  /// <summary>
  /// Abstract helper class for <see cref="IGraphics"/> objects.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  public abstract class GraphicsBase : IGraphics
  {
    /// <summary>
    /// See <see cref="IGraphics.Graphics"/>.
    /// </summary>
    public abstract System.Drawing.Graphics Graphics { get; }

    /// <summary>
    /// See <see cref="IGraphics.GetDefaultPen"/>.
    /// </summary>
    public abstract Pen GetDefaultPen();

    /// <summary>
    /// See <see cref="IGraphics.GetDefaultBrush"/>.
    /// </summary>
    public abstract Brush GetDefaultBrush();

    /// <summary>
    /// See <see cref="IGraphics.GetDefaultFont"/>.
    /// </summary>
    public abstract Font GetDefaultFont();

    /// <summary>
    /// See <see cref="IGraphics.GetDefaultBrush(System.Drawing.RectangleF)"/>.
    /// </summary>
    public virtual Brush GetDefaultBrush(RectangleF rect)
    {
      return GetDefaultBrush();
    }

    /// <summary>
    /// See <see cref="IGraphics.GetDefaultBrushForRectFunctor"/>.
    /// </summary>
    public virtual Functor<RectangleF, Brush> GetDefaultBrushForRectFunctor()
    {
      // The functor calls the virtual overload, so subclass overrides are honoured.
      return (rect) => GetDefaultBrush(rect);
    }

    /// <summary>
    /// See <see cref="IGraphics.GetDefaultStringFormat"/>.
    /// </summary>
    public virtual StringFormat GetDefaultStringFormat()
    {
      // The shared GenericDefault instance is returned, so callers should clone it before changing
      // it.
      return StringFormat.GenericDefault;
    }
  }
}
