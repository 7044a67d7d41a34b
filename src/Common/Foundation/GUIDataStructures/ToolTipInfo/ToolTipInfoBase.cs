/*
 * Default tool tip data whose Text is always null; subclasses override Text to supply actual
 * content.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.ToolTipInfo
{
  [ComVisible(false)]
  public class ToolTipInfoBase : IToolTipInfo
  {
    public virtual string Text
    {
      get
      {
        return null;
      }
    }
  }
}
