/*
 * Publishes GUI actions as a read-only map from each action to the array of aspects paired with
 * it.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IGuiOperationProvider
    {
        IReadOnlyDictionary<IGuiAction, IGuiAspect[]> GuiActions { get; }
    }
}
