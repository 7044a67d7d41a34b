using System.Drawing;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// An image together with the color drawn as transparent.
    /// </summary>
    [ComVisible(false)]
    public interface IAttributedImage
    {
        Image Image { get; }
        Color TransparentColor { get; }
    }
}
