/*
 * Presents a setting whose type lists its possible values in two ways: as a control built from
 * that type, and as one menu entry per value. Sizes come from the preferred size given at
 * construction and an optional minimum size, fitted against the caller's constraint by the
 * base-class helpers. Each menu entry writes its value straight through the settings' setter. The
 * entry equal to the current value is shown checked.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace torneTec.Common.Foundation.GUIDataStructures.ControlSelector
{
    [ComVisible(false)]
    public class ManyOfControlSelector : ControlSelectorBase
    {
        /// <summary>
        /// Stays empty unless it is set. An empty minimum makes sizing use the preferred size, and
        /// it never blocks control creation against a non-empty constraint.
        /// </summary>
        private SizeF _minimumSize;
        private readonly SizeF _preferredSize;
        private readonly string _dynamicEnv;
        private readonly VoidFunctor<IProperty<string, object>, string, object> _changedFunctor;

        public ManyOfControlSelector(SizeF preferredSize, string dynEnv)
            : this(preferredSize, dynEnv, null)
        {
        }

        public ManyOfControlSelector(SizeF preferredSize, string dynEnv, VoidFunctor<IProperty<string, object>, string, object> changedFunctor)
        {
            this._preferredSize = preferredSize;
            this._dynamicEnv = dynEnv;
            this._changedFunctor = changedFunctor;
        }

        private static string _defaultLocalizationProperty = "Text";

        public static string DefaultLocalizationProperty
        {
            get { return _defaultLocalizationProperty; }
            set { _defaultLocalizationProperty = value; }
        }

        public SizeF MinimumSize
        {
            get
            {
                return _minimumSize;
            }
            set
            {
                _minimumSize = value;
            }
        }

        /// <summary>
        /// Example: with an empty minimum, a preferred size of (150, 12) and a constraint of (100,
        /// 40) give an empty size, because 150 &gt; 100.
        /// </summary>
        public override SizeF SizeOfPreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint)
        {
            return CalculateBestSize(_minimumSize, _preferredSize, constraint);
        }

        /// <summary>
        /// Returns null when there is no room or when the minimum size does not fit. Otherwise the
        /// control comes from ControlFromITypeFacade, built for the setting's current type.
        /// </summary>
        public override Control CreatePreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint)
        {
            if (constraint.IsEmpty)
            {
                return null;
            }
            if (!IsSmallerOrEqual(_minimumSize, constraint))
            {
                return null;
            }

            var type = visualizationModifierSettings.ValueTypeFunction.Apply(visualizationModifierName);
            var control = ControlFromITypeFacade.Create(type, false);
            control.AccessibleName = visualizationModifierName;
            // Shrinks the preferred size to the constraint on each axis, then truncates to whole
            // pixels. Example: preferred (150, 12) and constraint (100.5, 40) give (100, 12).
            control.Size = Intersect(_preferredSize, constraint).ToSize();
            control.Show();

            return control;
        }

        /// <summary>
        /// Counts the values the type lists. A type with no value list (null) contributes no menu
        /// entries.
        /// </summary>
        public override int NumberOfMenuItems(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings)
        {
            var values = visualizationModifierSettings.ValueTypeFunction.Apply(visualizationModifierName).Values;
            if (values == null)
            {
                return 0;
            }
            return CompareEnumerables.Count(values);
        }

        public override void AddMenuItem(object menu, bool isShared, string visualizationModifierName, IProperty<string, object> visualizationModifierSettings)
        {
            var actualValue = visualizationModifierSettings.GetterFunction.Apply(visualizationModifierName);
            var wrapperType = visualizationModifierSettings.ValueTypeFunction.Apply(visualizationModifierName);
            var comparer = wrapperType.EqualityComparer;
            var values = wrapperType.Values;
            if (values == null)
            {
                return;
            }
            // Each menu entry captures its own value in item, so a click sets exactly that value.
            foreach (var item in values)
            {
                // The label is the value's ToString result, not a localized text.
                var menuItem = new Menus.GeneralMenuItem(item.ToString(), null, _dynamicEnv);
                menuItem.Click += new System.EventHandler((a, b) =>
                    {
                        visualizationModifierSettings.SetterFunction.Apply(new Pair<string, object>(visualizationModifierName, item));
                    });
                // Uses the type's own equality comparer, so the current value is matched the way
                // the type defines equality.
                if (comparer.Equals(actualValue, item))
                {
                    menuItem.Checked = true;
                }
                Menus.MenuHelper.AddMenuItem(menu, menuItem);
            }
        }
    }
}
