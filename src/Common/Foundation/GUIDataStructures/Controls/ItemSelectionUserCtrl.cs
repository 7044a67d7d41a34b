/*
 * Presents a two-list picker: caller objects are wrapped in display objects and shown in an
 * available list and a selected list, with buttons to move one item or all items between the lists
 * and to move the selected entry up or down. Three delegates turn each caller object into a
 * display name, a tooltip description and an image when it is added. An injective map links caller
 * objects to their wrappers, and a cache records whether each wrapper counts as selected. Moving
 * items changes only the list boxes; the cache changes on add, remove, ApplyChanges and mode
 * switches, so with SupportApplyCancel set, CancelChanges and OnLoad rebuild the lists from it and
 * the getters report it. Two alternate modes hide the available list and show only up/down or
 * delete buttons under the selected list, and list changes end with button-state checks.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing.Design;

using torneTec.Common.Foundation.BasicDataStructures;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIDataStructures.Properties;

namespace torneTec.Common.Foundation.GUIDataStructures.Controls
{
    #region ItemSelectionUserCtrl
    /// <summary>
    /// This user control includes two list boxes which supports adding
    /// and removing items of the type object.
    /// </summary>
    [ToolboxBitmap(typeof(ItemSelectionUserCtrl), "ItemSelectionCtrl.ItemSelectionUserCtrl.ico"),
    Designer(typeof(DesignerItemSelectionUserControlDesigner)),
    Description("This user control includes two list boxes which supports adding and removing items of the type object"),
    ComVisible(false)]
    public class ItemSelectionUserCtrl : UserControl
    {
        #region ListBoxObject
        /// <summary>
        /// Wraps one caller object for display; ToString returns DisplayName, which is the text the
        /// list box shows for the item. There is no Equals override, so wrappers compare by
        /// reference, and two wrappers with the same name stay separate keys in the cache and the
        /// map.
        /// </summary>
        internal class ListBoxObject
        {
            #region private variables
            string m_Description;
            Image m_Icon;
            string m_DisplayName;
            #endregion

            #region functions
            public string DisplayName
            {
                get { return m_DisplayName; }
                set { m_DisplayName = value; }
            }

            public string Description
            {
                get { return m_Description; }
                set { m_Description = value; }
            }

            public Image Icon
            {
                get { return m_Icon; }
                set { m_Icon = value; }
            }

            public override string ToString()
            {
                return m_DisplayName;
            }
            #endregion
        }
        #endregion

        #region private variables

        /// <summary>
        /// Sequence-only and remove-only get their own handling in UpdateSize and
        /// SwitchDisplayMode; any other value gets the three-panel add/remove layout.
        /// </summary>
        ControlSelectionMode m_selectionMode = ControlSelectionMode.addremoveMode;

        /// <summary>
        /// Converters applied once per object when its wrapper is built; a null converter yields an
        /// empty string, or no image.
        /// </summary>
        private Functor<object, string> m_itemDisplayName;
        private Functor<object, string> m_itemDescription;
        private Functor<object, Image> m_itemImage;

        /// <summary>
        /// Committed selection state: each wrapper maps to true when it belongs in the selected
        /// list. Moving items with the buttons does not touch it; only adding, removing,
        /// ApplyChanges and RemoveAllItems do, which is what lets CancelChanges roll moves back.
        /// </summary>
        private Dictionary<ListBoxObject, bool> m_ItemCache;
        /// <summary>
        /// Links each caller object to its wrapper; Reverse turns a wrapper taken from a list box
        /// back into the caller object.
        /// </summary>
        private ExtendedDictionaryInjective<object, ListBoxObject> m_mapListBoxObjects;

        /// <summary>
        /// Culture for resource lookups; the constructor reads it before any caller can change it,
        /// so the built-in texts always come from this default.
        /// </summary>
        private CultureInfo m_Language = new CultureInfo("en-US");
        /// <summary>
        /// When true, item reads return the last applied state rather than the live lists; see
        /// GetItemsEnumerableInternal.
        /// </summary>
        bool m_supportApplyCancel;

        private Panel m_pAvailableItems;
        private ItemSelectionListBox m_lbSelectedProperties;
        private Label m_labelSelected;
        private Panel m_pButtons;
        private Panel m_plButtons;
        private Button m_Down;
        private Button m_Up;
        private Button m_RemoveAll;
        private Button m_Remove;
        private Button m_AddAll;
        private Button m_Add;
        private Button m_Up2;
        private Button m_Down2;
        private Button m_Delete;
        private Panel m_pSelectedItems;
        private ItemSelectionListBox m_lbAllProperties;
        private Label m_LabelAll;
        private FlowLayoutPanel m_flpSequenceMode;
        private FlowLayoutPanel m_flpRemoveMode;
        private ToolTip m_ToolTip;
        private IContainer components;
        #endregion

        public ItemSelectionUserCtrl()
            : base()
        {
            // The alternate-mode panels and their buttons are built here, outside the designer
            // code; the sequence panel flows right to left so its buttons line up from its right
            // edge, while the remove panel flows left to right.
            m_flpSequenceMode = new FlowLayoutPanel();
            m_flpSequenceMode.FlowDirection = FlowDirection.RightToLeft;
            m_flpSequenceMode.Padding = new Padding(5,5,5,5);
            m_flpSequenceMode.Parent = this;
            m_Up2 = new Button();
            m_Down2 = new Button();
            m_flpSequenceMode.Controls.Add(m_Up2);
            m_flpSequenceMode.Controls.Add(m_Down2);
            m_flpRemoveMode = new FlowLayoutPanel();
            m_flpRemoveMode.FlowDirection = FlowDirection.LeftToRight;
            m_flpRemoveMode.Padding = new Padding(5, 5, 5, 5);
            m_flpRemoveMode.Parent = this;
            m_Delete = new Button();
            m_flpRemoveMode.Controls.Add(m_Delete);
            // Must run before the steps below, which use the controls it creates; m_Up and m_Down
            // only exist after it, so the extra buttons copy their sizes afterwards.
            InitializeComponent();
            m_pAvailableItems.AutoScroll = true;
            m_pSelectedItems.AutoScroll = true;
            // The alternate panels start hidden to match the default add/remove mode;
            // SwitchDisplayMode shows them when needed.
            m_flpSequenceMode.Visible = false;
            m_flpRemoveMode.Visible = false;
            m_Up2.Size = m_Up.Size;
            m_Down2.Size = m_Down.Size;
            // This tooltip shows the description of the item under the pointer; see
            // ListBoxMouseMove.
            m_ToolTip = new ToolTip();
            m_ToolTip.AutoPopDelay = 5000;
            m_ToolTip.InitialDelay = 1000;
            m_ToolTip.ReshowDelay = 500;
            m_ToolTip.ShowAlways = true;
            m_ItemCache = new Dictionary<ListBoxObject, bool>();
            m_mapListBoxObjects = new ExtendedDictionaryInjective<object, ListBoxObject>();

            // The second Up and Down buttons share handlers with the first pair, so both pairs act
            // on the selected list whichever panel is visible.
            m_Add.Click += new EventHandler(AddClicked);
            m_AddAll.Click += new EventHandler(AddAllClicked);
            m_Remove.Click += new EventHandler(RemoveClicked);
            m_RemoveAll.Click += new EventHandler(RemoveAllClicked);
            m_Up.Click += new EventHandler(UpClicked);
            m_Down.Click += new EventHandler(DownClicked);
            m_Up2.Click += new EventHandler(UpClicked);
            m_Down2.Click += new EventHandler(DownClicked);
            m_Delete.Click += new EventHandler(DeleteClicked);

            // Texts are looked up once here; setting Culture later does not translate them again.
            m_LabelAll.Text = Resources.ResourceManager.GetString("PropertySelectionCtrlLabelNotSelectedItems", m_Language);
            m_labelSelected.Text = Resources.ResourceManager.GetString("PropertySelectionCtrlLabelSelectedItems", m_Language);
            m_Up.Text = Resources.ResourceManager.GetString("PropertySelectionCtrlUp", m_Language);
            m_Down.Text = Resources.ResourceManager.GetString("PropertySelectionCtrlDown", m_Language);
            m_Up2.Text = Resources.ResourceManager.GetString("PropertySelectionCtrlUp", m_Language);
            m_Down2.Text = Resources.ResourceManager.GetString("PropertySelectionCtrlDown", m_Language);
            m_Delete.Text = Resources.ResourceManager.GetString("PropertySelectionDeleteItem", m_Language);

            // Drop and mouse-down only refresh the button states; no items are moved in these
            // handlers.
            m_lbSelectedProperties.DragDrop += new DragEventHandler(SelectedPropertiesListBoxDragDrop);
            m_lbAllProperties.DragDrop += new DragEventHandler(AllPropertiesListBoxDragDrop);
            m_lbAllProperties.MouseDown += new MouseEventHandler(LBPropertiesMouseDown);
            m_lbSelectedProperties.MouseDown += new MouseEventHandler(LBPropertiesMouseDown);

            m_lbAllProperties.MouseMove += new MouseEventHandler(ListBoxMouseMove);
            m_lbSelectedProperties.MouseMove += new MouseEventHandler(ListBoxMouseMove);

            // Default converters use ToString, giving an empty string for null, and supply no
            // image.
            this.ItemDisplayName = (o) => o == null ? "" : o.ToString();
            this.ItemDescription = (o) => o == null ? "" : o.ToString();
            this.ItemImage = (o) => null;

            // Fixed names and accessible names let automation tools find each part of the control.
            this.Name = "dsItemSelectionUserCtrl";
            this.AccessibleName = this.Name;
            this.AccessibleDescription = "Control to select items";
            m_Up2.Name = "dsUp2";
            m_Up2.AccessibleName = m_Up2.Name;
            m_Up2.AccessibleDescription = "Moves item up";
            m_Down2.Name = "dsDown2";
            m_Down2.AccessibleName = m_Down2.Name;
            m_Down2.AccessibleDescription = "Moves item down";
            m_Delete.Name = "dsDeleteItem";
            m_Delete.AccessibleName = m_Delete.Name;
            m_Delete.AccessibleDescription = "Button to delete items";
            m_flpSequenceMode.Name = "dsFlowLayoutPanelSequence";
            m_flpSequenceMode.AccessibleName = m_flpSequenceMode.Name;
            m_flpSequenceMode.AccessibleDescription = "Panel enabled if sequence mode is used";
            m_flpRemoveMode.Name = "dsFlowLayoutPanelRemoveMode";
            m_flpRemoveMode.AccessibleName = m_flpRemoveMode.Name;
            m_flpRemoveMode.AccessibleDescription = "Panel enabled if remove mode is used";
            m_pAvailableItems.Name = "dsPanelAvailableItems";
            m_pAvailableItems.AccessibleName = m_pAvailableItems.Name;
            m_pAvailableItems.AccessibleDescription = "Panel with control for available items";
            m_pAvailableItems.Name = "dsPanelAvailableItems";
            m_pAvailableItems.AccessibleName = m_pAvailableItems.Name;
            m_pAvailableItems.AccessibleDescription = "Panel with control for available items";
            m_lbAllProperties.Name = "dsSelectControlAllProperties";
            m_lbAllProperties.AccessibleName = m_lbAllProperties.Name;
            m_lbAllProperties.AccessibleDescription = "Control with all items";
            m_lbSelectedProperties.Name = "dsSelectControlSelectedProperties";
            m_lbSelectedProperties.AccessibleName = m_lbSelectedProperties.Name;
            m_lbSelectedProperties.AccessibleDescription = "Control with selected properties";
            m_LabelAll.Name = "dsLabelAll";
            m_LabelAll.AccessibleName = m_LabelAll.Name;
            m_LabelAll.AccessibleDescription = "Label for panel all items";
            m_labelSelected.Name = "dsLabelSelected";
            m_labelSelected.AccessibleName = m_labelSelected.Name;
            m_labelSelected.AccessibleDescription = "Label for panel selected Items";
            m_pButtons.Name = "dsPanelButtons";
            m_pButtons.AccessibleName = m_pButtons.Name;
            m_pButtons.AccessibleDescription = "Panel for buttons";
            m_plButtons.Name = "dsPanel2Buttons";
            m_plButtons.AccessibleName = m_plButtons.Name;
            m_plButtons.AccessibleDescription = "Second Panel for buttons";
            m_Down.Name = "dsDown";
            m_Down.AccessibleName = m_Down.Name;
            m_Down.AccessibleDescription = "Moves item down";
            m_Up.Name = "dsUp";
            m_Up.AccessibleName = m_Up.Name;
            m_Up.AccessibleDescription = "Moves item up";
            m_RemoveAll.Name = "dsRemoveAll";
            m_RemoveAll.AccessibleName = m_RemoveAll.Name;
            m_RemoveAll.AccessibleDescription = "Removes all items";
            m_Remove.Name = "dsRemove";
            m_Remove.AccessibleName = m_Remove.Name;
            m_Remove.AccessibleDescription = "Removes an item";
            m_AddAll.Name = "dsAddAll";
            m_AddAll.AccessibleName = m_AddAll.Name;
            m_AddAll.AccessibleDescription = "Adds all items";
            m_Add.Name = "dsAdd";
            m_Add.AccessibleName = m_Add.Name;
            m_Add.AccessibleDescription = "Adds an item";
            m_pSelectedItems.Name = "dsPanelSelectedItems";
            m_pSelectedItems.AccessibleName = m_pSelectedItems.Name;
            m_pSelectedItems.AccessibleDescription = "Panel for selected Items";
        }

        #region overriden functions

        /// <summary>
        /// deactivate eventhandlers.
        /// </summary>
        /// <param name="disposing">boolean variable</param>
        protected override void Dispose(bool disposing)
        {
            // Detaches every handler the constructor attached and disposes the tooltip, but only
            // when disposing and components is set; the base call runs in every case.
            if (disposing && (components != null))
            {
                m_Add.Click -= new EventHandler(AddClicked);
                m_AddAll.Click -= new EventHandler(AddAllClicked);
                m_Remove.Click -= new EventHandler(RemoveClicked);
                m_RemoveAll.Click -= new EventHandler(RemoveAllClicked);
                m_Up.Click -= new EventHandler(UpClicked);
                m_Down.Click -= new EventHandler(DownClicked);
                m_Up2.Click -= new EventHandler(UpClicked);
                m_Down2.Click -= new EventHandler(DownClicked);
                m_Delete.Click -= new EventHandler(DeleteClicked);

                m_lbSelectedProperties.DragDrop -= new DragEventHandler(SelectedPropertiesListBoxDragDrop);
                m_lbAllProperties.DragDrop -= new DragEventHandler(AllPropertiesListBoxDragDrop);
                m_lbAllProperties.MouseDown -= new MouseEventHandler(LBPropertiesMouseDown);
                m_lbSelectedProperties.MouseDown -= new MouseEventHandler(LBPropertiesMouseDown);
                m_lbAllProperties.MouseMove -= new MouseEventHandler(ListBoxMouseMove);
                m_lbSelectedProperties.MouseMove -= new MouseEventHandler(ListBoxMouseMove);

                m_ToolTip.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// initializes the control; calls CheckButtons()
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With apply/cancel on, the lists are rebuilt from the cache before first display, so
            // the control opens in the last applied state.
            if (SupportApplyCancel)
            {
                CancelChanges();
            }
            // Selecting the first entry of each non-empty list gives Add, Remove and the move
            // buttons a target right away.
            if (m_lbAllProperties.Items.Count > 0)
            {
                m_lbAllProperties.SelectedIndex = 0;
            }
            if (m_lbSelectedProperties.Items.Count > 0)
            {
                m_lbSelectedProperties.SelectedIndex = 0;
            }

            CheckButtons();
        }

        #endregion

        #region functions

        /// <summary>
        /// sets a tooltip if necessary
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">MouseEventArgs</param>
        void ListBoxMouseMove(object sender, MouseEventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null)
            {
                // IndexFromPoint returns a negative index when no item is under the pointer, in
                // which case the tooltip is cleared.
                int nIndex = lb.IndexFromPoint(new Point(e.X, e.Y));
                if (nIndex >= 0)
                {
                    ListBoxObject lbo = lb.Items[nIndex] as ListBoxObject;
                    // Sets the tooltip only when the text differs, so moving within one item does
                    // not set it again on every mouse move. Entries that are not wrappers are
                    // ignored.
                    if (lbo != null && lbo.Description != m_ToolTip.GetToolTip(lb))
                    {
                        m_ToolTip.SetToolTip(lb, lbo.Description);
                    }
                }
                else
                {
                    m_ToolTip.SetToolTip(lb, "");
                }
            }
        }
 
        /// <summary>
        /// updates the size of the subcontrols
        /// </summary>
        /// <param name="e">EventArgs e</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            // Recomputes the panel geometry for the new size before layout and the base handler
            // run.
            ResumeLayout();
            UpdateSize();
            PerformLayout();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// gets or sets the selection mode of the ItemSelectionUserControl
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(ControlSelectionMode.addremoveMode)]
        [Description("Gets or sets the current selection mode")]
        public ControlSelectionMode SelectionModeForControl
        {
            get
            {
                return m_selectionMode;
            }
            set
            {
                // Only a real change switches panels; SwitchDisplayMode also calls ApplyChanges,
                // so changing the mode commits the current lists and replaces the state
                // CancelChanges would restore.
                if (m_selectionMode != value)
                {
                    m_selectionMode = value;
                    SwitchDisplayMode();
                }
            }
        }

        /// <summary>
        /// gets or sets the current culture of the ItemSelectionUserControl
        /// </summary>
        [Category("Culture information")]
        [DefaultValue(typeof(CultureInfo), "en-US")]
        [Description("Gets or sets the current culture for the ItemSelectionUserCtrl")]
        public CultureInfo Culture
        {
            get
            {
                return m_Language;
            }
            set
            {
                // Only stores the value; after construction nothing in this control reads it
                // again.
                m_Language = value;
            }
        }

        /// <summary>
        /// gets or sets the supportApplyCancel property.
        /// </summary>
        [Description("Gets or sets a value indicating whether to activate ApplyCancelfunctionality or not. "
                   + "If ApplyCancel is activated ApplyChanges() must be called in the control to apply the user"
                   + " selection otherwise allchanges after the last apply will be canceled.")]
        [DefaultValue(false)]
        [Category("Behavior")]
        public bool SupportApplyCancel
        {
            get
            {
                return m_supportApplyCancel;
            }
            set
            {
                // Only stores the flag; OnLoad and the item getters read it, so a value set after
                // loading affects only later reads.
                m_supportApplyCancel = value;
            }
        }

        /// <summary>
        /// gets or sets the label for the list hox with all items
        /// </summary>
        [Description("The label for the list box with the not selected items")]
        [DefaultValue("Available items")]
        [Category("Appearance")]
        public string AllItemsLabel
        {
            get
            {
                return m_LabelAll.Text;
            }
            set
            {
                // Replaces the resource text set in the constructor.
                m_LabelAll.Text = value;
            }
        }

        /// <summary>
        /// gets or sets the label for the list hox with selected items
        /// </summary>
        [Description("The label for the list box with the selected items")]
        [DefaultValue("Selected items")]
        [Category("Appearance")]
        public string SelectedItemsLabel
        {
            get
            {
                return m_labelSelected.Text;
            }
            set
            {
                m_labelSelected.Text = value;
            }
        }

        /// <summary>
        /// gets or sets the function to get the DisplayNames of the ListBox items
        /// </summary>
        [Browsable(false)]
        public Functor<object, string> ItemDisplayName
        {
            get
            {
                return m_itemDisplayName;
            }
            set
            {
                // Converters run only when a wrapper is built, so a new converter affects items
                // added afterwards, not those already shown.
                m_itemDisplayName = value;
            }
        }

        /// <summary>
        /// gets or sets the function to get the Description of the ListBox items
        /// </summary>
        [Browsable(false)]
        public Functor<object, string> ItemDescription
        {
            get
            {
                return m_itemDescription;
            }
            set
            {
                m_itemDescription = value;
            }
        }

        /// <summary>
        /// gets or sets the function to get the Image of the ListBox items
        /// </summary>
        [Browsable(false)]
        public Functor<object, Image> ItemImage
        {
            get
            {
                return m_itemImage;
            }
            set
            {
                m_itemImage = value;
            }
        }

        /// <summary>
        /// updates the controls size
        /// </summary>
        void UpdateSize()
        {
            // Example for the default layout at 400 by 242: each of the three panels gets (400 -
            // 20) / 3 = 126 pixels of width by integer division and 242 - 20 = 222 of height,
            // placed at x = 10, 136 and 262 with y = 20.
            const int nTop = 20;
            int nLeft = 10;
            ControlSelectionMode mode = SelectionModeForControl;
            switch (mode)
            {
                // The single-list modes give the selected panel the full width and all but 40
                // pixels of the height, and place the button strip directly below it, at a y equal
                // to that panel's height.
                case ControlSelectionMode.sequenceonlyMode:
                    m_pSelectedItems.Size = new Size(Size.Width, Size.Height - 40);
                    m_pSelectedItems.Location = new Point(0, 0);
                    m_flpSequenceMode.Location = new Point(0, m_pSelectedItems.Height);
                    break;
                case ControlSelectionMode.removeonlyMode:
                    m_pSelectedItems.Size = new Size(Size.Width, Size.Height - 40);
                    m_pSelectedItems.Location = new Point(0, 0);
                    m_flpRemoveMode.Location = new Point(0, m_pSelectedItems.Height);
                    break;
                default:
                    var size = new Size();
                    size.Width = (Size.Width - 20) / 3;
                    size.Height = Height - nTop;
                    m_pAvailableItems.Size = size;
                    m_pButtons.Size = size;
                    m_pSelectedItems.Size = size;
                    m_pAvailableItems.Location = new Point(nLeft, nTop);
                    nLeft += size.Width;
                    m_pButtons.Location = new Point(nLeft, nTop);
                    nLeft += size.Width;
                    m_pSelectedItems.Location = new Point(nLeft, nTop);
                    break;
            }
        }

        /// <summary>
        /// Switches the DisplayMode of the ItemSelectionUserControl and checks the buttons
        /// </summary>
        private void SwitchDisplayMode()
        {
            // Sets which panels are visible for the mode; the selected panel is never hidden here.
            ControlSelectionMode mode = SelectionModeForControl;
            switch (mode)
            {
                case ControlSelectionMode.sequenceonlyMode:
                    m_pAvailableItems.Visible = false;
                    m_pButtons.Visible = false;
                    m_flpRemoveMode.Visible = false;
                    m_flpSequenceMode.Visible = true;
                    break;
                case ControlSelectionMode.removeonlyMode:
                    m_pAvailableItems.Visible = false;
                    m_pButtons.Visible = false;
                    m_flpRemoveMode.Visible = true;
                    m_flpSequenceMode.Visible = false;
                    break;
                default:
                    m_pAvailableItems.Visible = true;
                    m_pButtons.Visible = true;
                    m_flpSequenceMode.Visible = false;
                    m_flpRemoveMode.Visible = false;
                    break;
            }
         
            // Commits the current lists to the cache, then recomputes the geometry for the new
            // layout.
            ApplyChanges();
            UpdateSize();
        }

        #region functions for drag and drop

        /// <summary>
        /// call to indicate that mouse-down has occured on a list box.
        /// checks the buttons.
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">MouseEventArgs e</param>
        private void LBPropertiesMouseDown(object sender, MouseEventArgs e)
        {
            CheckButtons();
        }

        /// <summary>
        /// event when drag over allProperties items and mouse-up event occurs.
        /// checks the buttons.
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">DragEventArgs e</param>
        private void AllPropertiesListBoxDragDrop(object sender, DragEventArgs e)
        {
            CheckButtons();
        }

        /// <summary>
        /// event when drag over selectedProperties items and mouse-up event occurs.
        /// checks the buttons.
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">DragEventArgs e</param>
        private void SelectedPropertiesListBoxDragDrop(object sender, DragEventArgs e)
        {
            CheckButtons();
        }
        #endregion

        #region button pressed functions

        /// <summary>
        /// removes the selected item of SelectedPropertiesListBox and inserts one position lower
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void DownClicked(object sender, EventArgs e)
        {
            // Requires at least two items and a selection that is not last. Example: with A, B, C
            // and B selected at index 1, B is removed, reinserted at 2 to give A, C, B, and index
            // 2 is selected.
            if (m_lbSelectedProperties.Items.Count > 1 && m_lbSelectedProperties.SelectedIndex < m_lbSelectedProperties.Items.Count - 1
            && m_lbSelectedProperties.SelectedIndex >= 0)
            {
                // BeginUpdate holds repainting until EndUpdate so the remove and reinsert show as
                // one step.
                m_lbSelectedProperties.BeginUpdate();
                object o = m_lbSelectedProperties.SelectedItem;
                int nNew = m_lbSelectedProperties.SelectedIndex;
                m_lbSelectedProperties.Items.Remove(o);
                nNew += 1;
                m_lbSelectedProperties.Items.Insert(nNew, o);
                m_lbSelectedProperties.SelectedIndex = nNew;
                m_lbSelectedProperties.EndUpdate();
                // A reorder changes neither list's count, so only the up/down states need
                // checking.
                CheckUpDownButtons();
            }
        }

        /// <summary>
        /// removes the selected item of SelectedPropertiesListBox and inserts one position higher
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void UpClicked(object sender, EventArgs e)
        {
            // An index above 0 means a valid selection that is not first. Example: with A, B, C
            // and C selected at index 2, C is reinserted at 1 to give A, C, B.
            if (m_lbSelectedProperties.Items.Count > 1 && m_lbSelectedProperties.SelectedIndex > 0)
            {
                m_lbSelectedProperties.BeginUpdate();
                object o = m_lbSelectedProperties.SelectedItem;
                int nNew = m_lbSelectedProperties.SelectedIndex;
                m_lbSelectedProperties.Items.Remove(o);
                nNew -= 1;
                m_lbSelectedProperties.Items.Insert(nNew, o);
                m_lbSelectedProperties.SelectedIndex = nNew;
                m_lbSelectedProperties.EndUpdate();
                CheckUpDownButtons();
            }
        }

        /// <summary>
        /// removes all properties from SelectedPropertiesListBox and adds them to AllPropertiesListBox
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void RemoveAllClicked(object sender, EventArgs e)
        {
            // Moves between lists change only the list boxes; the cache keeps the previous
            // committed state until ApplyChanges runs.
            PerformAddRemoveAllOperation(m_lbSelectedProperties, m_lbAllProperties);
        }

        /// <summary>
        /// removes the selected item of SelectedPropertiesListBox and adds it to AllPropertiesListBox
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void RemoveClicked(object sender, EventArgs e)
        {
            PerformAddRemoveOperation(m_lbSelectedProperties, m_lbAllProperties);
        }

        /// <summary>
        /// removes all properties from AllPropertiesListBox and adds them to SelectedPropertiesListBox
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void AddAllClicked(object sender, EventArgs e)
        {
            PerformAddRemoveAllOperation(m_lbAllProperties, m_lbSelectedProperties);
        }

        /// <summary>
        /// removes the selected item of AllPropertiesListBox and adds it to SelectedPropertiesListBox
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void AddClicked(object sender, EventArgs e)
        {
            PerformAddRemoveOperation(m_lbAllProperties, m_lbSelectedProperties);
        }

        /// <summary>
        /// removes the selected item of SelectedPropertiesListBox
        /// </summary>
        /// <param name="sender">Object sender</param>
        /// <param name="e">EventArgs e</param>
        private void DeleteClicked(object sender, EventArgs e)
        {
            // Delete removes the item from the control entirely, whereas Remove moves it back to
            // the available list.
            int nSel = m_lbSelectedProperties.SelectedIndex;
            if (nSel >= 0)
            {
                // Every entry is expected to be a wrapper; the cast throws for anything else.
                ListBoxObject lbo = (ListBoxObject)m_lbSelectedProperties.Items[nSel];
                // The wrapper is mapped back to the caller object because RemoveItem takes that
                // object and also clears its cache and map entries.
                object o = m_mapListBoxObjects.Reverse(lbo);
                RemoveItem(o);
            }
            CheckDeleteButton();
        }       
        #endregion
        #endregion

        #region private functions

        /// <summary>
        /// adds and removes all items of lbFrom and lbTo and checks the buttons.
        /// </summary>
        /// <param name="lbFrom">ListBox from which the items are removed</param>
        /// <param name="lbTo">ListBox to which the items are added</param>
        private void PerformAddRemoveAllOperation(ListBox lbFrom, ListBox lbTo)
        {
            lbFrom.BeginUpdate();
            lbTo.BeginUpdate();
            // Items are copied before the source is cleared; in the other order nothing would be
            // copied. They go after any existing target items, in source order.
            lbTo.Items.AddRange(lbFrom.Items);
            lbFrom.Items.Clear();
            // Gives the target a selection if it had none, so its buttons have something to act
            // on.
            if (lbTo.SelectedIndex < 0 && lbTo.Items.Count>0)
            {
                lbTo.SelectedIndex = 0;
            }
            lbFrom.EndUpdate();
            lbTo.EndUpdate();
            CheckButtons();
        }

        /// <summary>
        /// adds and removes the selected item of lbFrom and lbTo and checks the buttons.
        /// </summary>
        /// <param name="lbFrom">Listbox from which the selected item is moved</param>
        /// <param name="lbTo">Listbox to which the selected item is added</param>
        private void PerformAddRemoveOperation(ListBox lbFrom, ListBox lbTo)
        {
            // Nothing happens without a selection in the source list.
            if (lbFrom.Items.Count > 0 && lbFrom.SelectedIndex >= 0)
            {
                lbTo.BeginUpdate();
                lbFrom.BeginUpdate();
                object selectedItem = lbFrom.SelectedItem;
                int nSel = lbFrom.SelectedIndex;
                // The moved item is appended at the end of the target list.
                lbTo.Items.Add(selectedItem);
                lbFrom.Items.Remove(selectedItem);

                // Keeps the source selection at the same position, or at the entry before it if
                // the last one was moved. Example: three items with index 2 selected leave two
                // items, so index 1 is selected; moving the only item gives -1 and no selection is
                // set.
                if (nSel == lbFrom.Items.Count)
                {
                    nSel -= 1;
                }
                if (nSel >= 0)
                {
                    lbFrom.SelectedIndex = nSel;
                }
                
                if (lbTo.SelectedIndex < 0 && lbTo.Items.Count > 0)
                {
                    lbTo.SelectedIndex = 0;
                }
                lbTo.EndUpdate();
                lbFrom.EndUpdate();
                CheckButtons();
            }
        }

        /// <summary>
        /// checks if the selected item of SelectedPropertiesListBox can up and or down
        /// and enables / disables the corresponding buttons
        /// </summary>
        private void CheckButtons()
        {
            // Runs after changes to list contents or selection; the three checks are independent
            // of each other.
            CheckAddRemoveButtons();
            CheckUpDownButtons();
            CheckDeleteButton();
        }

        /// <summary>
        /// checks the add, remove, removeall, addall buttons and sets them to enabled or disabled
        /// based on the item count.
        /// </summary>
        private void CheckAddRemoveButtons()
        {
            // AddAll is enabled whenever the available list has items; Add is enabled when an item
            // there is selected and disabled when the list is empty.
            if (m_lbAllProperties.Items.Count == 0)
            {
                m_Add.Enabled = false;
                m_AddAll.Enabled = false;
            }
            else
            {
                m_AddAll.Enabled = true;
                if (m_lbAllProperties.SelectedIndex >= 0)
                {
                    m_Add.Enabled = true;
                }
            }
            // Same rules for the selected list: RemoveAll follows its item count, Remove follows
            // its selection.
            if (m_lbSelectedProperties.Items.Count == 0)
            {
                m_Remove.Enabled = false;
                m_RemoveAll.Enabled = false;
            }
            else
            {
                m_RemoveAll.Enabled = true;
                if (m_lbSelectedProperties.SelectedIndex >= 0)
                {
                    m_Remove.Enabled = true;
                }
            }
        }
        
        /// <summary>
        /// checks the up/down buttons and sets them to enabled or disabled based on the
        /// selected index and the item count.
        /// </summary>
        private void CheckUpDownButtons()
        {
            // Reordering needs at least two items and a selection; otherwise both pairs are
            // disabled and the checks below are skipped.
            if (m_lbSelectedProperties.Items.Count < 2 || m_lbSelectedProperties.SelectedIndex < 0)
            {
                m_Down.Enabled = false;
                m_Up.Enabled = false;
                m_Down2.Enabled = false;
                m_Up2.Enabled = false;
                return;
            }
            // The last entry cannot move down and the first cannot move up; both pairs of buttons
            // are kept in step, and a middle entry enables both directions.
            if (m_lbSelectedProperties.SelectedIndex == m_lbSelectedProperties.Items.Count - 1)
            {
                m_Down.Enabled = false;
                m_Down2.Enabled = false;
            }
            else
            {
                m_Down.Enabled = true;
                m_Down2.Enabled = true;
            }
            if (m_lbSelectedProperties.SelectedIndex == 0)
            {
                m_Up.Enabled = false;
                m_Up2.Enabled = false;
            }
            else
            {
                m_Up.Enabled = true;
                m_Up2.Enabled = true;
            }
        }

        /// <summary>
        /// checks the delete button and sets them to enabled or disabled based on the
        /// selected index and the item count.
        /// </summary>
        private void CheckDeleteButton()
        {
            bool bEnable = false;
            // Delete needs a selected entry in the selected list.
            if (m_lbSelectedProperties.Items.Count > 0 && m_lbSelectedProperties.SelectedIndex >= 0)
            {
                bEnable = true;
            }
            m_Delete.Enabled = bEnable;
        }

        /// <summary>
        /// Construcs a ListBoxObject from an object.
        /// </summary>
        /// <param name="o">Object o.</param>
        /// <returns>ListBoxObject</returns>
        private ListBoxObject ConstructListBoxObject(object o)
        {
            // The converters run once here; their results are stored on the wrapper and never
            // recomputed. A missing converter gives an empty string, or leaves Icon null.
            ListBoxObject lbo = new ListBoxObject();
            if (ItemDescription != null)
            {
                lbo.Description = ItemDescription(o);
            }
            else
            {
                lbo.Description = "";
            }
            if (ItemDisplayName != null)
            {
                lbo.DisplayName = ItemDisplayName(o);
            }
            else
            {
                lbo.DisplayName = "";
            }
            if (ItemImage != null)
            {
                lbo.Icon = ItemImage(o);
            }
            return lbo;
        }

        /// <summary>
        /// Adds a ListBoxObject to a listbox.
        /// </summary>
        /// <param name="lbo">ListBoxObject lbo</param>
        /// <param name="bSelected">bool "selected" or "not selected" list.</param>
        private void AddItemToListBoxInternal(ListBoxObject lbo, bool bSelected)
        {
            // Appends to the end of the chosen list; callers update the cache and the map, not
            // this method.
            if (bSelected)
            {
                m_lbSelectedProperties.Items.Add(lbo);
            }
            else
            {
                m_lbAllProperties.Items.Add(lbo);
            }
        }

        /// <summary>
        /// Converts an IEnumerable of objects into ListBoxObjects and adds them to a listbox.
        /// </summary>
        /// <param name="objs">IEnumerable of objects.</param>
        /// <param name="bSelected">bool "selected" or "not selected" list.</param>
        private void AddItemRangeInternal(IEnumerable<object> objs, bool bSelected)
        {
            // Both lists are held from repainting for the whole batch, since either one may
            // receive the items.
            m_lbAllProperties.BeginUpdate();
            m_lbSelectedProperties.BeginUpdate();
            foreach (object o in objs)
            {
                // Each object gets a new wrapper, recorded in the cache with the given flag as its
                // committed state and linked in the map, then shown in the chosen list.
                var lbo = ConstructListBoxObject(o);
                m_ItemCache.Add(lbo, bSelected);
                m_mapListBoxObjects.Set(o, lbo);
                AddItemToListBoxInternal(lbo, bSelected);
            }
            // Button states are refreshed once for the whole batch rather than once per item.
            CheckButtons();
            m_lbAllProperties.EndUpdate();
            m_lbSelectedProperties.EndUpdate();
        }

        /// <summary>
        /// Removes an item from a listbox.
        /// </summary>
        /// <param name="lbo">ListBoxObject lbo.</param>
        /// <param name="bSelected">bool "selected" or "not selected" list.</param>
        /// <returns>bool if an item was removed.</returns>
        private bool RemoveItemFromListBoxInternal(ListBoxObject lbo, bool bSelected)
        {
            // Returns true only when the wrapper was in the requested list and was removed; a null
            // wrapper or one in the other list gives false.
            if (lbo != null)
            {
                if (bSelected)
                {
                    if (m_lbSelectedProperties.Items.Contains(lbo))
                    {
                        m_lbSelectedProperties.Items.Remove(lbo);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (m_lbAllProperties.Items.Contains(lbo))
                    {
                        m_lbAllProperties.Items.Remove(lbo);
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns one of the items lists.
        /// </summary>
        /// <param name="s">bool "selected" or "not selected" list.</param>
        /// <returns>IEnumerable of objects.</returns>
        private IEnumerable<object> GetItemsEnumerableInternal(bool s)
        {
            var enumerable = new List<object>();
            // With apply/cancel on, the result is the committed state from the cache, so moves
            // made since the last ApplyChanges are not reported. Wrappers whose caller object
            // cannot be found are skipped.
            if (SupportApplyCancel)
            {
                foreach (var lbo in m_ItemCache.Keys)
                {
                    bool s2;
                    if (m_ItemCache.TryGetValue(lbo, out s2) && (s2 == s))
                    {
                        var o = m_mapListBoxObjects.Reverse(lbo);
                        if (o != null)
                        {
                            enumerable.Add(o);
                        }
                    }
                }
            }
            else
            {
                // Without apply/cancel, the cache is first synced to the lists so it matches what
                // is returned, and the result follows the order shown in the list box.
                ApplyChanges();
                if (s)
                {
                    foreach (ListBoxObject o in m_lbSelectedProperties.Items)
                    {
                        var o2 = m_mapListBoxObjects.Reverse(o);
                        enumerable.Add(o2);
                    }
                }
                else
                {
                    foreach (ListBoxObject o in m_lbAllProperties.Items)
                    {
                        var o2 = m_mapListBoxObjects.Reverse(o);
                        enumerable.Add(o2);
                    }
                }
            }
            // A new list is built on each call, so changing it does not affect the control.
            return enumerable;
        }
        #endregion

        #region public functions

        /// <summary>
        /// Adds a new item to the selected or not selected listbox.
        /// </summary>
        /// <param name="o">Object o.</param>
        /// <param name="bSelected">bool "selected" or "not selected" list.</param>
        public void AddItem(object o, bool bSelected)
        {
            if (o == null)
            {
                throw new ArgumentNullException();
            }
            // The new wrapper goes into the cache with the given flag, so a single add counts as
            // committed at once even with apply/cancel on, and CancelChanges does not undo it.
            var lbo = ConstructListBoxObject(o);
            m_ItemCache.Add(lbo, bSelected);
            m_mapListBoxObjects.Set(o, lbo);
            AddItemToListBoxInternal(lbo, bSelected);
            CheckButtons();
        }

        /// <summary>
        /// Adds new items to the list of selected items.
        /// </summary>
        /// <param name="objs">IEnumerable of objects.</param>
        public void AddItemRangeSelectedItems(IEnumerable<object> objs)
        {
            // As with AddItem, the added items are committed to the cache immediately.
            AddItemRangeInternal(objs, true);
        }

        /// <summary>
        /// Adds new items to the list of not selected items.
        /// </summary>
        /// <param name="objs">IEnumerable of objects.</param>
        public void AddItemRangeNotSelectedItems(IEnumerable<object> objs)
        {
            AddItemRangeInternal(objs, false);
        }

        /// <summary>
        /// Removes an item from the listbox.
        /// </summary>
        /// <param name="o">Object o.</param>
        /// <returns>bool if an item was removed.</returns>
        public bool RemoveItem(object o)
        {
            // An unknown object returns false and changes nothing.
            if (m_mapListBoxObjects.ContainsKey(o))
            {
                var lbo = m_mapListBoxObjects[o];
                bool s;
                // The flag read from the cache says which list to search first. With apply/cancel
                // on, it reflects the last applied state, so the other list is searched as well.
                if (m_ItemCache.ContainsKey(lbo) && m_ItemCache.TryGetValue(lbo, out s))
                {
                    // Tries the list named by the cached flag, then the other list; short-circuit
                    // evaluation skips the second search when the first succeeds. The cache and
                    // map entries are dropped even when neither list held the wrapper, and the
                    // result reports only whether a list entry was removed.
                    var res = RemoveItemFromListBoxInternal(lbo, s) || RemoveItemFromListBoxInternal(lbo, !s);
                    m_ItemCache.Remove(lbo);
                    m_mapListBoxObjects.Remove(o);
                    // Refreshes the buttons, since the removed entry may have been the selection.
                    CheckButtons();
                    return res;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Removes all items from the lists and the cache.
        /// </summary>
        public void RemoveAllItems()
        {
            // Clears both lists, the committed state and the object map together, so CancelChanges
            // has nothing left to restore.
            m_lbAllProperties.Items.Clear();
            m_lbSelectedProperties.Items.Clear();
            m_ItemCache.Clear();
            m_mapListBoxObjects.Clear();
            CheckButtons();
        }

        /// <summary>
        /// Returns the list of user selected items.
        /// </summary>
        /// <returns>IEnumerable of objects.</returns>
        public IEnumerable<object> GetSelectedItemsEnumerable()
        {
            return GetItemsEnumerableInternal(true);
        }

        /// <summary>
        /// Returns the list of user deselected items.
        /// </summary>
        /// <returns>IEnumerable of objects.</returns>
        public IEnumerable<object> GetNotSelectedItemsEnumerable()
        {
            return GetItemsEnumerableInternal(false);
        }

        /// <summary>
        /// Updates the cache with the current contents of listboxes to enable a later undo through
        /// CancelChanges()
        /// </summary>
        public void ApplyChanges()
        {
            // Replaces the committed state with the current lists: each available entry is stored
            // as false, then each selected entry as true. Entries that are not wrappers are
            // skipped, and the object map is left unchanged.
            m_ItemCache.Clear();
            foreach (var o in m_lbAllProperties.Items)
            {
                var lbo = o as ListBoxObject;
                if (lbo != null)
                {
                    m_ItemCache.Add(lbo, false);
                }
            }
            foreach (var o in m_lbSelectedProperties.Items)
            {
                var lbo = o as ListBoxObject;
                if (lbo != null)
                {
                    m_ItemCache.Add(lbo, true);
                }
            }
        }

        /// <summary>
        /// Rebuilds the listboxes to the state of the last ApplyChanges().
        /// </summary>
        public void CancelChanges()
        {
            // Empties both lists and refills each with the wrappers whose cached flag names it;
            // selections and button states are not set here, which is why OnLoad sets them
            // afterwards.
            m_lbAllProperties.BeginUpdate();
            m_lbSelectedProperties.BeginUpdate();
            m_lbAllProperties.Items.Clear();
            m_lbSelectedProperties.Items.Clear();
            // Entries are re-added in the dictionary's enumeration order, which need not match the
            // order the user arranged in the list.
            foreach (var lbo in m_ItemCache.Keys)
            {
                bool s;
                if (m_ItemCache.TryGetValue(lbo, out s))
                {
                    AddItemToListBoxInternal(lbo, s);
                }
            }
            m_lbAllProperties.EndUpdate();
            m_lbSelectedProperties.EndUpdate();
        }
        #endregion

        #region designer layout

        /// <summary>
        /// Sets up the three panels, two list boxes, two labels and six add, remove and reorder
        /// buttons; the panel positions and sizes here are starting values that UpdateSize replaces
        /// whenever the control is resized.
        /// </summary>
        private void InitializeComponent()
        {
            m_pAvailableItems = new Panel();
            m_lbAllProperties = new ItemSelectionListBox();
            m_LabelAll = new Label();
            m_pButtons = new Panel();
            m_plButtons = new Panel();
            m_Down = new Button();
            m_Up = new Button();
            m_RemoveAll = new Button();
            m_Remove = new Button();
            m_AddAll = new Button();
            m_Add = new Button();
            m_pSelectedItems = new Panel();
            m_lbSelectedProperties = new ItemSelectionListBox();
            m_labelSelected = new Label();
            m_pAvailableItems.SuspendLayout();
            m_pButtons.SuspendLayout();
            m_plButtons.SuspendLayout();
            m_pSelectedItems.SuspendLayout();
            SuspendLayout();

            // m_pAvailableItems
            m_pAvailableItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_pAvailableItems.AutoSize = true;
            m_pAvailableItems.Controls.Add(m_lbAllProperties);
            m_pAvailableItems.Controls.Add(m_LabelAll);
            m_pAvailableItems.Location = new Point(261, 8);
            m_pAvailableItems.Name = "m_pAvailableItems";
            m_pAvailableItems.Size = new Size(123, 225);
            m_pAvailableItems.TabIndex = 17;

            // m_lbAllProperties
            m_lbAllProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_lbAllProperties.FormattingEnabled = true;
            m_lbAllProperties.Location = new Point(0, 33);
            m_lbAllProperties.Name = "m_lbAllProperties";
            m_lbAllProperties.Size = new Size(120, 186);
            m_lbAllProperties.TabIndex = 9;

            // m_LabelAll
            m_LabelAll.AutoSize = true;
            m_LabelAll.Location = new Point(17, 16);
            m_LabelAll.Name = "m_LabelAll";
            m_LabelAll.Size = new Size(80, 13);
            m_LabelAll.TabIndex = 10;
            m_LabelAll.Text = "Available items:";

            // m_pButtons
            m_pButtons.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_pButtons.Controls.Add(m_plButtons);
            m_pButtons.Location = new Point(132, 8);
            m_pButtons.Name = "m_pButtons";
            m_pButtons.Size = new Size(123, 225);
            m_pButtons.TabIndex = 16;

            // m_plButtons
            m_plButtons.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_plButtons.Controls.Add(m_Down);
            m_plButtons.Controls.Add(m_Up);
            m_plButtons.Controls.Add(m_RemoveAll);
            m_plButtons.Controls.Add(m_Remove);
            m_plButtons.Controls.Add(m_AddAll);
            m_plButtons.Controls.Add(m_Add);
            m_plButtons.Location = new Point(9, 20);
            m_plButtons.Name = "m_plButtons";
            m_plButtons.Size = new Size(103, 199);
            m_plButtons.TabIndex = 10;

            // m_Down
            m_Down.Anchor = AnchorStyles.None;
            m_Down.Location = new Point(19, 176);
            m_Down.Name = "m_Down";
            m_Down.Size = new Size(75, 23);
            m_Down.TabIndex = 13;
            m_Down.Text = "Down";
            m_Down.UseVisualStyleBackColor = true;

            // m_Up
            m_Up.Anchor = AnchorStyles.None;
            m_Up.Location = new Point(19, 146);
            m_Up.Name = "m_Up";
            m_Up.Size = new Size(75, 23);
            m_Up.TabIndex = 12;
            m_Up.Text = "Up";
            m_Up.UseVisualStyleBackColor = true;

            // m_RemoveAll
            m_RemoveAll.Anchor = AnchorStyles.None;
            m_RemoveAll.Location = new Point(19, 97);
            m_RemoveAll.Name = "m_RemoveAll";
            m_RemoveAll.Size = new Size(75, 23);
            m_RemoveAll.TabIndex = 11;
            m_RemoveAll.Text = "<<";
            m_RemoveAll.UseVisualStyleBackColor = true;

            // m_Remove
            m_Remove.Anchor = AnchorStyles.None;
            m_Remove.Location = new Point(19, 68);
            m_Remove.Name = "m_Remove";
            m_Remove.Size = new Size(75, 23);
            m_Remove.TabIndex = 10;
            m_Remove.Text = "<";
            m_Remove.UseVisualStyleBackColor = true;

            // m_AddAll
            m_AddAll.Anchor = AnchorStyles.None;
            m_AddAll.Location = new Point(19, 39);
            m_AddAll.Name = "m_AddAll";
            m_AddAll.Size = new Size(75, 23);
            m_AddAll.TabIndex = 9;
            m_AddAll.Text = ">>";
            m_AddAll.UseVisualStyleBackColor = true;

            // m_Add
            m_Add.Anchor = AnchorStyles.None;
            m_Add.Location = new Point(19, 10);
            m_Add.Name = "m_Add";
            m_Add.Size = new Size(75, 23);
            m_Add.TabIndex = 8;
            m_Add.Text = ">";
            m_Add.UseVisualStyleBackColor = true;

            // m_pSelectedItems
            m_pSelectedItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_pSelectedItems.AutoSize = true;
            m_pSelectedItems.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            m_pSelectedItems.Controls.Add(m_lbSelectedProperties);
            m_pSelectedItems.Controls.Add(m_labelSelected);
            m_pSelectedItems.Location = new Point(3, 8);
            m_pSelectedItems.Name = "m_pSelectedItems";
            m_pSelectedItems.Size = new Size(123, 225);
            m_pSelectedItems.TabIndex = 15;

            // m_lbSelectedProperties
            m_lbSelectedProperties.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_lbSelectedProperties.FormattingEnabled = true;
            m_lbSelectedProperties.Location = new Point(3, 33);
            m_lbSelectedProperties.Name = "m_lbSelectedProperties";
            m_lbSelectedProperties.Size = new Size(120, 186);
            m_lbSelectedProperties.TabIndex = 1;

            // m_labelSelected
            m_labelSelected.AutoSize = true;
            m_labelSelected.Location = new Point(18, 17);
            m_labelSelected.Name = "m_labelSelected";
            m_labelSelected.Size = new Size(79, 13);
            m_labelSelected.TabIndex = 9;
            m_labelSelected.Text = "Selected items:";

            // ItemSelectionUserCtrl
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(m_pAvailableItems);
            Controls.Add(m_pButtons);
            Controls.Add(m_pSelectedItems);
            Name = "ItemSelectionUserCtrl";
            Size = new Size(400, 242);
            m_pAvailableItems.ResumeLayout(false);
            m_pAvailableItems.PerformLayout();
            m_pButtons.ResumeLayout(false);
            m_plButtons.ResumeLayout(false);
            m_pSelectedItems.ResumeLayout(false);
            m_pSelectedItems.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
    #endregion
}
