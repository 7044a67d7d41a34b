using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// Marks an aspect under which GUI actions are registered and looked up.
    /// </summary>
    [ComVisible(false)]
    public interface IGuiAspect
    {
    }
}
