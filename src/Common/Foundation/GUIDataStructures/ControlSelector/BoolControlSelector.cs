/*
 * Adapts one boolean setting, looked up by name in a string-keyed settings property, to a check
 * box and to a single checkable menu entry. A null setting is shown as the indeterminate state.
 * The check box and the settings stay in sync in both directions: user changes are written through
 * the setter, and the settings' Changed event pushes values back into the box. A local flag keeps
 * those pushed values from being written back again. Sizing ignores the setting and is a fixed 20
 * by 10.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using torneTec.Common.Foundation.GUIInterfaces;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace torneTec.Common.Foundation.GUIDataStructures.ControlSelector
{
    [ComVisible(false)]
    public class BoolControlSelector : ControlSelectorBase
    {
        private readonly string name;
        private readonly string dynEnv;


        /// <summary>
        /// Maps a raw setting value to a check state: null gives Indeterminate, true gives Checked
        /// and false gives Unchecked. A non-null value must be a bool, because the cast throws
        /// otherwise.
        /// </summary>
        private CheckState GetCheckState(object v)
        {
            if (v == null)
            {
                return CheckState.Indeterminate;
            }
            else if ((bool)v)
            {
                return CheckState.Checked;
            }
            return CheckState.Unchecked;
        }

        /// <summary>
        /// Reads the value through the getter on every call rather than caching it, then maps it
        /// with the overload above.
        /// </summary>
        private CheckState GetCheckState(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings)
        {
            object value = visualizationModifierSettings.GetterFunction.Apply(visualizationModifierName);
            return GetCheckState(value);
        }




        public BoolControlSelector(string name, string dynEnv)
        {
            this.name = name;
            this.dynEnv = dynEnv;
        }




        /// <summary>
        /// Asks for a fixed 20 by 10 and returns an empty size when that does not fit. Example: a
        /// constraint of (15, 10) fails because 20 &gt; 15. An empty constraint also fails, since
        /// only an empty size fits it.
        /// </summary>
        public override System.Drawing.SizeF SizeOfPreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, System.Drawing.SizeF constraint)
        {
            var PreferredSize = new SizeF(20, 10);
            if (!IsSmallerOrEqual(PreferredSize, constraint))
            {
                return new SizeF();
            }
            return PreferredSize;
        }

        public override Control CreatePreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint)
        {
            // AccessibleName carries the setting's name, and the caption is localized from the
            // selector's own name under the "Caption" key.
            var checkbox = new CheckBox { AccessibleName = visualizationModifierName, Text = (string)Localization.Localize(name, "torneTec.Common.Foundation.GUIDataStructures.ControlSelector.BoolControlSelector.CreatePreferredControl", dynEnv, "Caption") };
            // Set while the box is being updated from the settings, so the CheckedChanged handler
            // below does not write that same value back to the settings.
            bool changing = false;

            checkbox.CheckedChanged += new EventHandler((a, b) =>
            {
                if (changing)
                {
                    return;
                }

                // An indeterminate box is written as null, which is the value GetCheckState maps
                // back to Indeterminate.
                object value = null;
                if (checkbox.CheckState != CheckState.Indeterminate)
                {
                    value = checkbox.Checked;
                }

                visualizationModifierSettings.SetterFunction.Apply(new Pair<string, object>(visualizationModifierName, value));
            });
            var changedFunctor = new VoidFunctor<object, PropertyChangedEventArgs<string, object>>(((a, b) =>
            {
                changing = true;
                try
                {
                    checkbox.CheckState = GetCheckState(visualizationModifierName, visualizationModifierSettings);
                }
                finally
                {
                    changing = false;
                }
            }));
            // The handler stays attached to the settings' Changed event until the checkbox is
            // disposed.
            visualizationModifierSettings.Changed += changedFunctor;
            checkbox.Disposed += (a, b) => { visualizationModifierSettings.Changed -= changedFunctor; };
            // Runs the handler once by hand so the new box starts out with the setting's current
            // state. The handler ignores its arguments, so passing null is fine.
            changedFunctor.Invoke(null, null);

            return checkbox;
        }

        public override int NumberOfMenuItems(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings)
        {
            return 1;
        }

        public override void AddMenuItem(object menu, bool isShared, string visualizationModifierName, IProperty<string, object> visualizationModifierSettings)
        {
            // Choosing the menu entry toggles the setting; an unset (null) setting is turned on.
            var menuItem = new GeneralMenuItem(this.name, "torneTec.Common.Foundation.GUIDataStructures.ControlSelector.BoolControlSelector.AddMenuItem", dynEnv);
            // The initial check mark is taken once, here, and the entry is not tied to later
            // changes. The click handler reads the value again at click time, so it toggles the
            // live value.
            menuItem.CheckState = GetCheckState(visualizationModifierName, visualizationModifierSettings);
            menuItem.Click += (a, b) => visualizationModifierSettings.SetterFunction.Apply(new Pair<string, object>(visualizationModifierName, GetCheckState(visualizationModifierName, visualizationModifierSettings) != CheckState.Checked));
            MenuHelper.AddMenuItem(menu, menuItem);
        }
    }
}
