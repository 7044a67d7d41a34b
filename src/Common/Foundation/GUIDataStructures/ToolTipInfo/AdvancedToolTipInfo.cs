/*
 * Tool tip data with a title, body text and an optional callback taking two strings. The base
 * class keeps the text, so Text returns whatever the constructor was given.
 */
using System;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.GUIInterfaces;

namespace torneTec.Common.Foundation.GUIDataStructures.ToolTipInfo
{
  [ComVisible(false)]
  public class AdvancedToolTipInfo : SimpleToolTipInfo, IToolTipAdvancedInfo, IToolTipInfo
  {
    public string Title { get; }

    public AdvancedToolTipInfo(string title, string text, Action<string, string> helpFunctor = null)
      : base(text)
    {
      Title = title;
      // Stays null when no callback is passed, so callers must check it before invoking.
      ToolTipClickFunctor = helpFunctor;
    }

    public Action<string, string> ToolTipClickFunctor { get; }
  }
}
