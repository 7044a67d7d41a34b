using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Containers;

namespace torneTec.Common.Foundation.GUIDataStructures.Misc
{
    /// <summary>
    /// Class with helper functions to create a dialog form 
    /// </summary>
    [ComVisible(false)]
    public static class DialogHelper
    {
        private static Icon defaultIcon;
        
        /// <summary>
        /// Shows a wait cursor until the return value is disposed
        /// </summary>
        /// <returns>An IDisposable</returns>
        public static IDisposable ShowWaitCursor()
        {
            // Remember the current cursor so disposing the result puts it back, even when wait
            // cursors are nested.
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            DisposableBase disposable = new DisposableBase();
            disposable.DisposeEvent += (a, b) => { Cursor.Current = oldCursor; };
            return disposable;
        }

        /// <summary>
        /// Gets or sets the default icon.
        /// </summary>
        /// <value>
        /// The default icon.
        /// </value>
        public static Icon DefaultIcon
        {
            get { return DialogHelper.defaultIcon; }
            set { DialogHelper.defaultIcon = value; }
        }

        /// <summary>
        /// Shows a wait cursor until the return value is disposed
        /// </summary>
        /// <param name="ctrl">The control the busy display belongs to</param>
        /// <returns>An IDisposable</returns>
        public static IDisposable GetBusyDisplay(Control ctrl)
        {
            // The control is not used; this behaves exactly like ShowWaitCursor.
            Cursor oldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            DisposableBase disposable = new DisposableBase();
            disposable.DisposeEvent += (a, b) => { Cursor.Current = oldCursor; };
            return disposable;
        }

        /// <summary>
        /// Creates a non modal form that contains the given composite control
        /// </summary>
        /// <param name="ctrl">the control to be put on the dialog</param>
        /// <returns>the created form</returns>
        public static Form CreateForm(Control ctrl)
        {
            Form frm = new Form();
            // The control is added before docking, and Fill makes it take up the whole client area
            // of the new form.
            frm.Controls.Add(ctrl);
            ctrl.Dock = DockStyle.Fill;
            return frm;
        }

        /// <summary>
        /// Sets the dialog location functors. In an application in which all dialogs' locatios should be
        /// handled in a certain fashion (in another AppDomain?), this shoud be set accordingly.
        /// </summary>
        /// <param name="storeFunctor">The store functor.</param>
        /// <param name="retrieveFunctor">The retrieve functor.</param>
        public static void SetDialogLocationFunctors(VoidFunctor<string, Tuple<Point, Size>> storeFunctor, 
                                                     Functor<string, Tuple<Point, Size>> retrieveFunctor)
        {
            DialogCreator.SetDialogLocationFunctors(storeFunctor, retrieveFunctor);
        }

        /// <summary>
        /// Sets the dialog contents functors. In an application in which all dialogs' are dependent on global
        /// status, this should be set accordingly.
        /// </summary>
        /// <param name="storeFunctor">The store functor.</param>
        /// <param name="retrieveFunctor">The retrieve functor.</param>
        public static void SetDialogContentsFunctors(VoidFunctor<string, IFunction<string, object>> storeFunctor,
                                                     Functor<string, IFunction<string, object>> retrieveFunctor)
        {
            DialogCreator.SetDialogContentsFunctors(storeFunctor, retrieveFunctor);
        }

        /// <summary>
        /// Creates a modal dialog that contains the given controls
        /// </summary>
        /// <param name="dS">a dialog specification interface</param>
        /// <returns>the created form</returns>
        public static Form CreateModalDialog(IDialogSpecification dS)
        {
            DialogCreator scd = new DialogCreator(dS);
            // Modality here is only a flag read by OnLoad; the caller still has to show the form
            // with ShowDialog.
            scd.IsModalDialog = true;
            return scd;
        }

        /// <summary>
        /// Creates a non modal dialog that contains the given controls
        /// </summary>
        /// <param name="dS">a dialog specification interface</param>
        /// <returns>the created form</returns>
        public static Form CreateModelessDialog(IDialogSpecification dS)
        {
            DialogCreator scd = new DialogCreator(dS);
            return scd;
        }
    }
}
