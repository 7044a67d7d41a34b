/*
 * Offers a single-line text box for editing one named string setting held in an IProperty<String,
 * Object>. The box is filled from the settings and refilled whenever the settings report a change.
 * Its text is written back when the box loses focus or Enter is pressed. Size comes from the
 * preferred size, the minimum size and the caller's constraint, and no menu items are offered.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.GUIDataStructures.ControlSelector
{
    [ComVisibleAttribute(false)]
    public class StringControlSelector : ControlSelectorBase
    {
        /// <summary>
        /// Stays at SizeF.Empty until MinimumSize is assigned, because the constructor does not set
        /// it.
        /// </summary>
        private SizeF minSize;

        private SizeF preferredSize;

        private String name;

        private String dynEnv;
        
        public SizeF MinimumSize
        {
            get { return minSize; }
            set { minSize = value; }
        }

        public StringControlSelector(SizeF preferredSize, String name, String dynEnv)
        {
            this.preferredSize = preferredSize;

            this.name = name;

            this.dynEnv = dynEnv;
        }

        /// <summary>
        /// The modifier name and settings are ignored, so the size depends only on the minimum
        /// size, the preferred size and the constraint.
        /// </summary>
        public override SizeF SizeOfPreferredControl(String visualizationModifierName,
                                                        IProperty<String, Object> visualizationModifierSettings,
                                                        SizeF constraint)
        {
            return CalculateBestSize(MinimumSize, preferredSize, constraint);
        }

        public override Control CreatePreferredControl(String visualizationModifierName,
                                                      IProperty<String, Object> visualizationModifierSettings,
                                                      SizeF constraint)
        {
            TextBox tB = new TextBox();

            tB.AccessibleName = visualizationModifierName;
            
            // Captured by both closures below. It is true while c copies the setting into the box,
            // and f does nothing during that time.
            bool changing = false;

            VoidFunctor f = () =>
              {
                  if (changing) return;

                  // Stores the box's text under the modifier name, which becomes the setting's new
                  // value.
                  visualizationModifierSettings.SetterFunction.Apply(new
                    Pair<String, Object>(visualizationModifierName,
                                                   tB.Text));
              };

            tB.LostFocus += (a, b) => { f(); };
            
            // Only Enter, seen as '\r', commits on a key press, so other keys just edit the text
            // until focus leaves.
            tB.KeyPress += (object sender, KeyPressEventArgs e) =>
            {
                if (e.KeyChar == '\r')
                {
                    f();
                }
            };

            // Ignores its arguments and always reloads the box from the getter. A non-string value
            // becomes null through the as cast, which shows as an empty box.
            VoidFunctor<object, PropertyChangedEventArgs<String, Object>> c =
              (a, b) =>
                {
                    changing = true;

                    try
                    {
                        tB.Text = visualizationModifierSettings.GetterFunction.Apply(visualizationModifierName) as String;
                    }
                    finally
                    {
                        changing = false;
                    }
                };

            // The handler stays attached to the settings' Changed event until the text box is
            // disposed.
            visualizationModifierSettings.Changed += c;
            tB.Disposed += (a, b) => { visualizationModifierSettings.Changed -= c; };

            // Fills the box once at creation, which works with null arguments because c ignores
            // them.
            c(null, null);
            
            return tB;
        }

        /// <summary>
        /// No menu items are offered, which matches AddMenuItem doing nothing.
        /// </summary>
        public override int NumberOfMenuItems(String visualizationModifierName,
                                              IProperty<String, Object> visualizationModifierSettings)
        {
            return 0;
        }

        public override void AddMenuItem(Object menu, bool isShared, String visualizationModifierName,
                                         IProperty<String, Object> visualizationModifierSettings)
        {
        }
    }
}
