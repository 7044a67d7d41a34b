/*
 * Drives the WinForms toolkit the way a running program would: forms are shown, buttons are
 * clicked, and protected event raisers are called through reflection, so no real input device is
 * needed. The static constructor runs the basic initialization once, before any fact. Shared
 * helpers find controls by name, simulate a user's pick in a list and optionally capture
 * screenshots. The facts cover item selection, draw items, dialogs, menus and shortcuts, the
 * window manager, view controllers, copy and paste, control selectors, the XML GUI interpreter,
 * asynchronous invocation and configuration loading.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.SimpleInterpreter;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.GUIDataStructures.Controls;
using torneTec.Common.Foundation.GUIDataStructures.ControlSelector;
using torneTec.Common.Foundation.GUIDataStructures.DialogSpecification;
using torneTec.Common.Foundation.GUIDataStructures.DrawItem;
using torneTec.Common.Foundation.GUIDataStructures.GUIConfigurationManager;
using torneTec.Common.Foundation.GUIDataStructures.GUIForest;
using torneTec.Common.Foundation.GUIDataStructures.GUISimpleInterpreter;
using torneTec.Common.Foundation.GUIDataStructures.Menus;
using torneTec.Common.Foundation.GUIDataStructures.Misc;
using torneTec.Common.Foundation.GUIDataStructures.ViewController;
using torneTec.Common.Foundation.GUIInterfaces;
using Xunit;
using WM = torneTec.Common.Foundation.GUIDataStructures.WindowManager.WindowManager;

namespace FoundationGUI.Tests
{
    /// <summary>The WinForms toolkit driven as a program drives it (run under Xvfb).</summary>
    public class ToolkitTests
    {
        /// <summary>
        /// Static, so initialization runs once for the class rather than once per fact.
        /// </summary>
        static ToolkitTests() { Initialization.BasicInitialization(); }

        // Runs a protected WinForms event raiser (OnMouseDown, OnDragDrop, ...) as the message loop would.
        static void Raise(Control c, string method, EventArgs e)
        {
            // The method is matched by name and by the exact runtime type of the argument, so a
            // MouseEventArgs resolves OnMouseDown(MouseEventArgs); if nothing matches, GetMethod
            // gives null and the Invoke call throws.
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });
        }

        /// <summary>
        /// Searches every descendant; Single fails the test if the name is missing or used more
        /// than once.
        /// </summary>
        static T Find<T>(Control root, string name) where T : Control { return (T)root.Controls.Find(name, true).Single(); }

        // A user's click on a list entry: the selection changes, then the list gets the mouse-down.
        static void Pick(ListBox lb, int index)
        {
            lb.SelectedIndex = index;
            // The click point lies 2 pixels inside the left edge of the item rectangle and at its
            // vertical middle, so it lands on the picked entry.
            var r = lb.GetItemRectangle(index);
            Raise(lb, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, r.X + 2, r.Y + r.Height / 2, 0));
        }

        // Screenshots go to FOUNDATION_GUI_SCREENSHOTS when it is set; a screen capture is taken only then.
        static Bitmap Shot(Control c, string name, bool fromScreen = false)
        {
            string dir = Environment.GetEnvironmentVariable("FOUNDATION_GUI_SCREENSHOTS");
            // A screen capture with no output folder is skipped and returns null, which callers
            // absorb with ?.Dispose.
            if (fromScreen && string.IsNullOrEmpty(dir)) return null;
            var bmp = new Bitmap(c.Width, c.Height);
            if (fromScreen)
            {
                // Pumps the message loop 20 times with 20 ms sleeps, about 400 ms in all, so the
                // shown form is painted before the screen is copied.
                for (int i = 0; i < 20; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
                // Copies whatever is on screen at the control's position, so a window lying on top
                // would appear in the image.
                using (var g = Graphics.FromImage(bmp)) g.CopyFromScreen(c.PointToScreen(Point.Empty), Point.Empty, c.Size);
            }
            else
                c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
            // The bitmap is saved only when the folder is set but is returned in either case; the
            // caller disposes it.
            if (!string.IsNullOrEmpty(dir)) bmp.Save(Path.Combine(dir, name), System.Drawing.Imaging.ImageFormat.Png);
            return bmp;
        }

        [Fact]
        public void ItemSelection_PickMoveDeleteAndDrag()
        {
            // A fixed size at the screen origin puts the form at a known spot for the screen
            // capture.
            using (var form = new Form { ClientSize = new Size(460, 260), Text = "ItemSelectionUserCtrl", StartPosition = FormStartPosition.Manual, Location = Point.Empty })
            {
                var sel = new ItemSelectionUserCtrl { Dock = DockStyle.Fill };
                form.Controls.Add(sel);
                form.Show();
                sel.AddItemRangeNotSelectedItems(new object[] { "alpha", "beta", "gamma", "delta", "epsilon" });
                var all = Find<ListBox>(sel, "dsSelectControlAllProperties");
                var chosen = Find<ListBox>(sel, "dsSelectControlSelectedProperties");
                // Picks index 0, then index 1 twice: once alpha has moved, index 1 is gamma, and
                // once gamma has moved, index 1 is delta, so alpha, gamma and delta are added in
                // that order while beta and epsilon stay behind.
                foreach (int i in new[] { 0, 1, 1 }) { Pick(all, i); Find<Button>(sel, "dsAdd").PerformClick(); }
                Assert.Equal(new object[] { "alpha", "gamma", "delta" }, sel.GetSelectedItemsEnumerable());
                Assert.Equal("Up", Find<Button>(sel, "dsUp").Text);

                // Index 2 of the selected list is delta; Up swaps it with gamma.
                Pick(chosen, 2);
                Find<Button>(sel, "dsUp").PerformClick();
                Assert.Equal(new object[] { "alpha", "delta", "gamma" }, sel.GetSelectedItemsEnumerable());
                // Down moves delta back, and the selection follows the moved item to index 2.
                Find<Button>(sel, "dsDown").PerformClick();
                Assert.Equal(2, chosen.SelectedIndex);

                // Drag "epsilon" from the available list onto the selected list.
                var dragged = all.Items[all.Items.Count - 1];
                // The list's non-public nested DragDropObject type is built by reflection from the
                // dragged item and its source list.
                var ddo = Activator.CreateInstance(all.GetType().GetNestedType("DragDropObject", BindingFlags.NonPublic), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { dragged, all }, null);
                // The data format is the full name of the payload type.
                var data = new DataObject(ddo.GetType().FullName, ddo);
                // The drop point is passed as -1,-1; epsilon is appended after the existing
                // entries.
                Raise(chosen, "OnDragDrop", new DragEventArgs(data, 0, -1, -1, DragDropEffects.Move, DragDropEffects.Move));
                Assert.Equal(new object[] { "alpha", "gamma", "delta", "epsilon" }, sel.GetSelectedItemsEnumerable());
                Assert.Equal(new object[] { "beta" }, sel.GetNotSelectedItemsEnumerable());
                Shot(form, "h3-item-selection.png", true)?.Dispose();

                // In remove-only mode, the delete button drops alpha from the selected list.
                sel.SelectionModeForControl = ControlSelectionMode.removeonlyMode;
                Pick(chosen, 0);
                Find<Button>(sel, "dsDeleteItem").PerformClick();
                Assert.Equal(new object[] { "gamma", "delta", "epsilon" }, sel.GetSelectedItemsEnumerable());
            }
        }

        [Fact]
        public void ItemSelection_MovesKeepTheOrderOfTheOthers()
        {
            using (var form = new Form())
            {
                var sel = new ItemSelectionUserCtrl { Dock = DockStyle.Fill };
                form.Controls.Add(sel);
                form.Show();
                // All four items start out selected, so only reordering is tested here.
                sel.AddItemRangeSelectedItems(new object[] { "a", "b", "c", "d" });
                var chosen = Find<ListBox>(sel, "dsSelectControlSelectedProperties");
                Pick(chosen, 0);
                Find<Button>(sel, "dsUp").PerformClick();       // the first item cannot move up
                // Each Down swaps a with its next neighbour: a,b,c,d becomes b,a,c,d and then
                // b,c,a,d, leaving b and c in their order.
                Find<Button>(sel, "dsDown").PerformClick();
                Find<Button>(sel, "dsDown").PerformClick();
                Assert.Equal(new object[] { "b", "c", "a", "d" }, sel.GetSelectedItemsEnumerable());
                Pick(chosen, 3);
                Find<Button>(sel, "dsDown").PerformClick();     // the last item cannot move down
                Assert.Equal(new object[] { "b", "c", "a", "d" }, sel.GetSelectedItemsEnumerable());
            }
        }

        [Fact]
        public void DrawItemControl_DrawsDiagram()
        {
            // Every rectangle gets the same light steel blue fill and black outline, whatever the
            // arguments.
            Functor<IDrawItem<object>, IGraphics, RectangleF, object, Brush> fill = (d, g, r, t) => Brushes.LightSteelBlue;
            Functor<IDrawItem<object>, IGraphics, object, Pen> pen = (d, g, t) => Pens.Black;
            var blockA = new RectangleDrawItem<object>(t => new RectangleF(10, 10, 80, 50)) { BrushFunctor = fill, PenFunctor = pen };
            var blockB = new RectangleDrawItem<object>(t => new RectangleF(150, 60, 80, 50)) { BrushFunctor = fill, PenFunctor = pen };
            // The wire leaves block A's right edge at (90,35), runs across to x 120, down to y 85
            // and into block B's left edge at (150,85).
            var wire = new ConnectionDrawItem<object>(t => new[] { new PointF(90, 35), new PointF(120, 35), new PointF(120, 85), new PointF(150, 85) }) { PenFunctor = pen };
            var label = TextDrawItem<object>.Create(t => new Pair<string, RectangleF>("Block", new RectangleF(15, 25, 70, 20)), null, Brushes.Black, null);
            using (var form = new Form { Text = "DrawItemControl" })
            {
                var ctrl = new DrawItemControl { DrawItem = LayeredDrawItem<object>.Create(new List<IDrawItem<object>> { blockA, blockB, wire, label }) };
                form.Controls.Add(ctrl);
                form.Show();
                // The blocks and the wire span x 10 to 230 and y 10 to 110, a 220 by 100 box.
                Assert.Equal(new Size(220, 100), ctrl.ClientSize);   // the size of the bounding box of all layers
                using (var bmp = Shot(ctrl, "h3-draw-item.png"))
                {
                    // (190,90) lies inside block B, and (120,60) lies on the wire's vertical
                    // segment at x 120. (120,20) lies between the blocks above the wire, where
                    // nothing is filled.
                    Assert.Equal(Color.LightSteelBlue.ToArgb(), bmp.GetPixel(190, 90).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(120, 60).ToArgb());
                    Assert.NotEqual(Color.LightSteelBlue.ToArgb(), bmp.GetPixel(120, 20).ToArgb());
                }
            }
        }

        [Fact]
        public void Dialogs_ModalAndModeless()
        {
            int applied = 0;
            // Every apply raises the applied counter, which counts how often the dialogs below
            // apply.
            var spec = new SimpleDialogSpecification(d => new TextBox { Text = "value" }, (d, c) => { applied++; return new torneTec.Common.Foundation.BasicDataStructures.Misc.SimpleProblemDesc(true); });
            using (var modal = DialogHelper.CreateModalDialog(spec))
            {
                // ShowDialog blocks, so OK is clicked from the Shown event; that click applies
                // once and lets ShowDialog return.
                modal.Shown += (s, e) => Find<Button>(modal, "OKButton").PerformClick();
                modal.ShowDialog();
            }
            Assert.Equal(1, applied);

            var modeless = DialogHelper.CreateModelessDialog(spec);
            modeless.Show();
            Assert.True(modeless.Visible);
            // Apply on the modeless dialog applies without closing it; Cancel then leaves the
            // count unchanged.
            Find<Button>(modeless, "ApplyButton").PerformClick();
            Assert.Equal(2, applied);
            Find<Button>(modeless, "CancelButton").PerformClick();
            Assert.Equal(2, applied);
            // Cancel may either dispose or hide the window; both outcomes are accepted.
            Assert.True(modeless.IsDisposed || !modeless.Visible);
        }

        [Fact]
        public void Menus_EnableDisableAndRun()
        {
            int runs = 0;
            var item = new GeneralMenuItem("Run", "Tests", "Menus") { ShortcutKeys = Keys.Control | Keys.R };
            item.Click += (s, e) => runs++;
            var strip = MenuHelper.CreateContextMenuStrip();
            MenuHelper.AddMenuItem(strip, item);
            var shortCuts = new ShortCutManager();
            // The same item is registered both in the context strip and in the shortcut manager.
            MenuHelper.AddMenuItem(shortCuts, item);
            Assert.Same(item, strip.Items[0]);

            // The matching shortcut runs the item and reports true, while an unregistered key does
            // not; together with the PerformClick below, runs reaches 2.
            Assert.True(shortCuts.Apply(Keys.Control | Keys.R, null, EventArgs.Empty).IsTrue);
            Assert.False(shortCuts.Apply(Keys.Control | Keys.Q, null, EventArgs.Empty).IsTrue);
            item.PerformClick();
            Assert.Equal(2, runs);

            var set = new Set<int>();
            // The enabler re-evaluates its condition when the set changes, so the item is enabled
            // only while the set is empty.
            var enabler = new MenuEnabler(item, () => set.Count == 0);
            enabler.Register(set);
            // Each change is wrapped in a transaction, and the item's state is checked after
            // EndTransaction.
            set.BeginTransaction(false); set.Add(1); set.EndTransaction();
            Assert.False(item.Enabled);
            set.BeginTransaction(false); set.Remove(1); set.EndTransaction();
            Assert.True(item.Enabled);
        }

        [Fact]
        public void Menus_DisabledOrUnlicensedItemIsNotRun()
        {
            int runs = 0;
            var item = new GeneralMenuItem("Run", "Tests", "Menus") { ShortcutKeys = Keys.F5, Enabled = false };
            item.Click += (s, e) => runs++;
            var shortCuts = new ShortCutManager();
            shortCuts.Add(item);
            // A disabled item's shortcut is not run, and the result is unknown rather than true.
            Assert.True(shortCuts.Apply(Keys.F5, null, EventArgs.Empty).IsUnknown);
            // PerformClick on a disabled ToolStripItem raises no Click, so runs stays 0.
            item.PerformClick();
            Assert.Equal(0, runs);

            item.Enabled = true;
            // A license functor that returns false for every item keeps AddMenuItem from adding
            // it. The static functor is reset in finally so later facts are not affected.
            MenuHelper.LicenseAvailableFunctor = tsi => false;
            try
            {
                var strip = MenuHelper.CreateContextMenuStrip();
                MenuHelper.AddMenuItem(strip, item);
                Assert.Equal(0, strip.Items.Count);
            }
            finally { MenuHelper.LicenseAvailableFunctor = null; }
        }

        [Fact]
        public void WindowManager_CreatesAndTracksWindows()
        {
            var wm = new WM(EqualityComparer<object>.Default);
            // The creation functor reads the title through the argument function; below it gets a
            // function that returns Doc1 for any name.
            wm.AddCreateControlFunctor("Editor", args => new Form { Text = (string)args.Apply("Title") });
            // The creator receives the type name, the arguments and the parent, and the label
            // takes the parent passed to Create.
            ControlFactory.RegisterCreatorFunctor("Label", (type, args, parent) => new Label { Parent = parent, Text = type });
            var form = wm.CreateControl("Editor", new torneTec.Common.Foundation.BasicDataStructures.Function.SimpleFunction<string, object>(n => "Doc1"));
            Assert.Equal("Doc1", form.Text);
            var label = ControlFactory.Create("Label", null, form);
            Assert.Same(form, label.Parent);

            wm.AddControl(form);
            wm.AssociateData(form, "doc1.xml");
            Assert.Equal(new Control[] { form }, wm.GetControlsByAssociatedData("doc1.xml"));
            // Disposing the form removes it and its associated data from the manager, so both
            // lists become empty.
            form.Dispose();
            Assert.Empty(wm.GetControls());
            Assert.Empty(wm.GetAssociatedData());
        }

        [Fact]
        public void ViewControllers_EventsReachFunctors()
        {
            var seen = new List<string>();
            var ctrl = new DrawItemControl();
            // Each controller records the original WinForms event args carried by the wrapped
            // event; the control is never shown, because the protected raisers are called
            // directly.
            ctrl.ViewControllerMouse = new SimpleViewControllerMouse { MouseDownFunctor = (s, e) => seen.Add("down " + ((MouseEventArgs)e.OriginalEventArgs).X) };
            ctrl.ViewControllerKey = new SimpleViewControllerKey { KeyDownFunctor = (s, e) => seen.Add("key " + ((KeyEventArgs)e.OriginalEventArgs).KeyCode) };
            ctrl.ViewControllerDragDrop = new SimpleViewControllerDragDrop { DragDropFunctor = (s, e) => seen.Add("drop " + ((DragEventArgs)e.OriginalEventArgs).Data.GetData(typeof(string))) };
            Raise(ctrl, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 7, 8, 0));
            Raise(ctrl, "OnKeyDown", new KeyEventArgs(Keys.Delete));
            Raise(ctrl, "OnDragDrop", new DragEventArgs(new DataObject("payload"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            Assert.Equal(new[] { "down 7", "key Delete", "drop payload" }, seen);
        }

        [Fact]
        public void CopyPaste_CopyThenPasteThroughHelper()
        {
            IOperationResult reported = null;
            IDataObject dO = CopyPaste.GetNewDataObject();
            CopyPaste.AddDataToDataObject(dO, "copied text");
            // The result callback is stored, yet reported is still null after the paste, as
            // asserted below.
            CopyPaste.CopyData(dO, DragDropEffects.Copy, r => reported = r);
            // The copy reaches the system clipboard, and the text is read back from there.
            Assert.Equal("copied text", CopyPaste.GetDataFromClipboard());

            object pasted = null;
            // CanDoOp hands the clipboard data and the allowed effect to the predicate; after a
            // Copy that effect is Copy.
            Assert.True(CopyPaste.CanDoOp((d, eff) => eff == DragDropEffects.Copy));
            CopyPaste.DoOp((d, eff) => { pasted = CopyPaste.GetDataFromDataObject(d); return null; });
            Assert.Equal("copied text", pasted);
            Assert.Null(reported);

            // An empty data object copied with effect None replaces the earlier copy.
            CopyPaste.CopyData(CopyPaste.GetNewDataObject(), DragDropEffects.None, null);
            Assert.False(CopyPaste.CanDoOp((d, eff) => true));   // nothing may be pasted without an allowed effect
        }

        [Fact]
        public void ControlSelectors_EditSetting()
        {
            // store backs the property: the getter reads from it, and the setter writes into it
            // and reports success.
            var store = new Dictionary<string, object> { { "Visible", false }, { "Access", FileAccess.Read } };
            var settings = new SimpleProperty<string, object>();
            settings.SetGetterFunction(n => store.TryGetValue(n, out var v) ? v : null);
            settings.SetSetterFunction(p => { store[p.First] = p.Second; return true; });
            // Every name gets a SimpleType built from the FileAccess TypeConverter, which supplies
            // the three FileAccess values for the combo and menu selectors.
            settings.SetValueTypeFunction(n => new torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.SimpleType(System.ComponentModel.TypeDescriptor.GetConverter(typeof(FileAccess))));
            var size = new SizeF(200, 30);

            var check = (CheckBox)new BoolControlSelector("Visible", null).CreatePreferredControl("Visible", settings, size);
            Assert.False(check.Checked);
            // Checking the box writes true to store["Visible"] through the setter.
            check.Checked = true;
            Assert.Equal(true, store["Visible"]);

            var text = (TextBox)new StringControlSelector(new SizeF(150, 20), "Name", null).CreatePreferredControl("Name", settings, size);
            text.Text = "abc";
            // Character 13 is Enter; after that key press, the typed text is found in the store
            // under Name.
            Raise(text, "OnKeyPress", new KeyPressEventArgs((char)13));
            Assert.Equal("abc", store["Name"]);

            var combo = (ComboBox)new OneOfControlSelector(new SizeF(150, 20), null).CreatePreferredControl("Access", settings, size);
            // FileAccess has Read, Write and ReadWrite, so index 1 is Write.
            Assert.Equal(3, combo.Items.Count);
            combo.SelectedIndex = 1;
            Assert.Equal(FileAccess.Write, store["Access"]);

            var menu = new List<object>();
            var manyOf = new ManyOfControlSelector(new SizeF(150, 60), null);
            Assert.Equal(3, manyOf.NumberOfMenuItems("Access", settings));
            // One menu item is added per FileAccess value; index 2 is ReadWrite, and raising its
            // click stores that value.
            manyOf.AddMenuItem(menu, false, "Access", settings);
            ((GeneralMenuItem)menu[2]).RaiseClickEvent(null, EventArgs.Empty);
            Assert.Equal(FileAccess.ReadWrite, store["Access"]);
        }

        [Fact]
        public void SelectorsDrawItemsAndControlDataFollowTheirInputs()
        {
            var store = new Dictionary<string, object> { { "Visible", false } };
            var settings = new SimpleProperty<string, object>();
            settings.SetGetterFunction(n => store[n]);
            settings.SetSetterFunction(p => { store[p.First] = p.Second; return true; });
            var menu = new List<object>();
            // The bool selector adds exactly one menu item, and clicking it turns Visible from
            // false to true.
            new BoolControlSelector("Visible", null).AddMenuItem(menu, false, "Visible", settings);
            ((GeneralMenuItem)menu.Single()).RaiseClickEvent(null, EventArgs.Empty);
            Assert.Equal(true, store["Visible"]);

            var drawn = new List<float>();
            // The tile draws and finds by the horizontal offset of the current transform, which
            // reveals where each repetition was placed.
            var tile = new SimpleDrawItem<object>
            {
                DrawFunctor = (d, g, t) => { drawn.Add(g.Graphics.Transform.OffsetX); return true; },
                FindFunctor = (d, g, v, r, t) => v.Visit(g.Graphics.Transform.OffsetX)
            };
            var corners = new[] { new PointF(0, 0), new PointF(40, 0), new PointF(40, 40) };
            var handles = new ConnectionHandlesDrawItem<object>(t => corners) { CreateHandleFunctor = (t, p, index, isCorner) => index };
            using (var bmp = new Bitmap(30, 30))
            using (var g = Graphics.FromImage(bmp))
            {
                g.SetClip(new Rectangle(0, 0, 30, 30));
                var graphics = new torneTec.Common.Foundation.GUIDataStructures.IGraphicsImpl.SimpleGraphics(g, Pens.Black, Brushes.Black, SystemFonts.DefaultFont);
                // The offsets seen come out 20 apart, from -15 to 45, reaching past both sides of
                // the 30-pixel clip.
                var tiles = new RepetitionDrawItem<object>(5, 5, 20, 20, tile);
                tiles.Draw(graphics, null);
                var found = new torneTec.Common.Foundation.BasicDataStructures.Visitor.CollectAllVisitor<object>();
                tiles.Find(graphics, found, new RectangleF(0, 0, 30, 30), null);
                // Distinct is applied because only the set of x offsets is checked, not how many
                // tiles share each one.
                Assert.Equal(new[] { -15f, 5, 25, 45 }, drawn.Distinct());
                Assert.Equal(new object[] { -15f, 5f, 25f, 45f }, found.Elements.Distinct());
                g.ResetClip();
                // With the clip removed and MaxElements set to 1, the search in the top-left 2 by
                // 2 area keeps only the first hit, the tile at offset -15.
                var first = new torneTec.Common.Foundation.BasicDataStructures.Visitor.CollectAllVisitor<object> { MaxElements = 1 };
                tiles.Find(graphics, first, new RectangleF(0, 0, 2, 2), null);
                Assert.Equal(-15f, first.Elements.Single());

                var picked = new torneTec.Common.Foundation.BasicDataStructures.Visitor.CollectAllVisitor<object>();
                // A 2 by 2 box around each corner finds that corner's handle. Each handle is its
                // index, so corner order gives 0, 1, 2.
                foreach (var corner in corners) handles.Find(graphics, picked, new RectangleF(corner.X - 1, corner.Y - 1, 2, 2), null);
                Assert.Equal(new object[] { 0, 1, 2 }, picked.Elements);
            }

            using (var box = new TextBox())
            {
                // Data stored under outside is not returned through a function restricted to the
                // names in preSet, which holds only inside.
                AdditionalControlData.SetAdditionalData(box, "outside", 1);
                var preSet = new Set<string>();
                preSet.BeginTransaction(false); preSet.Add("inside"); preSet.EndTransaction();
                Assert.Null(AdditionalControlData.GetAdditionalDataAsFunction(box, preSet).Apply("outside"));
            }
        }

        /// <summary>
        /// Builds a form with a menu strip holding File and a disabled Help item, a named button
        /// and a dark blue label, and creates a save-dialog functor. The last element names the
        /// form, which the sequence returns.
        /// </summary>
        const string FormXml = @"<Sequence>
  <Create VariableName='form'><Construct Type='System.Windows.Forms.Form, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089'/></Create>
  <Property PropertyName='Text'><Variable VariableName='form'/><String>Built from XML</String></Property>
  <Create VariableName='menuStrip'><Construct Type='System.Windows.Forms.MenuStrip, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089'/></Create>
  <AddToMenu Create='List'>
    <Variable Role='Menu' VariableName='menuStrip'/>
    <CreateMenuItem DefaultMenu='false' text='File' staticEnv='XmlForm' dynEnv='Test'/>
    <CreateMenuItem DefaultMenu='false' text='Help' staticEnv='XmlForm' dynEnv='Test' enabled='false'/>
  </AddToMenu>
  <Create VariableName='button'><Construct Type='System.Windows.Forms.Button, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089'/></Create>
  <Property PropertyName='Name'><Variable VariableName='button'/><String>okButton</String></Property>
  <Property PropertyName='Text'><Variable VariableName='button'/><String>Press me</String></Property>
  <Property PropertyName='Location'><Variable VariableName='button'/><Construct Type='System.Drawing.Point, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a'><Int>20</Int><Int>60</Int></Construct></Property>
  <Create VariableName='label'><Construct Type='System.Windows.Forms.Label, System.Windows.Forms, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089'/></Create>
  <Property PropertyName='Text'><Variable VariableName='label'/><String>This form was built by the GUI interpreter.</String></Property>
  <Property PropertyName='AutoSize'><Variable VariableName='label'/><Bool>true</Bool></Property>
  <Property PropertyName='ForeColor'><Variable VariableName='label'/><Color ColorName='DarkBlue'/></Property>
  <Property PropertyName='Location'><Variable VariableName='label'/><Construct Type='System.Drawing.Point, System.Drawing, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a'><Int>20</Int><Int>100</Int></Construct></Property>
  <CallMethod Method='Add'><Property PropertyName='Controls'><Variable VariableName='form'/></Property><Variable VariableName='label'/></CallMethod>
  <CallMethod Method='Add'><Property PropertyName='Controls'><Variable VariableName='form'/></Property><Variable VariableName='button'/></CallMethod>
  <CallMethod Method='Add'><Property PropertyName='Controls'><Variable VariableName='form'/></Property><Variable VariableName='menuStrip'/></CallMethod>
  <Create VariableName='saveDialog'><SaveFileDialog As='Functor' Title='Save'/></Create>
  <Variable VariableName='form'/>
</Sequence>";

        [Fact]
        public void Interpreter_BuildsFormWithControlsAndMenus()
        {
            var sI = new SimpleInterpreter();
            AddCommands.AddBasicCommands(sI);
            AddCommands.AddFileDialogCommands(sI);
            // Interpret returns the form, and variables such as label and saveDialog stay readable
            // on the interpreter afterwards.
            using (var form = (Form)sI.Interpret(new StringReader(FormXml)))
            {
                form.ClientSize = new Size(320, 160);
                form.StartPosition = FormStartPosition.Manual;
                form.Location = Point.Empty;
                form.Show();
                var strip = form.Controls.OfType<MenuStrip>().Single();
                Assert.Equal(2, strip.Items.Count);
                Assert.IsType<GeneralMenuItem>(strip.Items[0]);
                Assert.False(strip.Items[1].Enabled);
                Assert.IsType<Functor<IEnumerable<string>>>(sI.VariableContents("saveDialog"));
                Assert.Equal(Color.DarkBlue, ((Label)sI.VariableContents("label")).ForeColor);

                int clicks = 0;
                // The same interpreter runs the later scripts, so the form variable from the first
                // script is still defined.
                var found = (Button)sI.Interpret(new StringReader("<FindControl Name='okButton'><Variable Role='BaseControl' VariableName='form'/></FindControl>"));
                found.Click += (s, e) => clicks++;
                // ButtonClick clicks the named button under the base control, and the handler
                // attached above counts the click.
                sI.Interpret(new StringReader("<ButtonClick Name='okButton'><Variable Role='BaseControl' VariableName='form'/></ButtonClick>"));
                Assert.Equal(1, clicks);

                // Even with WithTopNodes false, the form is the only top node, and the found
                // button is among its children.
                var forest = (ControlForest<object>)sI.Interpret(new StringReader("<ControlForest WithTopNodes='false'><Variable VariableName='form'/></ControlForest>"));
                Assert.Same(form, forest.TopNodes.Single());
                Assert.Contains(found, forest.Children(form));
                Shot(form, "h3-interpreter-form.png", true)?.Dispose();
            }
        }

        /// <summary>
        /// Selection provider backed by one set, which serves as both the read view and the change
        /// view; the constructor adds all items in a single transaction.
        /// </summary>
        sealed class Selection : ISelectionProvider<string>
        {
            readonly Set<string> set = new Set<string>();
            public Selection(params string[] items) { set.BeginTransaction(false); foreach (var i in items) set.Add(i); set.EndTransaction(); }
            public IReadSet<string> SelectionReadSet => set;
            public IChangeSet<string> SelectionChangeSet => set;
        }

        [Fact]
        public void Interpreter_FindsUnderTheBaseControlAndMenuEntriesWriteTheSelection()
        {
            var sI = new SimpleInterpreter();
            AddCommands.AddBasicCommands(sI);
            var clicked = new List<string>();
            using (var formA = new Form { Name = "FormA" })
            using (var formB = new Form { Name = "FormB" })
            {
                foreach (var form in new[] { formA, formB })
                {
                    var button = new Button { Name = "okButton" };
                    button.Click += (s, e) => clicked.Add(form.Name);
                    form.Controls.Add(button);
                    form.Show();
                }
                // BaseControl '|FormB' picks FormB by its name, so only that form's okButton is
                // clicked although both forms have one.
                sI.InterpretXMLString("<ButtonClick BaseControl='|FormB' Name='okButton'/>");
            }
            Assert.Equal(new[] { "FormB" }, clicked);

            var store = new Dictionary<string, int> { { "x", 0 }, { "y", 0 } };
            var prop = new SimpleProperty<string, int>();
            prop.SetGetterFunction(n => store[n]);
            prop.SetSetterFunction(p => { store[p.First] = p.Second; return true; });
            // Registers a SetToSeven command whose menu item writes 7 through prop for each
            // selected name.
            new SimpleInterpreterGUISelectionCommands<string>(null, sI).AddAddMenuCommand(sI, "SetToSeven", "set to 7", sP => prop, 7);
            // The command takes its selection from the sender variable, here x and y, and both are
            // set to 7 below.
            sI.CreateVariable("sender", new Selection("x", "y"));
            var menu = (List<object>)sI.InterpretXMLString("<SetToSeven/>");
            ((GeneralMenuItem)menu.Single()).RaiseClickEvent(null, EventArgs.Empty);
            Assert.Equal(new[] { 7, 7 }, new[] { store["x"], store["y"] });
        }

        [Fact]
        public void DynamicDelegateInvoker_ReportsFailureOfAsyncCall()
        {
            var done = new System.Threading.ManualResetEvent(false);
            Exception caught = null;
            EventHandler failing = (s, e) => { throw new InvalidOperationException("boom"); };
            // The handler throws during the asynchronous call, and the callback receives the
            // exception and sets the event. WaitOne bounds the wait at 5 seconds, so a lost
            // callback fails the test instead of hanging it.
            DynamicDelegateInvoker.BeginInvoke<EventHandler, InvalidOperationException>(failing, info => { caught = info.Exception; done.Set(); }, this, EventArgs.Empty);
            Assert.True(done.WaitOne(5000));
            Assert.Equal("boom", caught.Message);
        }

        [Fact]
        public void ConfigurationManager_ReadsConfigurationXml()
        {
            // A fresh temporary file name for each run; finally deletes the file even when an
            // assertion fails.
            string file = Path.Combine(Path.GetTempPath(), "h3-gui-config-" + Guid.NewGuid().ToString("N") + ".xml");
            // Stores the constant Settings editor under the name path Editor, Title.
            File.WriteAllText(file, "<Sequence><ConfigurationManagerSetObject Names='Editor,Title'><String Role='Constant'>Settings editor</String></ConfigurationManagerSetObject></Sequence>");
            try
            {
                var cm = SimpleGUIConfigurationManager.Create(null, new[] { new FileInfo(file) });
                Assert.Equal("Settings editor", cm.GetObject(null, "Editor", "Title"));
                // A name path that was never set returns null.
                Assert.Null(cm.GetObject(null, "Editor", "Other"));
            }
            finally { File.Delete(file); }
        }
    }
}
