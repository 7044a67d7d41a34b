using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// One message context of a thread; disposing it leaves the context.
    /// </summary>
    [ComVisible(false)]
    public interface IMessageContext : IDisposable
    {
    }

    /// <summary>
    /// The stack of message contexts of a thread, saved to be restored into another thread.
    /// </summary>
    [ComVisible(false)]
    public interface IMessageContextStack : IDisposable
    {
    }
}
