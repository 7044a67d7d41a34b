using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// The recorded changes of a transaction; Undo reverts them, Redo applies them again.
    /// </summary>
    [ComVisible(false)]
    public interface IUndo : IDisposable
    {
        bool Undo();
        bool Redo();
    }
}
