using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.GUIInterfaces
{
    /// <summary>
    /// Describes one dialog for a generic host form. Everything except GetID, CreateMainControl and
    /// GetControlContents receives the main control that CreateMainControl returned, so that
    /// control has to exist first.
    /// </summary>
    [ComVisible(false)]
    public interface IDialogSpecification
    {
        /// <summary>
        /// Identifies this dialog. The contents it hands on are keyed by strings, so callers can
        /// tell which dialog produced them.
        /// </summary>
        string GetID();

        /// <summary>
        /// Reads the values out of the main control as a string-keyed function, and that function
        /// can feed the next dialog's CreateMainControl.
        /// </summary>
        IFunction<string,object> GetControlContents(Control mainControl);

        /// <summary>
        /// Builds the main control from the contents of the previous dialog. This is where a chain
        /// of dialogs gets data from one step to the next.
        /// </summary>
        Control CreateMainControl(IFunction<string, object> previousDialogContents);
        /// <summary>
        /// called in the constructor after the main control is created for the dialog box. return true if window is to show up as an independent window in the Windows TaskBar.
        /// </summary>
        bool ShowInTaskbar(Control mainControl);
        /// <summary>
        /// called in the constructor after the main control is created. Used for Main Window Title
        /// </summary>
        string DialogTitle(Control mainControl);
        /// <summary>
        /// called in the constructor after the main control is created. Used for the main window icon.
        /// </summary>
        Icon DialogIcon(Control mainControl);
        /// <summary>
        /// called in the constructor after the main control is created. Used to define if the Apply Button is shown in the main window.
        /// </summary>
        Bool3 HasApplyButton(Control mainControl);
        /// <summary>
        /// called in the constructor after the main control is created. Used to define if the Close Button is shown in the main window.
        /// </summary>
        Bool3 HasCloseButton(Control mainControl);
        /// <summary>
        /// called in the constructor after the main control is created. Used to add additional buttons in the main window.
        /// </summary>
        IEnumerable<Control> CreateAdditionalButtons(Control mainControl);
        /// <summary>
        /// called in the constructor after the main control is created. Used to define if the main window can be resized in x direction by user.
        /// </summary>
        bool IsResizableX(Control mainControl);
        /// <summary>
        /// called in the constructor after the main control is created. Used to define if the main window can be resized in y direction by user.
        /// </summary>
        bool IsResizableY(Control mainControl);
        /// <summary>
        /// called in the constructor after the main control is created. Used to define if the main window can be minimized by user.
        /// </summary>
        bool IsMinimizable(Control mainControl);
        /// <summary>
        /// called if the Apply Button is pressed
        /// </summary>
        IProblemDesc Apply(Control mainControl);

        /// <summary>
        /// The functor receives a bool that reports whether Apply can currently run. Whatever
        /// registers here must unregister with the same functor instance, or the callback keeps
        /// firing.
        /// </summary>
        void RegisterForApplicabilityChanged(Control mainControl,VoidFunctor<bool> f);
        void UnregisterForApplicabilityChanged(Control mainControl,VoidFunctor<bool> f);

        /// <summary>
        /// ShowHelp is meaningful only when this returns true.
        /// </summary>
        bool GetHasHelp(Control mainControl);
        void ShowHelp(Control mainControl);
    }
}
