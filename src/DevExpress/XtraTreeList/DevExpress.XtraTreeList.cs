/*
 * The TreeList control's public events, its construction, its disposal, its data binding and its
 * image-list and key-field properties. Every event here stores its handlers in the inherited
 * Events list under a key object instead of in a delegate field. The protected constructor builds
 * the appearance, look-and-feel, painter, view info, handler, scroll bars, nodes, columns, data
 * layer and option objects in an order where later steps rely on earlier ones, and it subscribes
 * to their change notifications. Dispose removes those subscriptions and releases the same
 * helpers. The property setters do nothing when the value is unchanged, and otherwise trigger a
 * relayout, a data-source update or a service-column update.
 */
namespace DevExpress.XtraTreeList {
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Collections;
    using System.Drawing;
    using System.Security.Permissions;
    using System.Windows.Forms;
    using System.Drawing.Text;
    using DevExpress.Utils.Win;
    using DevExpress.Utils;
    using DevExpress.Utils.Serializing;
    using DevExpress.Utils.Controls;
    using DevExpress.Utils.Menu;
    using DevExpress.Utils.Text;
    using DevExpress.Utils.Drawing.Animation;
    using DevExpress.XtraTreeList.ViewInfo;
    using DevExpress.XtraTreeList.Drawing;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.Utils.Serializing.Helpers;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Container;
    using DevExpress.XtraEditors.DXErrorProvider;
    using DevExpress.XtraTreeList.Scrolling;
    using DevExpress.XtraTreeList.Handler;
    using System.Drawing.Drawing2D;
    using DevExpress.LookAndFeel.Helpers;
    using DevExpress.LookAndFeel;
    using DevExpress.XtraPrinting;
    using DevExpress.XtraTreeList.Printing;
    using DevExpress.Data;
    using DevExpress.Accessibility;
    using DevExpress.Data.Filtering;
    using DevExpress.XtraTreeList.Columns;
    using Microsoft.Win32;
    using DevExpress.Skins;
    using DevExpress.Utils.Drawing;
    using DevExpress.XtraTreeList.Dragging;
    using DevExpress.Data.Filtering.Helpers;
    using System.Collections.Generic;
    using DevExpress.Utils.Gesture;

    public partial class TreeList : EditorContainer, IPrintable, IBasePrintable, IXtraSerializable, INavigatableControl, IToolTipControlClient, IAppearanceOwner, ISupportLookAndFeel, IDXManagerPopupMenu, IAccessibleGrid, IXtraSerializableLayout, ISupportXtraAnimation, IEvaluatorDataAccess, IXtraSerializableLayoutEx, ISupportXtraSerializer, IGestureClient, IServiceProvider, IStringImageProvider {
        protected bool allowCloseEditor = true;

        #region public events
        /// <summary>
        /// Like every event below, add and remove go through Events.AddHandler and RemoveHandler,
        /// so an event nobody subscribes to takes no storage, and removing a handler only works
        /// with a delegate equal to the one added (same target and method).
        /// </summary>
        [Category("CustomDraw"), DevExpressXtraTreeListLocalizedDescription("TreeListCustomDrawNodeImages")]
        public event CustomDrawNodeImagesEventHandler CustomDrawNodeImages { add { Events.AddHandler(customDrawNodeImages, value); } remove { Events.RemoveHandler(customDrawNodeImages, value); } }

        [Category("CustomDraw"), DevExpressXtraTreeListLocalizedDescription("TreeListCustomDrawNodeCheckBox")]
        public event CustomDrawNodeCheckBoxEventHandler CustomDrawNodeCheckBox { add { Events.AddHandler(customDrawNodeCheckBox, value); } remove { Events.RemoveHandler(customDrawNodeCheckBox, value); } }

        [Category("CustomDraw"), DevExpressXtraTreeListLocalizedDescription("TreeListCustomDrawNodeButton")]
        public event CustomDrawNodeButtonEventHandler CustomDrawNodeButton { add { Events.AddHandler(customDrawNodeButton, value); } remove { Events.RemoveHandler(customDrawNodeButton, value); } }

        [Category("CustomDraw"), DevExpressXtraTreeListLocalizedDescription("TreeListCustomDrawFilterPanel")]
        public event CustomDrawObjectEventHandler CustomDrawFilterPanel { add { Events.AddHandler(customDrawFilterPanel, value); } remove { Events.RemoveHandler(customDrawFilterPanel, value); } }

        [Category("Behavior"), DevExpressXtraTreeListLocalizedDescription("TreeListTreeListMenuItemClick")]
        public event TreeListMenuItemClickEventHandler TreeListMenuItemClick { add { Events.AddHandler(treelistMenuItemClick, value); } remove { Events.RemoveHandler(treelistMenuItemClick, value); } }

        /// <summary>
        /// EditorBrowsable(Never) and Browsable(false) hide this event from IntelliSense and the
        /// property grid, and Obsolete makes the compiler warn any code that still subscribes to
        /// it; it keeps its own key, separate from PopupMenuShowing.
        /// </summary>
        [Category("Behavior"), EditorBrowsable(EditorBrowsableState.Never), Browsable(false), DevExpressXtraTreeListLocalizedDescription("TreeListShowTreeListMenu"), Obsolete("You should use the 'PopupMenuShowing' instead")]
        public event TreeListMenuEventHandler ShowTreeListMenu { add { Events.AddHandler(showTreeListMenu, value); } remove { Events.RemoveHandler(showTreeListMenu, value); } }

        [Category("Behavior"), DevExpressXtraTreeListLocalizedDescription("TreeListPopupMenuShowing")]
        public event PopupMenuShowingEventHandler PopupMenuShowing { add { Events.AddHandler(onPopupMenuShowing, value); } remove { Events.RemoveHandler(onPopupMenuShowing, value); } }
        
        [Category("Property Changed"), DevExpressXtraTreeListLocalizedDescription("TreeListLeftCoordChanged")]
        public event EventHandler LeftCoordChanged { add { Events.AddHandler(leftCoordChanged, value); } remove { Events.RemoveHandler(leftCoordChanged, value); } }

        [Category("Property Changed"), DevExpressXtraTreeListLocalizedDescription("TreeListTopVisibleNodeIndexChanged")]
        public event EventHandler TopVisibleNodeIndexChanged { add { Events.AddHandler(topVisibleNodeIndexChanged, value); } remove { Events.RemoveHandler(topVisibleNodeIndexChanged, value); } }

        [Category("Property Changed"), DevExpressXtraTreeListLocalizedDescription("TreeListDefaultPaintHelperChanged")]
        public event EventHandler DefaultPaintHelperChanged { add { Events.AddHandler(defaultPaintHelperChanged, value); } remove { Events.RemoveHandler(defaultPaintHelperChanged, value); } }

        /// <summary>
        /// Uses the same handler type as CellValueChanged but is stored under a different key, so a
        /// handler attached to one is never called for the other.
        /// </summary>
        [Category("Property Changed"), DevExpressXtraTreeListLocalizedDescription("TreeListCellValueChanging")]
        public event CellValueChangedEventHandler CellValueChanging { add { Events.AddHandler(cellValueChanging, value); } remove { Events.RemoveHandler(cellValueChanging, value); } }

        [Category("Property Changed"), DevExpressXtraTreeListLocalizedDescription("TreeListCellValueChanged")]
        public event CellValueChangedEventHandler CellValueChanged { add { Events.AddHandler(cellValueChanged, value); } remove { Events.RemoveHandler(cellValueChanged, value); } }

        /// <summary>
        /// Handlers get a CancelEventArgs, so any one of them can set Cancel to true, and that
        /// value is visible to the handlers that run after it.
        /// </summary>
        [Category("Editor"), DevExpressXtraTreeListLocalizedDescription("TreeListShowingEditor")]
        public event System.ComponentModel.CancelEventHandler ShowingEditor { add { Events.AddHandler(showingEditor, value); } remove { Events.RemoveHandler(showingEditor, value); } }

        [Category("Nodes"), DevExpressXtraTreeListLocalizedDescription("TreeListNodesReloaded")]
        public event System.EventHandler NodesReloaded { add { Events.AddHandler(nodesReloaded, value); } remove { Events.RemoveHandler(nodesReloaded, value); } }

        [Category("Sorting"), DevExpressXtraTreeListLocalizedDescription("TreeListStartSorting")]
        public event System.EventHandler StartSorting { add { Events.AddHandler(startSorting, value); } remove { Events.RemoveHandler(startSorting, value); } }

        [Category("Sorting"), DevExpressXtraTreeListLocalizedDescription("TreeListEndSorting")]
        public event System.EventHandler EndSorting { add { Events.AddHandler(endSorting, value); } remove { Events.RemoveHandler(endSorting, value); } }

        [Category("Layout"), DevExpressXtraTreeListLocalizedDescription("TreeListLayoutUpdated")]
        public event System.EventHandler LayoutUpdated { add { Events.AddHandler(layoutUpdated, value); } remove { Events.RemoveHandler(layoutUpdated, value); } }

        [Category("Layout"), DevExpressXtraTreeListLocalizedDescription("TreeListLayoutUpgrade")]
        public event LayoutUpgadeEventHandler LayoutUpgrade { add { Events.AddHandler(layoutUpgrade, value); } remove { Events.RemoveHandler(layoutUpgrade, value); } }

        [Category("Layout"), DevExpressXtraTreeListLocalizedDescription("TreeListBeforeLoadLayout")]
        public event LayoutAllowEventHandler BeforeLoadLayout { add { Events.AddHandler(beforeLoadLayout, value); } remove { Events.RemoveHandler(beforeLoadLayout, value); } }
        
        /// <summary>
        /// This event and the next three carry no Category attribute, so the designer lists them
        /// under its default category rather than with the grouped events above.
        /// </summary>
        [DevExpressXtraTreeListLocalizedDescription("TreeListVirtualTreeGetChildNodes")]
        public event VirtualTreeGetChildNodesEventHandler VirtualTreeGetChildNodes { add { Events.AddHandler(virtualTreeGetChildNodes, value); } remove { Events.RemoveHandler(virtualTreeGetChildNodes, value); } }

        [DevExpressXtraTreeListLocalizedDescription("TreeListVirtualTreeGetCellValue")]
        public event VirtualTreeGetCellValueEventHandler VirtualTreeGetCellValue { add { Events.AddHandler(virtualTreeGetCellValue, value); } remove { Events.RemoveHandler(virtualTreeGetCellValue, value); } }

        [DevExpressXtraTreeListLocalizedDescription("TreeListVirtualTreeSetCellValue")]
        public event VirtualTreeSetCellValueEventHandler VirtualTreeSetCellValue { add { Events.AddHandler(virtualTreeSetCellValue, value); } remove { Events.RemoveHandler(virtualTreeSetCellValue, value); } }

        [DevExpressXtraTreeListLocalizedDescription("TreeListFilterNode")]
        public event FilterNodeEventHandler FilterNode { add { Events.AddHandler(filterNode, value); } remove { Events.RemoveHandler(filterNode, value); } }
    

        [Category("Drag Drop"), DevExpressXtraTreeListLocalizedDescription("TreeListDragObjectDrop")]
        public event DragObjectDropEventHandler DragObjectDrop { add { Events.AddHandler(dragObjectDrop, value); } remove { Events.RemoveHandler(dragObjectDrop, value); } }

        [Category("Drag Drop"), DevExpressXtraTreeListLocalizedDescription("TreeListDragObjectStart")]
        public event DragObjectStartEventHandler DragObjectStart { add { Events.AddHandler(dragObjectStart, value); } remove { Events.RemoveHandler(dragObjectStart, value); } }

        [Category("Drag Drop"), DevExpressXtraTreeListLocalizedDescription("TreeListDragObjectOver")]
        public event DragObjectOverEventHandler DragObjectOver { add { Events.AddHandler(dragObjectOver, value); } remove { Events.RemoveHandler(dragObjectOver, value); } }

        /// <summary>
        /// Fires when displaying filter value.
        /// </summary>
        [Category("Behavior"), DevExpressXtraTreeListLocalizedDescription("TreeListCustomFilterDisplayText")]
        public event DevExpress.XtraEditors.Controls.ConvertEditValueEventHandler CustomFilterDisplayText { add { Events.AddHandler(customFilterDisplayText, value); } remove { Events.RemoveHandler(customFilterDisplayText, value); } }

        [Category("Behavior"), DevExpressXtraTreeListLocalizedDescription("TreeListFilterEditorCreated")]
        public event FilterControlEventHandler FilterEditorCreated { add { Events.AddHandler(filterEditorCreated, value); } remove { Events.RemoveHandler(filterEditorCreated, value); } }

        [Category("Behavior"), DevExpressXtraTreeListLocalizedDescription("TreeListColumnFilterChanged")]
        public event System.EventHandler ColumnFilterChanged { add { Events.AddHandler(columnFilterChanged, value); } remove { Events.RemoveHandler(columnFilterChanged, value); } }

        [Category("Behavior"), DevExpressXtraTreeListLocalizedDescription("TreeListShowFilterPopupListBox")]
        public event FilterPopupListBoxEventHandler ShowFilterPopupListBox { add { Events.AddHandler(showFilterPopupListBox, value); } remove { Events.RemoveHandler(showFilterPopupListBox, value); } }

        [Category("Behavior"), DevExpressXtraTreeListLocalizedDescription("TreeListShowFilterPopupDate")]
        public event FilterPopupDateEventHandler ShowFilterPopupDate { add { Events.AddHandler(showFilterPopupDate, value); } remove { Events.RemoveHandler(showFilterPopupDate, value); } }

        [Category("Behavior"), DevExpressXtraTreeListLocalizedDescription("TreeListShowFilterPopupCheckedListBox")]
        public event FilterPopupCheckedListBoxEventHandler ShowFilterPopupCheckedListBox { add { Events.AddHandler(showFilterPopupCheckedListBox, value); } remove { Events.RemoveHandler(showFilterPopupCheckedListBox, value); } }
        #endregion
        
        #region fields
        Point contextMenuPoint = DragWindow.InvisiblePoint;
        bool useDisabledStatePainterCore = true;
        Point touchStart = Point.Empty, touchOverpan = Point.Empty;
        #endregion

        /// <summary>
        /// Chains to the protected constructor first, so every object is fully built before the
        /// license checks run. A failed licHelper check only shows the products dialog, while
        /// LicenseManager.Validate throws a LicenseException when no valid license can be granted.
        /// </summary>
        public TreeList() : this(null) {
            if(!licHelper.Validate())
                DevExpress.Utils.About.AboutProductsEx.ShowStatic(typeof(TreeList));
            System.ComponentModel.LicenseManager.Validate(GetType(), 0);
        }
        
        /// <summary>
        /// Does all the setup without any license check; the argument is never read and exists only
        /// to select this overload. Later steps depend on earlier ones: UpdateElementsLookAndFeel
        /// needs elementsLookAndFeel, the scroll bars take ElementsLookAndFeel as their parent
        /// look-and-feel, and nodesComparer receives SortedColumns.
        /// </summary>
        protected TreeList(object ignore) {
            // Appearances come first and get their Changed handler at once, so later changes to
            // any appearance reach OnAppearanceChanged.
            appearance = CreateAppearances();
            appearance.Changed += new System.EventHandler(OnAppearanceChanged);
            lookAndFeel = new ControlUserLookAndFeel(this);
            lookAndFeel.StyleChanged += new EventHandler(OnLookAndFeel_StyleChanged);
            elementsLookAndFeel = new EmbeddedLookAndFeel();
            UpdateElementsLookAndFeel();
            autoFilterNode = new DevExpress.XtraTreeList.Nodes.TreeListAutoFilterNode(this);
            mruFilters = new TreeListFilterInfoCollection();
            activeFilterEnabled = true;
            painter = CreatePainterCore();
            viewInfo = CreateViewInfo();
            handler = CreateHandler();
            printer = CreatePrinter();
            customizationForm = null;
            navigationHelper = new NavigatableControlHelper();

            // The scroll bars are created after the embedded look-and-feel because they take it as
            // their parent. They are then added as child controls, and their value changes drive
            // OnVScroll and OnHScroll.
            scrollInfo = new ScrollInfo(this);
            scrollInfo.VScroll.ValueChanged += new EventHandler(OnVScroll);
            scrollInfo.HScroll.ValueChanged += new EventHandler(OnHScroll);
            scrollInfo.VScroll.LookAndFeel.ParentLookAndFeel = ElementsLookAndFeel;
            scrollInfo.HScroll.LookAndFeel.ParentLookAndFeel = ElementsLookAndFeel;
            this.Controls.AddRange(new Control[] { scrollInfo.VScroll, scrollInfo.HScroll });
            this.horzScrollVisibility = ScrollVisibility.Auto;
            this.vertScrollVisibility = ScrollVisibility.Auto;

            // Nodes and columns exist before the data layer is created, and the Columns_Changed
            // subscription means any later add or remove in the column collection reaches the
            // control.
            nodes = CreateNodes();
            columns = CreateColumns();
            columns.CollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(Columns_Changed);
            dataSource = null;
            dataMember = string.Empty;
            currencyManager = null;

            data = CreateDataCore();

            // SortedColumns must be assigned before NodesComparer is constructed, because the
            // comparer is handed that same list instance to sort by.
            visibleColumns = new DevExpress.XtraTreeList.ViewInfo.VisibleColumnsList();
            SortedColumns = new DevExpress.XtraTreeList.ViewInfo.VisibleColumnsList();
            nodesComparer = new NodesComparer(this, SortedColumns);
            nodesIterator = CreateNodesIterator();
            selection = new TreeListMultiSelection(this);
            errorInfo = new ErrorInfoEx();
            errorInfo.Changed += new System.EventHandler(OnErrorInfo_Changed);
            cloneInfoList = new CloneInfoCollection();
            // A boxed int 0 matches DefaultValue((Object)0) on RootValue, so the designer treats
            // the initial value as the default. deletingNodeID starts at -1.
            rootValue = 0;
            deletingNodeID = -1;
            pressedColumn = sizedColumn = null;
            pressedNode = null;
            currentSetFocus = null;
            selectImageList = this.stateImageList = this.columnsImageList = null;
            // All eleven lock counters start at zero in one chained assignment.
            this.lockUpdate = this.lockScrollUpdate = this.lockSort = this.lockListChanged = this.lockUpdateDataSource = this.lockUnbound = this.lockReloadNodes = this.lockDelete = this.lockRefresh = this.lockDeserializing = this.lockExpandCollapse = 0;
            this.keyFieldName = defKeyFieldName;
            this.parentFieldName = defParentFieldName;
            this.imageIndexFieldName = defImageIndexFieldName;
            this.previewFieldName = string.Empty;
            this.borderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Default;
            this.showButtonMode = ShowButtonModeEnum.ShowForFocusedCell;
            this.autoHeights = new Hashtable();
            // Each options object gets a Changed subscription except optionsMenu and
            // optionsLayout, which are only created here.
            optionsView = CreateOptionsView();
            optionsView.Changed += new BaseOptionChangedEventHandler(OnOptionsViewChanged);
            optionsBehavior = CreateOptionsBehavior();
            optionsBehavior.Changed += new BaseOptionChangedEventHandler(OnOptionsBehaviorChanged);
            optionsPrint = CreateOptionsPrint();
            optionsPrint.Changed += new BaseOptionChangedEventHandler(OnOptionsPrintChanged);
            optionsSelection = CreateOptionsSelection();
            optionsSelection.Changed += new BaseOptionChangedEventHandler(OnOptionsSelectionChanged);
            optionsMenu = CreateOptionsMenu();
            optionsLayout = CreateOptionsLayout();
            optionsFilter = CreateOptionsFilter();
            optionsFilter.Changed += new BaseOptionChangedEventHandler(OnOptionsFilterChanged);
            
            // ClearInternalSettings runs before the size fields below are assigned, so these
            // explicit values are the ones left in place. Row, column panel, footer and indicator
            // sizes all start at -1.
            ClearInternalSettings();
            this.rowHeight = -1;
            this.columnPanelRowHeight = -1;
            this.footerPanelHeight = -1;
            this.previewLineCount = 1;
            this.customizationRowCount = 7;
            this.indicatorWidth = -1;
            this.rowAsFooterCount = 0;
            this.dragExpandDelay = 1000;
            this.horzScrollStep = 3;
            this.treeLevelWidth = 18;
            this.treeLineStyle = LineStyle.Percent50;
            this.bestFitVisibleOnly = false;
            this.treeListDisposing = false;
            this.mouseIn = false;
            this.blending = null;
            this.customizationFormBounds = Rectangle.Empty;
            // Reads OptionsBehavior.DragNodes, so it depends on optionsBehavior having been
            // created a few lines above; AllowDrop starts out matching that option.
            this.AllowDrop = OptionsBehavior.DragNodes;
            this.dragNodesMode = TreeListDragNodesMode.Default;
            this.incrementalText = "";
            this.fixedLineWidth = 2;
            // Both condition collections report changes to handlers that return early while
            // IsLoading is true, so filling them during initialization triggers no relayout or
            // refilter.
            this.formatConditionsCore = new DevExpress.XtraTreeList.StyleFormatConditions.StyleFormatConditionCollection(this);
            this.filterConditionsCore = new FilterConditionCollection(this);
            this.formatConditionsCore.CollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.OnFormatConditionChanged);
            this.filterConditionsCore.CollectionChanged += new System.ComponentModel.CollectionChangeEventHandler(this.OnFilterCollectionChanged);
            this.BackColor = SystemColors.Control;
            // Control styles are applied last, after every field the paint path may touch has been
            // assigned.
            SetUpControlStyles();
        }

        protected virtual TreeListAppearanceCollection CreateAppearances() {
            return new TreeListAppearanceCollection(this);
        }

        protected virtual DevExpress.XtraTreeList.Nodes.TreeListNodes CreateNodes() { return new DevExpress.XtraTreeList.Nodes.TreeListNodes(this); }


        #region ISupportLookAndFeel
        bool ISupportLookAndFeel.IgnoreChildren { get { return false; } }

        #endregion
        /// <summary>
        /// UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer makes the control draw
        /// everything itself into an off-screen buffer and skip separate background erasing, which
        /// avoids flicker. SupportsTransparentBackColor lets BackColor have alpha below 255, and
        /// UserMouse means the control does its own mouse handling.
        /// </summary>
        void SetUpControlStyles() { 
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | 
                ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
                ControlStyles.UserMouse, true);
        }

        /// <summary>
        /// Creates the GestureHelper lazily on the first message of any kind. Every message is
        /// offered to BaseSender before anything else, and the editor may be opened before the
        /// gesture helper sees the message. When the gesture helper handles a message, both base
        /// processing and the Coded UI hook are skipped for it.
        /// </summary>
        protected override void WndProc(ref Message m) {
            if(touchHelper == null)
                touchHelper = new GestureHelper(this);
            // SaveMessage returns the value to keep, so lastKeyboardMessage is replaced on every
            // message, not only on keyboard ones.
            lastKeyboardMessage = DevExpress.XtraEditors.Senders.BaseSender.SaveMessage(ref m, lastKeyboardMessage);
            if (DevExpress.XtraEditors.Senders.BaseSender.RequireShowEditor(ref m)) {
                ShowEditor();
            }
            if (touchHelper.WndProc(ref m)) return;
            base.WndProc (ref m);
            DevExpress.XtraTreeList.CodedUISupport.CodedUIMessagesHandler.ProcessCodedUIMessage(ref m, this);
        }
        #region Serialization
        /// <summary>
        /// While loading, changes are ignored; otherwise the layout is rebuilt and FireChanged is
        /// raised, in that order, for each add, remove or refresh in the collection.
        /// </summary>
        protected virtual void OnFormatConditionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e) {
            if(IsLoading) return;
            LayoutChanged();
            FireChanged();
        }
        #endregion
        
        /// <summary>
        /// A change to the filter conditions refilters nodes at once, unless the control is still
        /// loading.
        /// </summary>
        protected virtual void OnFilterCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e) {
            if(IsLoading) return;
            FilterNodes();
            FireChanged();
        }

        #region Dispose
        /// <summary>
        /// treeListDisposing is set even when disposing is false or the control is already
        /// disposed. The cleanup block runs only on the first explicit dispose because of the
        /// IsDisposed guard, while base.Dispose is always called. Removing handlers with new
        /// delegate instances works because delegates compare equal by target and method.
        /// </summary>
        protected override void Dispose(bool disposing) {
            this.treeListDisposing = disposing;
            if(disposing && !IsDisposed) {
                DestroyCustomization();
                // The data layer is disposed before CurrencyManager is set to null, and both
                // happen before the options handlers and view objects are released.
                Data.Dispose();
                CurrencyManager = null;
                lookAndFeel.StyleChanged -= new EventHandler(OnLookAndFeel_StyleChanged);
                lookAndFeel.Dispose();
                elementsLookAndFeel.Dispose();
                appearance.Changed -= new EventHandler(OnAppearanceChanged);
                columns.CollectionChanged -= new System.ComponentModel.CollectionChangeEventHandler(Columns_Changed);
                scrollInfo.VScroll.ValueChanged -= new EventHandler(OnVScroll);
                scrollInfo.HScroll.ValueChanged -= new EventHandler(OnHScroll);
                errorInfo.Changed -= new System.EventHandler(OnErrorInfo_Changed);
                errorInfo.ClearErrors();
                cloneInfoList.Clear();
                optionsView.Changed -= new BaseOptionChangedEventHandler(OnOptionsViewChanged);
                optionsBehavior.Changed -= new BaseOptionChangedEventHandler(OnOptionsBehaviorChanged);
                optionsPrint.Changed -= new BaseOptionChangedEventHandler(OnOptionsPrintChanged);
                optionsSelection.Changed -= new BaseOptionChangedEventHandler(OnOptionsSelectionChanged);
                printer.Dispose();
                viewInfo.Dispose();
                painter.Dispose();
                handler.Dispose();
                // Visible columns are cleared before the main column collection, and
                // Columns_Changed was already detached above, so clearing columns here does not
                // call back into the control.
                VisibleColumns.Clear();
                Columns.Clear();
                ClearAutoHeights();
                DestroyDragArrows();
                MRUFilterPopup = null;
                FilterPopup = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region About
        /// <summary>
        /// Displays product information.
        /// </summary>
        public static void About() {
            // Static, so it can be called without creating a control; it shows the About form for
            // this product kind as a registered product.
            DevExpress.Utils.About.AboutForm.Show(typeof(TreeList), DevExpress.Utils.About.ProductKind.XtraTreeList, DevExpress.Utils.About.ProductInfoStage.Registered);
        }
        #endregion
        #region IAccessibleGrid
        /// <summary>
        /// Gets an object implementing the IAccessible interface for the current TreeList.
        /// </summary>
        protected override AccessibleObject GetAccessibilityObjectById(int objectId) {
            // If DXAccessible is null or is not a TreeListControlAccessible, the as-cast yields
            // null and the base Control lookup is used instead. Otherwise the id is resolved by
            // the tree list's own accessible object with a child index of -1.
            Accessibility.TreeListControlAccessible dxa = DXAccessible as Accessibility.TreeListControlAccessible;
            if (dxa == null)
                return base.GetAccessibilityObjectById(objectId);
            return dxa.GetAccessibleObjectById(objectId, -1);
        }
        /// <summary>
        /// Public wrapper around the protected Control.AccessibilityNotifyClients, so objects
        /// outside the control can raise accessibility events on its behalf with the same
        /// arguments.
        /// </summary>
        public virtual void AccessibleNotifyClients(AccessibleEvents accEvent, int objectId, int childId) {
            AccessibilityNotifyClients(accEvent, objectId, childId);
        }
        #endregion

        #region Data & Properties
        #region For Data
        /// <summary>
        /// Gets or sets the data source to be bound to this TreeList.
        /// </summary>
        [DefaultValue(null), DevExpressXtraTreeListLocalizedDescription("TreeListDataSource"), AttributeProvider(typeof(IListSource)), Category("Data")]
        public object DataSource {
            get { return dataSource; }
            set {
                // The comparison uses object reference equality, so assigning the same instance
                // again does nothing and no data-source update happens; only a different object,
                // or null after a non-null value, calls UpdateDataSourceOnChangeDataSource.
                if(DataSource == value) return;
                dataSource = value;
                UpdateDataSourceOnChangeDataSource();
            }
        }

        /// <summary>
        /// Gets or sets the data list that data should be retrieved from.
        /// </summary>
        [DevExpressXtraTreeListLocalizedDescription("TreeListDataMember"), Category("Data"), Editor("System.Windows.Forms.Design.DataMemberListEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor)), Localizable(true)]
        [DefaultValue("")]
        public string DataMember {
            get { return dataMember; }
            set {
                // Null is normalized to an empty string before the comparison. For example,
                // assigning null while DataMember is "" becomes "" == "" and returns without
                // updating the data source.
                if(value == null) value = string.Empty;
                if(DataMember == value) return;
                dataMember = value;
                UpdateDataSourceOnChangeDataSource();
            }
        }

        /// <summary>
        /// Gets or sets the value of the RootValueFieldName key field, that indicates root elements in a data source.
        /// </summary>
        [Editor(typeof(DevExpress.Utils.Editors.UIObjectEditor), typeof(System.Drawing.Design.UITypeEditor)), DefaultValue((Object)0)]
        [DevExpressXtraTreeListLocalizedDescription("TreeListRootValue"), Category("Data"), Localizable(true)]
        [XtraSerializableProperty]
        public object RootValue {
            // The setter only stores the value; it raises no notification and does not reload
            // nodes or relayout here.
            get { return rootValue; }
            set { rootValue = value; }
        }
        #endregion
        #region Images
        /// <summary>
        /// Gets or sets the list of images that is used to display state images of this TreeList.
        /// </summary>
        [DefaultValue(null), Category("Appearance")]
        [TypeConverter(typeof(DevExpress.Utils.Design.ImageCollectionImagesConverter))]
        [DevExpressXtraTreeListLocalizedDescription("TreeListStateImageList")]
        public object StateImageList {
            get { return stateImageList; }
            set {
                // Same pattern in all three image-list setters: a reference comparison, then the
                // view info's RC is marked NeedsRestore before LayoutChanged, so the next layout
                // rebuilds cached drawing data that depends on image sizes.
                if(StateImageList != value) {
                    stateImageList = value;
                    ViewInfo.RC.NeedsRestore = true;
                    LayoutChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the collection of images that are used to display the select images of this tree list control.
        /// </summary>
        [DefaultValue(null), Category("Appearance")]
        [DevExpressXtraTreeListLocalizedDescription("TreeListSelectImageList")]
        [
        TypeConverter(typeof(DevExpress.Utils.Design.ImageCollectionImagesConverter))
        ]
        public object SelectImageList {
            get { return selectImageList; }
            set {
                if(SelectImageList != value) {
                    selectImageList = value;
                    ViewInfo.RC.NeedsRestore = true;
                    LayoutChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the source of images displayed in the column's header for the associated column instance.
        /// </summary>
        [DefaultValue(null), Category("Appearance")]
        [TypeConverter(typeof(DevExpress.Utils.Design.ImageCollectionImagesConverter))]
        [DevExpressXtraTreeListLocalizedDescription("TreeListColumnsImageList")]
        public object ColumnsImageList {
            get { return columnsImageList; }
            set {
                if(ColumnsImageList != value) {
                    columnsImageList = value;
                    ViewInfo.RC.NeedsRestore = true;
                    LayoutChanged();
                }
            }
        }
        /// <summary>
        /// Gets or sets the name of the source data field containing information identifying image associated with the tree node.
        /// </summary>
        [DefaultValue("ImageIndex"), Category("Data"), XtraSerializableProperty()]
        [TypeConverter("DevExpress.XtraTreeList.Design.TypeConverters.FieldNameTypeConverter, DevExpress.XtraTreeList.v12.1.Design")]
        [DevExpressXtraTreeListLocalizedDescription("TreeListImageIndexFieldName")]
        public string ImageIndexFieldName {
            get { return imageIndexFieldName; }
            set {
                // Null becomes an empty string, so null and "" count as the same field name and
                // switching between them does not report a change.
                if(value == null) value = string.Empty;
                if(ImageIndexFieldName != value) {
                    imageIndexFieldName = value;
                    // Passes the enum value that names which service field changed, together with
                    // the new normalized name, so one handler can serve every service-column
                    // property.
                    ServiceColumnChanged(ServiceColumnEnum.ImageIndexFieldName, ImageIndexFieldName);
                }
            }
        }
        #endregion

        #region ServiceColumns
        /// <summary>
        /// Gets or sets the name of the source data field containing unique key (identifier) associated with the tree node.
        /// </summary>
        [DefaultValue("ID"), Category("Data"), XtraSerializableProperty()]
        [TypeConverter("DevExpress.XtraTreeList.Design.TypeConverters.FieldNameTypeConverter, DevExpress.XtraTreeList.v12.1.Design")]
        [DevExpressXtraTreeListLocalizedDescription("TreeListKeyFieldName")]
        public string KeyFieldName {
            get { return keyFieldName; }
            set {
                // Follows the same null-to-empty rule and change check as ImageIndexFieldName. An
                // unchanged name, such as setting "ID" while the field already holds "ID", skips
                // ServiceColumnChanged entirely.
                if(value == null) value = string.Empty;
                if(KeyFieldName != value) {
                    keyFieldName = value;
                    ServiceColumnChanged(ServiceColumnEnum.KeyFieldName, KeyFieldName);
                }
            }
        }
        #endregion
        #endregion
    }
}
