/*
 * Gives access to the values of an operation's result, looked up by an object key.
 */
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IOperationResult
    {
        object Parameter(object parameterKey);
    }
}
