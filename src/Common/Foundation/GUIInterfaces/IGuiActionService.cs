/*
 * Hands out the GUI actions that match a set of required aspects and exposes the environment those
 * actions are evaluated in.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    [ComVisible(false)]
    public interface IGuiActionService
    {
        IGuiActionEnvironment CurrentEnvironment { get; }
        /// <summary>
        /// Since the aspects form a params array, the method can also be called with no aspects at
        /// all.
        /// </summary>
        IEnumerable<IGuiAction> GetGuiActions(params IGuiAspect[] requiredAspects);
    }
}
