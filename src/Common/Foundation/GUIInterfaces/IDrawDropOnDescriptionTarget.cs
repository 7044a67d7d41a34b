/*
 * Lets a drawing target expose a read-write drop description for its elements of type T.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IDrawDropOnDescriptionTarget<T>
    {
        IDropOnDescription<T> DrawDropOnDescription{get;set;}
    }
}
