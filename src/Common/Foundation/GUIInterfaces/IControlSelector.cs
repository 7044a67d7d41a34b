using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// Chooses the control or the menu items that edit a setting, given the visualization
    /// modifier and its settings.
    /// </summary>
    [ComVisible(false)]
    public interface IControlSelector
    {
        SizeF SizeOfPreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint);
        Control CreatePreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint);
        int NumberOfMenuItems(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings);
        void AddMenuItem(object menu, bool isShared, string visualizationModifierName, IProperty<string, object> visualizationModifierSettings);
    }
}
