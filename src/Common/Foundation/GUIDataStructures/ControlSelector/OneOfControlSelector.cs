/*
 * Presents a setting with a listed set of values either as a drop-down list or as one menu entry
 * per value. Each list item wraps a value together with its display string from the type, and
 * selections are unwrapped before they are written through the settings' setter. The drop-down
 * stays in step with the settings in both directions. A Changed handler refills and reselects the
 * list when the value or the value list differs, and two flags keep programmatic updates from
 * being written back while forcing a resync after the user picks. The optional changed functor is
 * invoked after each such resync.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.FundamentalTypes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IControlSelector = torneTec.Common.Foundation.GUIInterfaces.IControlSelector;


namespace torneTec.Common.Foundation.GUIDataStructures.ControlSelector
{
    [ComVisible(false)]
    public class OneOfControlSelector : ControlSelectorBase
    {
        /// <summary>
        /// Empty by default. While it is empty, sizing falls back to the preferred size.
        /// </summary>
        private SizeF m_MinimumSize;
        private SizeF m_PreferredSize;
        private string m_DynamicEnv;
        private VoidFunctor<IProperty<string, object>, string, object> m_ChangedFunctor;

        public SizeF MinimumSize
        {
            get
            {
                return m_MinimumSize;
            }
            set
            {
                m_MinimumSize = value;
            }
        }

        public OneOfControlSelector(SizeF preferredSize, string dynEnv)
            : this(preferredSize, dynEnv, null)
        {
        }

        public OneOfControlSelector(SizeF preferredSize, string dynEnv, VoidFunctor<IProperty<string, object>, string, object> changedFunctor)
        {
            this.m_PreferredSize = preferredSize;
            this.m_DynamicEnv = dynEnv;
            this.m_ChangedFunctor = changedFunctor;
        }


        public override SizeF SizeOfPreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint)
        {
            return CalculateBestSize(MinimumSize, m_PreferredSize, constraint);
        }


        /// <summary>
        /// Pairs a value with the type's string for it, so the combo box shows that text while the
        /// raw value stays reachable through Value.
        /// </summary>
        private ToStringWrapper<object> GetWrapper(IType type, object obj)
        {
            string str = type.ValueToString(obj, "torneTec.Common.Foundation.GUIDataStructures.ControlSelector.OneOfControlSelector.DropDown", m_DynamicEnv);
            return new ToStringWrapper<object>(obj, str);
        }

        /// <summary>
        /// Recovers the raw value from a combo box item. Anything that is not a wrapper, such as a
        /// null selection, is returned unchanged.
        /// </summary>
        private object GetValueFromWrapper(object obj)
        {
            ToStringWrapper<object> wrapper = obj as ToStringWrapper<object>;
            if (wrapper != null)
            {
                return wrapper.Value;
            }
            else
            {
                return obj;
            }
        }

        /// <summary>
        /// False whenever obj is not a wrapper, including null, so an empty selection never counts
        /// as matching the current value.
        /// </summary>
        private bool AreWrappersEqual(object obj, ToStringWrapper<object> wrapper)
        {
            ToStringWrapper<object> objWrapper = obj as ToStringWrapper<object>;
            if (objWrapper == null)
            {
                return false;
            }
            return objWrapper.Equals(wrapper);
        }


        public override Control CreatePreferredControl(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings, SizeF constraint)
        {
            if (constraint.IsEmpty)
            {
                return null;
            }
            if (!IsSmallerOrEqual(m_MinimumSize, constraint))
            {
                return null;
            }

            // Computed once here. The combo box is given this size after it has been filled and
            // synced.
            SizeF size = Intersect(m_PreferredSize, constraint);
            var comboBox = new ComboBox { AccessibleName = visualizationModifierName };
            comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // Rebuilds the items from the type's current values while keeping the selected item.
            // It returns true only when more than one value exists, and that later decides whether
            // the box is enabled. Example: a type with one value fills one item and returns false.
            var fillDropDownList = new Functor<bool>(() =>
                {
                    var selectedItem = comboBox.SelectedItem;
                    comboBox.Items.Clear();
                    var type = visualizationModifierSettings.ValueTypeFunction.Apply(visualizationModifierName);

                    var values = type.Values;
                    var i = 0;
                    if (values != null)
                    {
                        foreach (object val in values)
                        {
                            i++;
                            comboBox.Items.Add(GetWrapper(type, val));
                        }
                    }

                    comboBox.SelectedItem = selectedItem;
                    return i > 1;
                });
            // Reports whether the items no longer match the type's current values. It is true when
            // the type lists no values, when the values outnumber the items, when any position
            // differs under the type's comparer, or when the items outnumber the values. Example:
            // items A, B checked against values A, B, C return true on reaching C. Against values
            // A alone, the loop ends at 1, not 2, so the result is true.
            var checkDropDownList = new Functor<bool>(() =>
                {
                    var type = visualizationModifierSettings.ValueTypeFunction.Apply(visualizationModifierName);
                    var comparer = type.EqualityComparer;
                    var values = type.Values;

                    if (values != null)
                    {
                        var items = new List<ToStringWrapper<object>>();
                        items.AddRange(WrapTypelessEnumerable<ToStringWrapper<object>>.Create(comboBox.Items));

                        var numberOfItems = items.Count;

                        var i = 0;
                        foreach (object val in values)
                        {
                            if (i >= numberOfItems)
                            {
                                return true;
                            }
                            var itemValue = items[i].Value;
                            if (!comparer.Equals(val, itemValue))
                            {
                                return true;
                            }
                            i++;
                        }
                        if (i != numberOfItems)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                    return false;
                });
            // Refilling each time the list drops down lets it pick up values the type gained or
            // lost since the last fill.
            EventHandler d =
            ((a, b) =>
                {
                    fillDropDownList.Invoke();
                });
            comboBox.DropDown += d;
            // changing is set while the settings handler updates the box, so selection events it
            // causes are not written back. changed is set after the user's selection has been
            // written, so the next settings notification resyncs the box even if nothing else
            // differs.
            var changing = false;
            var changed = false;
            comboBox.SelectedValueChanged +=
                new EventHandler(((a, b) =>
                {
                    if (!changing)
                    {
                        changed = true;
                        visualizationModifierSettings.SetterFunction.Apply(new Pair<string, object>(visualizationModifierName, GetValueFromWrapper(comboBox.SelectedItem)));
                    }

                }));
            var changedFunctor = new VoidFunctor<object, PropertyChangedEventArgs<string, object>>(((a, b) =>
            {
                changing = true;
                try
                {
                    var actualValue = visualizationModifierSettings.GetterFunction.Apply(visualizationModifierName);
                    var type = visualizationModifierSettings.ValueTypeFunction.Apply(visualizationModifierName);
                    var wrapperValue = GetWrapper(type, actualValue);
                    // Resyncs only when the user just picked a value, when the shown item does not
                    // match the current value, or when the list is out of date. Otherwise the box
                    // is left alone.
                    if (changed || !AreWrappersEqual(comboBox.SelectedItem, wrapperValue) || checkDropDownList.Invoke())
                    {
                        var enabled = fillDropDownList.Invoke();

                        // Selecting by wrapper relies on the wrapper's equality to find the
                        // matching item in the refilled list.
                        comboBox.SelectedItem = wrapperValue;
                        if (m_ChangedFunctor != null)
                        {
                            m_ChangedFunctor.Invoke(visualizationModifierSettings, visualizationModifierName, actualValue);
                        }

                        // Enabled only when there is more than one value to choose from.
                        comboBox.Enabled = enabled;
                        changed = false;
                    }
                }
                finally
                {
                    changing = false;
                }
            }));
            // The handler stays attached to the settings' Changed event until the combo box is
            // disposed.
            visualizationModifierSettings.Changed += changedFunctor;
            comboBox.Disposed += (a, b) => { visualizationModifierSettings.Changed -= changedFunctor; };
            // Fills the list first, then syncs the selection, the enabled state and the
            // changed-functor notification from the current setting. Both handlers ignore their
            // null arguments.
            d.Invoke(null, null);
            changedFunctor.Invoke(null, null);


            comboBox.Size = size.ToSize();

            return comboBox;
        }

        public override int NumberOfMenuItems(string visualizationModifierName, IProperty<string, object> visualizationModifierSettings)
        {
            var values = visualizationModifierSettings.ValueTypeFunction.Apply(visualizationModifierName).Values;
            if (values == null)
            {
                return 0;
            }
            return CompareEnumerables.Count(values);
        }

        /// <summary>
        /// Builds one entry per listed value, labelled by ToString and checked where the type's
        /// comparer matches the current value. A type with no value list adds nothing.
        /// </summary>
        public override void AddMenuItem(object menu, bool isShared, string visualizationModifierName, IProperty<string, object> visualizationModifierSettings)
        {
            var actualValue = visualizationModifierSettings.GetterFunction.Apply(visualizationModifierName);
            var type = visualizationModifierSettings.ValueTypeFunction.Apply(visualizationModifierName);
            var comparer = type.EqualityComparer;
            var values = type.Values;
            if (values == null)
            {
                return;
            }

            // The using block disposes the enumerator even if adding an entry throws.
            using (var enumerator = values.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var curr = enumerator.Current;
                    var menuItem = new Menus.GeneralMenuItem(curr.ToString(), null, m_DynamicEnv);

                    // Each entry captures its own value in curr, so a click sets exactly that
                    // value.
                    menuItem.Click += ((a, b) =>
                        {
                            visualizationModifierSettings.SetterFunction.Apply(new Pair<string, object>(visualizationModifierName, curr));
                        });
                    if (comparer.Equals(actualValue, curr))
                    {
                        menuItem.Checked = true;
                    }
                    Menus.MenuHelper.AddMenuItem(menu, menuItem);
                }
            }
        }
    }
}
