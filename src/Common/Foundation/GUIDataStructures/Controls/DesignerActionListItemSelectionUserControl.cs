/*
 * Provides the designer smart-tag panel for ItemSelectionUserCtrl. It exposes three of the
 * control's properties under a Representation heading, plus an Info text. Reads go straight to the
 * control, while writes go through the control's property descriptors, so the designer sees them
 * as component changes rather than raw assignments.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;

namespace torneTec.Common.Foundation.GUIDataStructures.Controls
{
    [ComVisible(false)]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DesignerActionListItemSelectionUserControl : DesignerActionList
    {
        private ItemSelectionUserCtrl m_activeControl;

        [Browsable(false)]
        public DesignerActionListItemSelectionUserControl(ItemSelectionUserCtrl activecontrol)
            : base(activecontrol)
        {
            m_activeControl = activecontrol;
        }


        [Browsable(false)]
        public ControlSelectionMode SelectionModeForControl
        {
            get
            {
                return m_activeControl.SelectionModeForControl;
            }
            set
            {
                UpdateDesigner("SelectionModeForControl", value);
            }
        }

        /// <summary>
        /// Shown under this name but bound to the control's AllItemsLabel property in both
        /// directions.
        /// </summary>
        [Browsable(false)]
        public String NotSelectedItemsLabel
        {
            get
            {
                return m_activeControl.AllItemsLabel;
            }
            set
            {
                UpdateDesigner("AllItemsLabel", value);
            }
        }

        [Browsable(false)]
        public String SelectedItemsLabel
        {
            get
            {
                return m_activeControl.SelectedItemsLabel;
            }
            set
            {
                UpdateDesigner("SelectedItemsLabel", value);
            }
        }



        /// <summary>
        /// Looks the property up by name through TypeDescriptor and sets it with the descriptor,
        /// which lets the design environment record the change. An unknown name throws
        /// ArgumentException.
        /// </summary>
        private void UpdateDesigner(string propertyName, Object propertyValue)
        {
            PropertyDescriptor prop = TypeDescriptor.GetProperties(m_activeControl)[propertyName];
            if (prop == null)
                throw new ArgumentException("Property on control not defined");
            prop.SetValue(m_activeControl, propertyValue);
        }

        /// <summary>
        /// The first argument of each property item must match a public property of this class,
        /// because the panel binds to it by that name. The third argument places the item under the
        /// Representation header.
        /// </summary>
        [Browsable(false)]
        public override DesignerActionItemCollection GetSortedActionItems()
        {
            DesignerActionItemCollection items = new DesignerActionItemCollection();
            items.Add(new DesignerActionHeaderItem("Representation", "Representation"));

            items.Add(new DesignerActionPropertyItem("NotSelectedItemsLabel", "Label of not selected items", "Representation", "Label of list box with not selected items"));
            items.Add(new DesignerActionPropertyItem("SelectedItemsLabel", "Label of selected items", "Representation", "Label of list box with selected items"));
            items.Add(new DesignerActionPropertyItem("SelectionModeForControl", "Different selection modes", "Representation", "Switches between different selection modes with one or two list boxes"));

            items.Add(new DesignerActionHeaderItem("Info", "Info"));
            items.Add(new DesignerActionTextItem("User control with one or two list boxes to select items and add or remove them.", "Info"));

            return items;
        }
    }
}
