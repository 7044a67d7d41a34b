/*
 * Tool tip data that stores its text once at construction and returns it unchanged from Text,
 * replacing the base class's null.
 */
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.ToolTipInfo
{
  [ComVisible(false)]
  public class SimpleToolTipInfo : ToolTipInfoBase
  {
    private string m_Text;

    public SimpleToolTipInfo(string text)
    {
      this.m_Text = text;
    }

    public override string Text
    {
      get
      {
        return this.m_Text;
      }
    }
  }
}
