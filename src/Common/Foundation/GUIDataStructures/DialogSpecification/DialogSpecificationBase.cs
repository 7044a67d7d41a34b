/*
 * Supplies default answers for every dialog-specification query, so a subclass must only build the
 * main control and implement Apply. The defaults: no ID, contents, icon or extra buttons, nothing
 * shown in the taskbar, Unknown for the apply and close buttons, resizable in both directions, not
 * minimizable and no help. Applicability registration and help display do nothing. The title comes
 * from the main control's Name.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;
using System.Drawing;

namespace torneTec.Common.Foundation.GUIDataStructures.DialogSpecification
{
	/// <summary>
	/// This class contains implements to provide the minimum of implementation for an IDialogSpecificiation.
	/// Dialogs deriving from this class only need to implement <code>CreateMainControl()</code> and <code>Apply()</code> 
	/// </summary>
	[ComVisible(false)]
	public abstract class DialogSpecificationBase : IDialogSpecification
	{
		#region IDialogSpecification Members

		public abstract Control CreateMainControl(IFunction<string, object> contents);

		public abstract IProblemDesc Apply(Control mainControl);

		public virtual string GetID()
		{
			return null;
		}

		public virtual IFunction<string, object> GetControlContents(Control mainControl)
		{
			return null;
		}

		public virtual bool ShowInTaskbar(Control mainControl)
		{
			return false;
		}

		public virtual string DialogTitle(Control mainControl)
		{
			// The main control must be non-null, or this throws NullReferenceException; a control
			// with an empty Name gives an empty title.
			return mainControl.Name;
		}

		public virtual Icon DialogIcon(Control mainControl)
		{
			return null;
		}

		public virtual FundamentalTypes.Bool3 HasApplyButton(Control mainControl)
		{
			// Unknown answers neither yes nor no, unlike the plain bool queries here, which commit
			// to a value.
			return FundamentalTypes.Bool3.Unknown;
		}

		public virtual FundamentalTypes.Bool3 HasCloseButton(Control mainControl)
		{
			return FundamentalTypes.Bool3.Unknown;
		}

		public virtual IEnumerable<Control> CreateAdditionalButtons(Control mainControl)
		{
			// Returns null rather than an empty sequence, so callers of this default must handle
			// null.
			return null;
		}

		public virtual bool IsResizableX(Control mainControl)
		{
			return true;
		}

		public virtual bool IsResizableY(Control mainControl)
		{
			return true;
		}

		public virtual bool IsMinimizable(Control mainControl)
		{
			return false;
		}

		/// <summary>
		/// A no-op, so the callback passed in is never stored and never invoked by this base
		/// implementation.
		/// </summary>
		public virtual void RegisterForApplicabilityChanged(Control mainControl, VoidFunctor<bool> f)
		{
		}

		public virtual void UnregisterForApplicabilityChanged(Control mainControl, VoidFunctor<bool> f)
		{
		}

		public virtual bool GetHasHelp(Control mainControl)
		{
			return false;
		}

		public virtual void ShowHelp(Control mainControl)
		{
		}
		#endregion
	}

}
