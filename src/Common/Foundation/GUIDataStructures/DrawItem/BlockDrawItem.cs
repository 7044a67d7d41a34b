#region Using directives

using System.Drawing ;
using System.Runtime.InteropServices ;

using torneTec.Common.Foundation.BasicDataStructureInterfaces ;
using torneTec.Common.Foundation.GUIInterfaces ;

#endregion

namespace torneTec.Common.Foundation.GUIDataStructures.DrawItem
{
  /// <summary>
  /// Hierbei handelt es sich um ein "Grundbaustein", aus dem sich im wesentlichen die komposiment aufbaut.
  /// </summary>
  /// <typeparam name="T"></typeparam>
  [ComVisible(false)]
  public abstract class BlockDrawItem<T>
    : DrawItemBase <T>
  {
    /// <summary>
    /// Adds no behaviour; hit testing is exactly that of the base class.
    /// </summary>
    public override bool Find(IGraphics graphics, IVisitor <object> visitor, RectangleF rect, T t)
    {
      return base.Find(graphics, visitor, rect, t) ;
    }
  }
}
