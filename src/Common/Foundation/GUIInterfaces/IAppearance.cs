using System.Drawing;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// The appearance of a cell in a tree or grid view, adjusted by the columns.
    /// </summary>
    [ComVisible(false)]
    public interface IAppearance
    {
        Color BackColor { get; set; }
        Color BackColor2 { get; set; }
        Color BorderColor { get; set; }
        Color ForeColor { get; set; }
        Font Font { get; set; }
        int FontHeight { get; set; }
    }
}
