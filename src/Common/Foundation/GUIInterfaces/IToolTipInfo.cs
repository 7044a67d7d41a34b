/*
 * Describes tooltip content: plain text, or in the advanced form, text with a title and a callback
 * taking two strings.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IToolTipInfo
    {
        string Text { get; }
    }

    [ComVisible(false)]
    public interface IToolTipAdvancedInfo : IToolTipInfo
    {
        string Title { get; }
        /// <summary>
        /// A System.Action taking two strings, held as a property for the tooltip to call.
        /// </summary>
        Action<string, string> ToolTipClickFunctor { get; }
    }
}
