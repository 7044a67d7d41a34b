using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// One action in a menu or toolbar. Whether it is available, enabled or activated is checked
    /// against the current environment.
    /// </summary>
    [ComVisible(false)]
    public interface IGuiAction
    {
        /// <summary>
        /// This id is used for reference. It has to be set to something unique.
        /// </summary>
        string Id { get; }
        /// <summary>
        /// Requirement names that are matched against what the environment's elements satisfy.
        /// </summary>
        IEnumerable<string> Requirements { get; }
        bool IsActivated(IGuiActionEnvironment environment);
        bool IsAvailable(IGuiActionEnvironment environment);
        bool IsEnabled(IGuiActionEnvironment environment);
        
        /// <summary>
        /// Should run only when IsAvailable and IsEnabled both hold for the same environment.
        /// </summary>
        void Execute(IGuiActionEnvironment environment);

        /// <summary>
        /// If this is true, the GuiActionService will call GenerateSubmenuItems
        /// in order to receive the submenu items for this action.
        /// </summary>
        bool IsMenu { get; }

        /// <summary>
        /// Only called when IsMenu is true.
        /// </summary>
        IEnumerable<IGuiAction> GenerateSubmenuItems(IGuiActionEnvironment environment);
    }
}
