using System;
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Function;

namespace torneTec.Common.Foundation.GUIInterfaces
{
	/// <summary>
	/// Allow to create Controls without invoking statically the constructors.
	/// May be useful when many components must be initialized at the same time and connections
	/// must be guaranteed. These procedures are specified as ControlFactoryMethod-Attributes found
	/// via reflection in the scanned assemblies.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class ControlFactory
	{
		/// <summary>
		/// This is a plain static dictionary with no locking, shared by all callers. Keys are
		/// compared case-sensitively.
		/// </summary>
		static IDictionary<string, BasicDataStructureInterfaces.Functor<string, BasicDataStructureInterfaces.IFunction<string, object>, Control, Control>> creatorDict = new Dictionary<string, Functor<string, IFunction<string, object>, Control, Control>>();

		/// <summary>
		/// registers a creator functor for a given ControlType
		/// </summary>
		public static void RegisterCreatorFunctor(string controlType, Functor<string, IFunction<string,object>,Control,Control> creatorFunctor)
		{
			// Registering the same control type again replaces the earlier creator instead of
			// throwing.
			creatorDict[controlType] = creatorFunctor;
		}

		public static Control Create(string controlType, IFunction<string,object> args,Control parentControl)
		{
			Functor<string, IFunction<string, object>, Control, Control> creatorFunctor;
			if (!creatorDict.TryGetValue(controlType, out creatorFunctor))
			{
				// An unregistered type is an error. A null controlType throws from TryGetValue
				// instead.
				throw new Exception("ControlType '" + controlType + "' is not supported by ControlFactory");
			}

			// The creator receives the type name too, so one functor can serve several registered
			// types.
			return creatorFunctor(controlType, args, parentControl);
		}
	}
}
