/*
 * Holds one property's access pair, a Functor getter and a VoidFunctor setter over object. Both
 * are stored exactly as given, with no null check, and either can be replaced later through its
 * property.
 */
namespace torneTec.Common.Foundation.CodeGeneration
{
	using System.Runtime.InteropServices;
	using torneTec.Common.Foundation.BasicDataStructureInterfaces;
	using torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen;

	[ComVisible (false)]
	public class PropertyValue : IPropertyValue
	{
		private Functor<object, object> getter;
		private VoidFunctor<object, object> setter;

		public PropertyValue (Functor<object, object> getter, VoidFunctor<object, object> setter)
		{
			this.getter = getter;
			this.setter = setter;
		}

		public Functor<object, object> Getter
		{
			get { return getter; }
			set { getter = value; }
		}

		public VoidFunctor<object, object> Setter
		{
			get { return setter; }
			set { setter = value; }
		}
	}
}
