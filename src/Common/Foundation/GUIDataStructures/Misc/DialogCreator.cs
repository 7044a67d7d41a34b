/*
 * Builds a dialog form around a main control supplied by an IDialogSpecification. The constructor
 * asks the specification for the main control, seeded with contents previously stored under the
 * specification's ID, then sets icon, title and resize flags and creates the additional, default
 * and optional help buttons. OnLoad removes or hides buttons as the specification asks, sizes the
 * form to fit the main control and button row, and records the minimum size that WndProc enforces
 * while the user drags a border. OK and Apply run the specification's Apply under a busy cursor
 * and, on success, store contents and location either in static dictionaries shared by all
 * instances or through functors installed by the static setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
    /// <summary>
    /// DialogCreator creates a combination of the the dialog's main control merged with the default controls
    /// of a torneTec standard dialog.
    /// </summary>
    internal class DialogCreator : Form
    {
        /// <summary>
        /// May be null; then InitializeControls returns early, and OnLoad, WndProc and OnClosed
        /// skip their specification-dependent work.
        /// </summary>
        private IDialogSpecification dialogSpecification;
        /// <summary>
        /// Kept in a field so that OnClosed unregisters the very delegate instance that
        /// InitializeControls registered.
        /// </summary>
        private VoidFunctor<bool> applicabilityChangedFunctor;
        /// <summary>
        /// Filled in the order additional buttons, OK, Cancel, Apply, then Help; OnLoad reverses it
        /// so that index 0 is laid out at the far right.
        /// </summary>
        private List<Control> buttonsList;
        private Control mainControl;
        /// <summary>
        /// Cached results of IsResizableX/IsResizableY, read by WndProc on every sizing message.
        /// </summary>
        private bool isResizableX;
        private bool isResizableY;
        /// <summary>
        /// Set in OnLoad and zero before it; WndProc uses them as the lower bounds for the window
        /// size.
        /// </summary>
        private int minimumWidth;
        private int minimumHeight;
        private Button buttonOk;
        private Button buttonCancel;
        private Button buttonApply;
        private Button buttonHelp;
        /// <summary>
        /// Windows message sent while a window border is being dragged; its LParam points to a RECT
        /// holding the proposed window bounds.
        /// </summary>
        private const int WM_SIZING = 0x0214;
        /// <summary>
        /// Pixel gap between buttons, between the button row and the main control, and at the top
        /// of the main control.
        /// </summary>
        private const int minimumGap = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogCreator"/> class.
        /// </summary>
        /// <param name="dS">The dialog specification.</param>
        public DialogCreator(IDialogSpecification dS)
        {
            this.dialogSpecification = dS;
            this.InitializeControls();
        }

        private void InitializeControls()
        {
            if (dialogSpecification == null)
            {
                return;
            }
            // Previous contents are looked up by the specification's ID, so a reopened dialog with
            // the same ID starts from what was last applied; null when the ID is null.
            this.mainControl = dialogSpecification.CreateMainControl(this.GetPreviousControlContents());
            this.Controls.Add(this.mainControl);
            ShowInTaskbar = dialogSpecification.ShowInTaskbar(this.mainControl);
            this.SetDialogIcon();
            this.SetDialogTitle();
            this.isResizableX = dialogSpecification.IsResizableX(this.mainControl);
            this.isResizableY = dialogSpecification.IsResizableY(this.mainControl);
            this.SetMaximizeMinimizeButtons();
            // Buttons must exist before the next two lines, so that Enter triggers OK and Escape
            // triggers Cancel.
            this.CreateAndAddButtons(mainControl);
            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.applicabilityChangedFunctor = new VoidFunctor<bool>(this.ApplicabilityChanged);
            // From here on the specification can enable or disable OK and Apply through
            // ApplicabilityChanged.
            dialogSpecification.RegisterForApplicabilityChanged(this.mainControl, this.applicabilityChangedFunctor);
        }

        private void CreateAndAddButtons(Control mainControl)
       {
            // Created before the helpers run, because they append to it only when it is non-null.
            this.buttonsList = new List<Control>();
            this.CreateAndAddAdditionalButtons(mainControl);
            this.CreateAndAddDefaultButtons(mainControl);

            if (this.dialogSpecification.GetHasHelp(mainControl))
            {
                // F1 (HelpRequested) is routed to the same handler as the Help button.
                this.HelpRequested += (a, b) =>
                {
                    this.ButtonHelpClick(this, null);
                };
                // Help is appended last, so after the reversal in OnLoad it sits at index 0, the
                // rightmost position.
                this.buttonHelp = DialogCreator.CreateButton("Help", this.ButtonHelpClick, "HelpButton");
                this.buttonsList.Add(this.buttonHelp);
                this.Controls.Add(this.buttonHelp);
                // Bottom-right anchoring keeps buttons in the lower right corner when the form is
                // resized.
                this.buttonHelp.Anchor = (AnchorStyles)((int)AnchorStyles.Bottom | (int)AnchorStyles.Right);
            }
        }

        private void CreateAndAddDefaultButtons(Control mainControl)
        {
            List<Control> defaultButtons = new List<Control>();
            // Each click handler closes over mainControl, so it acts on the control this dialog
            // was built with.
            this.buttonOk = DialogCreator.CreateButton("OK", this.GetButtonOKClickFunctor(mainControl), "OKButton");
            this.buttonCancel = DialogCreator.CreateButton("Cancel", this.GetButtonCancelClickFunctor(mainControl), "CancelButton");
            this.buttonApply = DialogCreator.CreateButton("Apply", this.GetButtonApplyClickFunctor(mainControl), "ApplyButton");
            // The order OK, Cancel, Apply matters: OnLoad's Apply removal relies on Apply being
            // the first default button after the reversal.
            defaultButtons.AddRange(new Control[] { this.buttonOk, this.buttonCancel, this.buttonApply });
            foreach (Control ctrl in defaultButtons)
            {
                this.Controls.Add(ctrl);
                ctrl.Anchor = (AnchorStyles)((int)AnchorStyles.Bottom | (int)AnchorStyles.Right);
            }
            if (this.buttonsList != null)
            {
                this.buttonsList.AddRange(defaultButtons);
            }
        }

        private void CreateAndAddAdditionalButtons(Control mainControl)
        {
            // The result is used only when it really is a List<Control>; any other collection type
            // makes the as-cast yield null and no additional buttons are added.
            List<Control> list = dialogSpecification.CreateAdditionalButtons(mainControl) as List<Control>;
            if (list != null)
            {
                foreach (Control ctrl in list)
                {
                    this.Controls.Add(ctrl);
                    ctrl.Anchor = (AnchorStyles)((int)AnchorStyles.Bottom | (int)AnchorStyles.Right);
                }
                if (this.buttonsList != null)
                {
                    this.buttonsList.AddRange(list);
                }
            }
        }

        /// <summary>
        /// Called by the specification through the registered functor; true enables both OK and
        /// Apply, false disables both.
        /// </summary>
        private void ApplicabilityChanged(bool bEnable)
        {
            this.buttonApply.Enabled = bEnable;
            this.buttonOk.Enabled = bEnable;
        }

        private static Button CreateButton(string text, EventHandler clickHandler, string name)
        {
            Button button = new Button();
            // The "&" prefix makes the first letter the access key, e.g. "OK" becomes "&OK" and
            // responds to Alt+O.
            button.Text = "&" + text;
            button.Name = name;
            if (clickHandler != null)
            {
                button.Click += clickHandler;
            }
            return button;
        }

        /// <summary>
        /// Falls back to DialogHelper.DefaultIcon; the icon is hidden only when both the
        /// specification and the default supply null.
        /// </summary>
        private void SetDialogIcon()
        {
            Icon iconFromIDS = this.dialogSpecification.DialogIcon(this.mainControl);
            if (iconFromIDS == null)
            {
                iconFromIDS = DialogHelper.DefaultIcon;
            }
            this.Icon = iconFromIDS;
            this.ShowIcon = iconFromIDS != null ? true : false;
        }

        /// <summary>
        /// A null title leaves the form's current Text unchanged.
        /// </summary>
        private void SetDialogTitle()
        {
            string testFromIDS = this.dialogSpecification.DialogTitle(this.mainControl);
            if (testFromIDS != null)
            {
                this.Text = testFromIDS;
            }
        }

        /// <summary>
        /// Maximize is offered only when the dialog is resizable in both directions; the minimize
        /// box keeps the Form default unless the specification forbids minimizing.
        /// </summary>
        private void SetMaximizeMinimizeButtons()
        {
            // minimize is supported for all windows by default,
            // but one can switch off both, minimize and restore
            if (dialogSpecification.IsResizableX(this.mainControl) && dialogSpecification.IsResizableY(this.mainControl))
            {
                this.MaximizeBox = true;
            }
            else
            {
                this.MaximizeBox = false;
            }
            if (!dialogSpecification.IsMinimizable(this.mainControl))
            {
                this.MinimizeBox = false;
            }
        }

        /// <summary>
        /// The busy cursor is restored when the using block ends, whether Apply returns or throws;
        /// callers check Success on the returned problem description.
        /// </summary>
        private IProblemDesc Apply()
        {
            using (DialogHelper.GetBusyDisplay(this.mainControl))
            {
                return dialogSpecification.Apply(this.mainControl);
            }
        }

        //----------------------------------------------
        #region Dialog Location Persistency
        // the functions are static, so that changes of the location/size memory are reflected automatically in all
        // DialogCreators and especially those that are started later.
        private static ExtendedDictionary<string, Tuple<Point, Size>> dialogLocationsDict =
                                                        new ExtendedDictionary<string, Tuple<Point, Size>>();

        /// <summary>
        /// Sets the dialog location functors. In particular applications, where dialogs can be closed after usage of the
        /// application, these should be customized accordingly.
        /// </summary>
        /// <param name="storeFunctor">The store functor.</param>
        /// <param name="retrieveFunctor">The retrieve functor.</param>
        public static void SetDialogLocationFunctors(VoidFunctor<string, Tuple<Point, Size>> storeFunctor,
                                                     Functor<string, Tuple<Point, Size>> retrieveFunctor)
        {
            // An installed functor takes the place of the static dictionary; passing null makes
            // the store and retrieve paths fall back to the dictionary again.
            dialogLocationStoreFunctor = storeFunctor;
            dialogLocationRetrieveFunctor = retrieveFunctor;
        }

        private static VoidFunctor<string, Tuple<Point, Size>> dialogLocationStoreFunctor;
        private static Functor<string, Tuple<Point, Size>> dialogLocationRetrieveFunctor;
        private static VoidFunctor<string, IFunction<string, object>> dialogContentsStoreFunctor;
        private static Functor<string, IFunction<string, object>> dialogContentsRetrieveFunctor;
        private static ExtendedDictionary<string, IFunction<string, object>> dialogContentsDict =
                                                        new ExtendedDictionary<string, IFunction<string, object>>();

        /// <summary>
        /// Sets the dialog contents functors. In particular applications, where all dialogs should have a certain
        /// behaviour (in terms of different functionality than standard), these should be customized accordingly.
        /// </summary>
        /// <param name="storeFunctor">The store functor.</param>
        /// <param name="retrieveFunctor">The retrieve functor.</param>
        public static void SetDialogContentsFunctors(VoidFunctor<string, IFunction<string, object>> storeFunctor,
                                                     Functor<string, IFunction<string, object>> retrieveFunctor)
        {
            dialogContentsStoreFunctor = storeFunctor;
            dialogContentsRetrieveFunctor = retrieveFunctor;
        }

        /// <summary>
        /// Stores the dialog location and size in the static data structures.
        /// </summary>
        /// <param name="mainControl">The main control.</param>
        private void StoreDialogLocation(Control mainControl)
        {
            // Without an ID nothing is stored; the same guard appears in the other store and
            // retrieve methods.
            string id = dialogSpecification.GetID();
            if (id == null)
            {
                return;
            }
            // Location and Size are the outer bounds of the whole form, including border and title
            // bar.
            Point location = this.Location;
            Size size = this.Size;
            Tuple<Point, Size> locationData = Tuple.Create(location, size);

            // The static functor is read into a local once, so the null check and the call see the
            // same value.
            VoidFunctor<string, Tuple<Point, Size>> vf = DialogCreator.dialogLocationStoreFunctor;
            if (vf != null)
            {
                vf(id, locationData);
            }
            else
            {
                // Overwrites any earlier entry for the same ID, so only the latest location is
                // kept.
                DialogCreator.dialogLocationsDict[id] = locationData;
            }
        }

        private void StoreDialogContents(Control mainControl)
        {
            string id = dialogSpecification.GetID();
            if (id == null)
            {
                return;
            }
            // Only called after a successful Apply, so the stored contents reflect applied state.
            IFunction<string, object> contents =  dialogSpecification.GetControlContents(mainControl);
            VoidFunctor<string, IFunction<string, object>> vf = DialogCreator.dialogContentsStoreFunctor;
            if (vf != null)
            {
                vf(id, contents);
            }
            else
            {
                DialogCreator.dialogContentsDict[id] = contents;
            }
        }

        /// <summary>
        /// Runs in InitializeControls before the main control exists, because its result is passed
        /// to CreateMainControl.
        /// </summary>
        private IFunction<string, object> GetPreviousControlContents()
        {
            string id = dialogSpecification.GetID();
            if (id == null)
            {
                return null;
            }
            Functor<string, IFunction<string, object>> sf = DialogCreator.dialogContentsRetrieveFunctor;
            if (sf != null)
            {
                return sf(id);
            }
            else
            {
                IFunction<string, object> dialogContentsMemory = DialogCreator.dialogContentsDict[id];
                return dialogContentsMemory;
            }
        }

        /// <summary>
        /// Called at the end of OnLoad, so a stored size overrides the size computed there.
        /// </summary>
        private void RestoreDialogPosition(Control mainControl)
        {
            string id = dialogSpecification.GetID();
            if (id == null)
            {
                return;
            }
            Functor<string, Tuple<Point, Size>> sf = DialogCreator.dialogLocationRetrieveFunctor;
            Tuple<Point, Size> positionData;
            if (sf != null)
            {
                positionData = sf(id);
            }
            else
            {
                positionData = DialogCreator.dialogLocationsDict[id];
            }
            if (positionData == null)
            {
                return;
            }
            // The stored location is reused only if the whole rectangle fits in one screen's
            // working area; e.g. (1900,100) with size 400x300 on a single 1920-wide area ends at x
            // 2300 and is rejected, so Windows chooses the location and only the size is restored.
            if (this.IsOnScreen(positionData))
            {
                this.StartPosition = FormStartPosition.Manual;
                this.Location = positionData.Item1;
                this.Size = positionData.Item2;
            }
            else
            {
                this.StartPosition = FormStartPosition.WindowsDefaultLocation;
                this.Size = positionData.Item2;
            }
        }

        /// <summary>
        /// Determines whether the dialog is on screen.
        /// </summary>
        /// <param name="dialogData">The dialog location and size memory.</param>
        /// <returns> true if the dialog is on screen; false otherwise </returns>
        public bool IsOnScreen(Tuple<Point, Size> dialogData)
        {
            // Determine if a specified area is entirely within the working area of a display.
            foreach (Screen screen in Screen.AllScreens)
            {
                // The rectangle is the same on every iteration; only the screen being tested
                // changes.
                Rectangle dialogPlace = new Rectangle(dialogData.Item1, dialogData.Item2);
                if (screen.WorkingArea.Contains(dialogPlace))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
        //-------------
        #region handling Click events

        private EventHandler GetButtonApplyClickFunctor(Control mainControl)
        {
            // On success, Apply stores contents and location and disables Apply and OK, leaving
            // the dialog open until the specification reports applicability again.
            return (object sender, EventArgs eA) =>
                       {
                           if (Apply().Success == true)
                           {
                               this.StoreDialogContents(mainControl);
                               this.StoreDialogLocation(mainControl);
                               this.buttonApply.Enabled = false;
                               this.buttonOk.Enabled = false;
                           }
                       };

        }

        private EventHandler GetButtonCancelClickFunctor(Control mainControl)
        {
            // Cancel stores only the location, so contents changed since the last Apply are not
            // remembered.
            return (object sender, EventArgs eA) =>
                       {
                           this.StoreDialogLocation(mainControl);
                           this.Close();
                       };
        }

        private EventHandler GetButtonOKClickFunctor(Control mainControl)
        {
            // OK closes the form only if Apply succeeds; on failure the dialog stays open with its
            // edits.
            return (object sender, EventArgs eA) =>
                       {
                           if (Apply().Success)
                           {
                               this.StoreDialogContents(mainControl);
                               this.StoreDialogLocation(mainControl);
                               this.Close();
                           }
                       };
        }

        private void ButtonHelpClick(object sender, EventArgs e)
        {
            dialogSpecification.ShowHelp(this.mainControl);
        }
        #endregion
        //-------------
        #region overriding WndProc, OnClosed and OnLoad
        /// <summary>
        /// Overriding OnClosed to detach the event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(EventArgs e)
        {
            // Unregisters with the same delegate instance stored at construction.
            if (this.dialogSpecification != null)
            {
                this.dialogSpecification.UnregisterForApplicabilityChanged(this.mainControl,
                                                                          this.applicabilityChangedFunctor);
            }
            base.OnClosed(e);
        }
        /// <summary>
        /// Overriding WndProc to react properly when the underlaying maincontrol is not resizable
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The proposed rectangle is changed in place through LParam before base.WndProc passes
            // the message on.
            if (WM_SIZING == m.Msg && dialogSpecification != null)
            {
                RECT rct = (RECT)Marshal.PtrToStructure(m.LParam, typeof(RECT));

                // Not vertically resizable: top stays where it is and height is pinned to
                // minimumHeight.
                if (isResizableY == false)
                {
                    rct.Top = this.Top;
                    rct.Bottom = rct.Top + this.minimumHeight;
                    Marshal.StructureToPtr(rct, m.LParam, true);
                }
                else
                {
                    // Which edge moved decides which one is corrected; e.g. minimumHeight 300, Top
                    // 100, proposed 100..350 is 250 high with an unchanged top, so Bottom becomes
                    // 400.
                    if (this.minimumHeight > (rct.Bottom - rct.Top))
                    {
                        if (rct.Top == this.Top)
                        {
                            rct.Bottom = rct.Top + this.minimumHeight;
                        }
                        else
                        {
                            rct.Top = rct.Bottom - this.minimumHeight;
                        }
                        Marshal.StructureToPtr(rct, m.LParam, true);
                    }

                }
                // Not horizontally resizable: left stays put and the width is pinned to the
                // current Width rather than minimumWidth.
                if (isResizableX == false)
                {
                    rct.Left = this.Left;
                    rct.Right = rct.Left + this.Width;
                    Marshal.StructureToPtr(rct, m.LParam, true);
                }
                else
                {
                    if (this.minimumWidth > (rct.Right - rct.Left))
                    {
                        if (rct.Left == this.Left)
                        {
                            rct.Right = rct.Left + this.minimumWidth;
                        }
                        else
                        {
                            rct.Left = rct.Right - this.minimumWidth;
                        }
                        Marshal.StructureToPtr(rct, m.LParam, true);
                    }
                }
            }
            // The base handler sees the corrected rectangle.
            base.WndProc(ref m);  
        }
        /// <summary>
        /// Overriding OnLoad to make all buttons visible, when they fit the mainControl
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            if (dialogSpecification == null)
            {
                base.OnLoad(e);
                return;
            }
            // The global wait-cursor flag is saved here and restored when a modal dialog closes,
            // or at the end of this method for a modeless one.
            bool globalCursorState = Application.UseWaitCursor;
            //controls busy cursor during "loading" phase
            Application.UseWaitCursor = false;
            int controlsheight = 0;
            // Starting at 20 leaves 10 pixels on each side of the main control.
            int controlswith = 20;
            if (this.mainControl != null)
            {
                controlswith = controlswith + this.mainControl.Width;
                controlsheight = this.mainControl.Height;
            }
            this.AccessibleRole = AccessibleRole.Dialog;
            // After reversing, e.g. with no help and no additional buttons, the list becomes
            // Apply, Cancel, OK.
            this.buttonsList.Reverse();

            //adapt button list
            Bool3 hasApply = dialogSpecification.HasApplyButton(this.mainControl);

            // Apply is removed when the specification says false, or when the dialog is modal and
            // the answer is not explicitly true; index 1 skips Help, which sits at index 0.
            if ((this.Modal && !hasApply.IsTrue) || hasApply.IsFalse)
            {
                if (this.buttonsList.Count > 0)
                {
                    int index = (this.buttonHelp != null) ? 1 : 0;
                    this.Controls.Remove(this.buttonsList[index]);
                    this.buttonsList.RemoveAt(index);
                }
            }

            // Close-only mode hides OK and takes it out of the list, then makes Cancel the accept
            // button and relabels it; its click handler stays Cancel's, storing location and
            // closing.
            Bool3 onlyClose = dialogSpecification.HasCloseButton(this.mainControl);
            if (onlyClose.IsTrue)
            {
                int index = 0;
                foreach (Control ctrl in this.buttonsList)
                {
                    if (ctrl == this.AcceptButton)
                    {
                        this.buttonsList.RemoveAt(index);
                        ctrl.Visible = false;
                        break;
                    }
                    index++;
                }
                foreach (Control ctrl in this.buttonsList)
                {
                    if (ctrl == (Control)this.CancelButton)
                    {
                        this.AcceptButton = (IButtonControl)ctrl;
                        ctrl.Text = "&Close";
                        break;
                    }
                    index++;
                }

            }
            //fit window size and position controls
            int buttonswidth = this.buttonsList[0].Width * buttonsList.Count;
            // Row width is the count times the first button's width plus one gap more than the
            // count; e.g. three 75-pixel buttons give 225 + 40 = 265.
            buttonswidth = buttonswidth + (buttonsList.Count + 1) * DialogCreator.minimumGap;

            // The client width is whichever is larger, the main control plus margins or the button
            // row.
            if (buttonswidth > controlswith)
            {
                controlswith = buttonswidth;
            }

            // The extra 30 covers 10 above the main control, 10 between it and the buttons and 10
            // below the buttons.
            controlsheight = controlsheight + this.buttonsList[0].Height;
            controlsheight = controlsheight + 30;
            // Adding the difference between outer and client size turns the wanted client size
            // into a window size.
            this.Width = controlswith + this.Width - this.ClientSize.Width;
            this.Height = controlsheight + this.Height - this.ClientSize.Height;

            if (mainControl != null)
            {
                // The main control is centred with 10 pixels each side and anchored on all sides
                // so it grows with the form.
                this.mainControl.Width = controlswith - 20;
                this.mainControl.Location = new Point(this.ClientSize.Width / 2 - this.mainControl.Width / 2,
                                                      minimumGap);
                this.mainControl.Anchor = (AnchorStyles)((int)AnchorStyles.Top | (int)AnchorStyles.Bottom |
                             (int)AnchorStyles.Left | (int)AnchorStyles.Right);
            }

            // The laid-out size becomes the minimum that WndProc enforces.
            this.minimumHeight = this.Height;
            this.minimumWidth = buttonswidth + this.Width - this.ClientSize.Width;

            int buttonhight = DialogCreator.minimumGap;
            if (mainControl != null)
            {
                buttonhight += this.mainControl.Bottom;
            }
            // Buttons are placed right to left; the i-th (from 1) starts at client width minus i
            // times its width and gap, e.g. width 300 and 75-pixel buttons give x 215, 130 and 45.
            int i = 0;
            foreach (Control btn in this.buttonsList)
            {
                i++;
                btn.Location = new Point(this.ClientSize.Width - btn.Width * i - DialogCreator.minimumGap * i,
                                         buttonhight);
            }
            // Load is raised before RestoreDialogPosition, so a stored size replaces the computed
            // one afterwards.
            base.OnLoad(e);
            
            this.RestoreDialogPosition(mainControl);
            // A modal dialog restores the cursor flag only on FormClosed, since the dialog stays
            // up until then.
            if (this.IsModalDialog)
            {
                this.FormClosed += (a, b) => { Application.UseWaitCursor = globalCursorState; };
            }
            else
            {
                Application.UseWaitCursor = globalCursorState;
            }
        }

        /// <summary>
        /// Indicates whether the dialog is created as a modal dialog
        /// </summary>
        public bool IsModalDialog;
        #endregion

        /// <summary>
        /// declaring to marchal the size of the dialog
        /// </summary>
        private struct RECT
        {
            /// <summary>
            /// Field order matches the Win32 RECT layout that PtrToStructure and StructureToPtr
            /// read and write.
            /// </summary>
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }
    }
}
