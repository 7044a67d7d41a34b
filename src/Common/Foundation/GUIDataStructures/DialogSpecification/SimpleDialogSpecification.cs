/*
 * Turns a set of delegates into a dialog specification so a dialog can be described without
 * subclassing. Each overridden query copies its delegate property into a local, returns a fixed
 * fallback when it is null, and otherwise invokes it with this specification and the main control.
 * The Set helpers wrap constants in lambdas that replace the matching delegate. SetHelpInformation
 * derives an ID and a help ID through Localization, and it wires help only if the static
 * ShowHelpForIDFunctor was set beforehand. Creating the main control is the one query with no
 * fallback: if no creation delegate is set, it throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.GUIDataStructures.DialogSpecification
{
	/// <summary>
	/// This class implements a special dialog specification with callback methods for all elements 
	/// </summary>
	[ComVisible(false)]
	public class SimpleDialogSpecification : DialogSpecificationBase
	{
		/// <summary>
		/// Backing store for CreateMainControlWithArgumentsFunctor; both the one-argument and
		/// two-argument creation setters end up here.
		/// </summary>
		Functor<IDialogSpecification, IFunction<string, object>, Control> m_CreateMainControlFunctor;
		Functor<IDialogSpecification, Control, IEnumerable<Control>> m_CreateAdditionalButtonsFunctor;
		Functor<IDialogSpecification, Control, bool> m_IsResizableFunctor;
		Functor<IDialogSpecification, Control, IProblemDesc> m_ApplyFunctor;
		Functor<IDialogSpecification, Control, Bool3> m_HasApplyButtonFunctor;
		Functor<IDialogSpecification, Control, Bool3> m_HasCloseButtonFunctor;
		VoidFunctor<IDialogSpecification, Control, VoidFunctor<bool>> m_RegisterForApplicabilityChangedFunctor;
		VoidFunctor<IDialogSpecification, Control, VoidFunctor<bool>> m_UnregisterForApplicabilityChangedFunctor;
		Functor<IDialogSpecification, Control, bool> m_HasHelpFunctor;
		VoidFunctor<IDialogSpecification, Control> m_ShowHelpFunctor;
		/// <summary>
		/// Read directly by ShowInTaskbar; it defaults to false, matching the base class.
		/// </summary>
		bool m_ShowInTaskbar;

		/// <summary>
		/// Static, so one help handler is shared by all instances; the help lambda built in
		/// SetHelpInformation reads it when help is shown, not when it is wired.
		/// </summary>
		public static VoidFunctor<string> ShowHelpForIDFunctor { get; set; }

		public Functor<string> IDFunctor { get; set; }

		public void SetID(string id)
		{
			// Captures id in a closure and replaces any earlier IDFunctor; passing null makes
			// GetID return null, the same as never setting it.
			IDFunctor = () => id;
		}

		public Functor<Control, IFunction<string, object>> GetControlContentsFunctor { get; set; }

		public VoidFunctor<Control, IFunction<string, object>> SetControlContentsFunctor { get; set; }

		public bool DoShowInTaskbar
		{
			get { return m_ShowInTaskbar; }
			set { m_ShowInTaskbar = value; }
		}

		/// <summary>
		/// Set-only adapter: it wraps the one-argument delegate so that CreateMainControl(contents)
		/// calls value(this) and drops contents; assigning null clears the stored creation
		/// delegate.
		/// </summary>
		public Functor<IDialogSpecification, Control> CreateMainControlFunctor
		{
			set
			{
				if (value == null)
				{
					CreateMainControlWithArgumentsFunctor = null;
					return;
				}
				CreateMainControlWithArgumentsFunctor =
					(IDialogSpecification dialogSpecification, IFunction<string, object> dialogContents) => value(dialogSpecification);
			}
		}

		public Functor<IDialogSpecification, IFunction<string, object>, Control> CreateMainControlWithArgumentsFunctor
		{
			get { return m_CreateMainControlFunctor; }
			set { m_CreateMainControlFunctor = value; }
		}

		public Functor<IDialogSpecification, Control, Bool3> HasApplyButtonFunctor
		{
			get { return m_HasApplyButtonFunctor; }
			set { m_HasApplyButtonFunctor = value; }
		}

		/// <summary>
		/// Overwrites any custom HasApplyButtonFunctor with a constant; SetHasCloseButton and
		/// SetIsResizable work the same way.
		/// </summary>
		public void SetHasApplyButton(Bool3 hasButton)
		{
			HasApplyButtonFunctor = (IDialogSpecification dS, Control c) => hasButton;
		}

		public Functor<IDialogSpecification, Control, Bool3> HasCloseButtonFunctor
		{
			get { return m_HasCloseButtonFunctor; }
			set { m_HasCloseButtonFunctor = value; }
		}

		public void SetHasCloseButton(Bool3 hasButton)
		{
			HasCloseButtonFunctor = (IDialogSpecification dS, Control c) => hasButton;
		}

		public Functor<IDialogSpecification, Control, IEnumerable<Control>> CreateAdditionalButtonsFunctor
		{
			get { return m_CreateAdditionalButtonsFunctor; }
			set { m_CreateAdditionalButtonsFunctor = value; }
		}

		/// <summary>
		/// One delegate answers both IsResizableX and IsResizableY, so through this class both
		/// directions are always equal.
		/// </summary>
		public Functor<IDialogSpecification, Control, bool> IsResizableFunctor
		{
			get { return m_IsResizableFunctor; }
			set { m_IsResizableFunctor = value; }
		}

		public void SetIsResizable(bool b)
		{
			IsResizableFunctor = (IDialogSpecification dS, Control c) => b;
		}

		public Functor<IDialogSpecification, Control, IProblemDesc> ApplyFunctor
		{
			get { return m_ApplyFunctor; }
			set { m_ApplyFunctor = value; }
		}

		public VoidFunctor<IDialogSpecification, Control, VoidFunctor<bool>> RegisterForApplicabilityChangedFunctor
		{
			get { return m_RegisterForApplicabilityChangedFunctor; }
			set { m_RegisterForApplicabilityChangedFunctor = value; }
		}

		public VoidFunctor<IDialogSpecification, Control, VoidFunctor<bool>> UnregisterForApplicabilityChangedFunctor
		{
			get { return m_UnregisterForApplicabilityChangedFunctor; }
			set { m_UnregisterForApplicabilityChangedFunctor = value; }
		}

		public Functor<IDialogSpecification, Control, bool> HasHelpFunctor
		{
			get { return m_HasHelpFunctor; }
			set { m_HasHelpFunctor = value; }
		}

		public VoidFunctor<IDialogSpecification, Control> ShowHelpFunctor
		{
			get { return m_ShowHelpFunctor; }
			set { m_ShowHelpFunctor = value; }
		}

		/// <summary>
		/// The ID is derived only when no IDFunctor is set yet, and a null lookup leaves it unset.
		/// Help is wired only when ShowHelpForIDFunctor is non-null and the help-ID lookup is
		/// non-null; otherwise the existing HasHelp and ShowHelp delegates stay unchanged.
		/// </summary>
		public void SetHelpInformation(string info, string dynEnv)
		{
			if (IDFunctor == null)
			{
				string id = Localization.LocalizeDefault(info, "SimpleDialogSpecificationDialgoID", dynEnv);
				if (id != null)
					SetID(id);
			}
			if (ShowHelpForIDFunctor == null)
				return;
			// The cast throws InvalidCastException if the lookup yields a non-string object.
			string helpID = (string)Localization.Localize(info, "SimpleDialogSpecification", dynEnv, "HelpId");
			if (helpID == null)
				return;
			// Overwrites any earlier help delegates; helpID is captured so every later ShowHelp
			// passes this same string.
			HasHelpFunctor = (IDialogSpecification dS, Control c) => true;
			ShowHelpFunctor = (IDialogSpecification dS, Control c) =>
				{
					ShowHelpForIDFunctor(helpID);
				};
		}

		/// <summary>
		/// The two constructors differ only in the creation delegate's type, so a literal null as
		/// the first argument needs a cast to choose one.
		/// </summary>
		public SimpleDialogSpecification(Functor<IDialogSpecification, Control> createMainControlFunctor, Functor<IDialogSpecification, Control, IProblemDesc> applyFunctor)
		{
			CreateMainControlFunctor = createMainControlFunctor;
			ApplyFunctor = applyFunctor;
		}

		public SimpleDialogSpecification(Functor<IDialogSpecification, IFunction<string, object>, Control> createMainControlWithArgumentFunctor, Functor<IDialogSpecification, Control, IProblemDesc> applyFunctor)
		{
			CreateMainControlWithArgumentsFunctor = createMainControlWithArgumentFunctor;
			ApplyFunctor = applyFunctor;
		}

		#region IDialogSpecification Members

		override public string GetID()
		{
			// Copying the property into a local means the null check and the call see the same
			// delegate.
			Functor<string> f = IDFunctor;
			if (f == null)
				return null;
			return f();
		}

		override public IFunction<string, object> GetControlContents(Control mainControl)
		{
			Functor<Control, IFunction<string, object>> f = GetControlContentsFunctor;
			if (f == null)
				return null;
			return f(mainControl);
		}

		/// <summary>
		/// Ignores mainControl and returns the stored flag.
		/// </summary>
		override public bool ShowInTaskbar(Control mainControl)
		{
			return m_ShowInTaskbar;
		}

		override public System.Windows.Forms.Control CreateMainControl(IFunction<string, object> defaultContents)
		{
			Functor<IDialogSpecification, IFunction<string, object>, System.Windows.Forms.Control> f = CreateMainControlWithArgumentsFunctor;
			// There is no sensible default control, so a missing delegate fails here instead of
			// returning null.
			if (f == null)
				throw new Exception("No functor for creating mainControl of dialog specified");
			return f(this, defaultContents);
		}

		override public Bool3 HasApplyButton(Control mainControl)
		{
			Functor<IDialogSpecification, Control, Bool3> f = HasApplyButtonFunctor;
			if (f != null)
				return f(this, mainControl);
			// Falls back to the base class, which answers Bool3.Unknown.
			return base.HasApplyButton(mainControl);
		}

		override public Bool3 HasCloseButton(Control mainControl)
		{
			Functor<IDialogSpecification, Control, Bool3> f = HasCloseButtonFunctor;
			if (f != null)
				return f(this, mainControl);
			return base.HasCloseButton(mainControl);
		}
		
		override public IEnumerable<Control> CreateAdditionalButtons(Control mainControl)
		{
			Functor<IDialogSpecification, Control, IEnumerable<Control>> f = CreateAdditionalButtonsFunctor;
			if (f == null)
				return null;
			return f(this, mainControl);
		}

		override public bool IsResizableX(Control mainControl)
		{
			Functor<IDialogSpecification, Control, bool> f = IsResizableFunctor;
			// Unset means resizable, the same answer the base class gives.
			if (f == null)
				return true;
			return f(this, mainControl);
		}

		override public bool IsResizableY(Control mainControl)
		{
			Functor<IDialogSpecification, Control, bool> f = IsResizableFunctor;
			if (f == null)
				return true;
			return f(this, mainControl);
		}

		override public IProblemDesc Apply(Control mainControl)
		{
			Functor<IDialogSpecification, Control, IProblemDesc> f = ApplyFunctor;
			if (f == null)
				return new SimpleProblemDesc(true);
			return f(this, mainControl);
		}

		override public void RegisterForApplicabilityChanged(Control mainControl, VoidFunctor<bool> f)
		{
			VoidFunctor<IDialogSpecification, Control, VoidFunctor<bool>> g =
				RegisterForApplicabilityChangedFunctor;
			// With no register delegate, the callback is silently dropped and never fires.
			if (g != null)
				g(this, mainControl, f);
		}

		override public void UnregisterForApplicabilityChanged(Control mainControl, VoidFunctor<bool> f)
		{
			VoidFunctor<IDialogSpecification, Control, VoidFunctor<bool>> g =
				UnregisterForApplicabilityChangedFunctor;
			if (g != null)
				g(this, mainControl, f);
		}

		override public bool GetHasHelp(Control mainControl)
		{
			Functor<IDialogSpecification, Control, bool> f = HasHelpFunctor;
			if (f == null)
				return false;
			return f(this, mainControl);
		}

		override public void ShowHelp(Control mainControl)
		{
			VoidFunctor<IDialogSpecification, Control> f = ShowHelpFunctor;
			if (f == null)
				return;
			f(this, mainControl);
		}
		#endregion
	}

}
