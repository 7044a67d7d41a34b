using System;
using System.Runtime.InteropServices;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// The event arguments handed to view controllers: the original WinForms arguments together
    /// with additional information that can be queried.
    /// </summary>
    [ComVisible(false)]
    public abstract class ViewControllerEventArgs : EventArgs
    {
        public abstract EventArgs OriginalEventArgs { get; }
        public abstract ISteerer Info { get; }
    }
}
