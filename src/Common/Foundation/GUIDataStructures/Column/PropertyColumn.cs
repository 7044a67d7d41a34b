using System;
using System.Collections.Generic;
using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using System.Windows.Forms;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructures.Transaction;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.GUIDataStructures.Column
{
	/// <summary>
	/// Will delegate all calls to Property
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class PropertyColumn<T> : ColumnBase<T>, BasicDataStructureInterfaces.ITransaction
	{
		#region constructor

		/// <summary>
		/// Called by every constructor. A null prop is accepted; the column then reports null
		/// values, no type and no editability, and stores additional information in the base class.
		/// </summary>
		private void Initialize(BasicDataStructureInterfaces.IProperty<T, object> prop)
		{
			this.m_Property = prop;

			// connect and unconnect property to this instance
			if(this.m_Property != null)
			{
				// Subscription to the property's Changed event is left to ChangedWrapper, so the
				// column only listens while something is connected to it. The handler is removed
				// with an equal delegate built the same way.
				this.ChangedWrapper.ConnectFunctor = (a =>
					{
						m_Property.Changed += new VoidFunctor<object,PropertyChangedEventArgs<T,object>>(this.ComputePropertyEvent);
					});
				this.ChangedWrapper.UnConnectFunctor = (a =>
					{
						m_Property.Changed -= new VoidFunctor<object, PropertyChangedEventArgs<T, object>>(this.ComputePropertyEvent);
					});
			}

			// Every column starts in the "Default" dynamic environment, which LocalizeCaption
			// passes on to the localization call.
			this.m_DynEnv = "Default";
		}
		#endregion

		#region instance member

		private BasicDataStructureInterfaces.IProperty<T, object> m_Property;


		/// <summary>
		/// The Property which is wrapped by this PropertyColumn
		/// </summary>
		public BasicDataStructureInterfaces.IProperty<T, object> Property
		{
			get
			{
				return m_Property;
			}
		}
		#endregion

		#region Local Caption
		private string m_LocalCaption;
		private bool m_HasLocalCaption;

		/// <summary>
		/// Set a caption for this column which is independent from the
		/// additional informations of the property
		/// </summary>
		/// <param name="caption"></param>
		public void SetLocalCaption(string caption)
		{
			// Once a local caption is set, the Caption getter and setter never read or write the
			// property's "Caption" again for this column.
			this.m_LocalCaption = caption;
			this.m_HasLocalCaption = true;
		}
		#endregion

		#region Local width
		int m_LocalWidth;
		bool m_HasLocalWidth;

		/// <summary>
		/// Set a width for this column which is independent from the
		/// additional informations of the property
		/// </summary>
		/// <param name="width"></param>
		public void SetLocalWidth(int width)
		{
			// Once a local width is set, the Width getter and setter ignore the property's "Width"
			// information.
			this.m_LocalWidth = width;
			this.m_HasLocalWidth = true;
		}
		#endregion



		#region Force set not editable
		bool m_ForceNotEditable;

		/// <summary>
		/// When true, the column can not be set to a value from a gui, even when the value of the property
		/// can be set
		/// </summary>
		public bool ForceNotEditable
		{
			get
			{
				return m_ForceNotEditable;
			}
			set
			{
				m_ForceNotEditable = value;
			}
		}

		#endregion


		#region Appearance Functor Property
		private BasicDataStructureInterfaces.IProperty<T, BasicDataStructureInterfaces.VoidFunctor<IAppearance>> m_AppearanceFunctorProperty;

		/// <summary>
		/// Overrides the "appearance" additional information
		/// </summary>
		public BasicDataStructureInterfaces.IProperty<T, BasicDataStructureInterfaces.VoidFunctor<IAppearance>> AppearanceFunctorProperty
		{
			get
			{
				return m_AppearanceFunctorProperty;
			}
			set
			{
				// unconnect old
				if (m_AppearanceFunctorProperty != null)
					m_AppearanceFunctorProperty.Changed -= AppearanceChangedEventHandler;

				// The old handler is removed before the field is replaced, so a column never keeps
				// listening to a property it no longer holds.
				m_AppearanceFunctorProperty = value;

				// connect new
				if (m_AppearanceFunctorProperty != null)
					m_AppearanceFunctorProperty.Changed += AppearanceChangedEventHandler;
			}
		}

		/// <summary>
		/// Sets the AppearanceFunctorProperty with a simple wrapper
		/// </summary>
		/// <param name="f"></param>
		public void SetAppearanceFunctorProperty(IFunction<T, VoidFunctor<IAppearance>> f)
		{
			if(f==null)
			{
				this.AppearanceFunctorProperty = null;
				return;
			}

			// create simple property with one getter which wraps f
			var prop = new SimpleProperty<T, VoidFunctor<IAppearance>>();
			// The wrapper only has a getter, so AdjustAppearance applies f while nothing can set
			// appearance values through it.
			prop.SetGetterFunction(new Functor<T, VoidFunctor<IAppearance>>(f.Apply));
			this.AppearanceFunctorProperty = prop;
		}

		/// <summary>
		/// convenienc method
		/// </summary>
		/// <param name="f"></param>
		public void SetAppearanceFunctorProperty(Functor<T, BasicDataStructureInterfaces.VoidFunctor<IAppearance>> f)
		{
			if (f == null)
			{
				this.AppearanceFunctorProperty = null;
				return;
			}

			// create simple property with one getter which wraps f
			var prop = new SimpleProperty<T, BasicDataStructureInterfaces.VoidFunctor<IAppearance>>();
			prop.SetGetterFunction(f);
			this.AppearanceFunctorProperty = prop;
		}

		/// <summary>
		/// convenienc method
		/// </summary>
		/// <param name="f"></param>
		public void SetAppearanceFunctorProperty(BasicDataStructureInterfaces.VoidFunctor<IAppearance> f)
		{
			if (f == null)
			{
				this.AppearanceFunctorProperty = null;
				return;
			}

			// Every row gets the same functor f, whatever its T.
			var g = new Functor<T, VoidFunctor<IAppearance>>(t => f);
			this.SetAppearanceFunctorProperty(g);
		}

		/// <summary>
		/// renders the content of a into the appearance app
		/// overrides the normal appearance behavior
		/// </summary>
		/// <param name="a"></param>
		public void SetAppearanceFunctorProperty(IAppearance a)
		{
			if (a == null)
			{
				this.AppearanceFunctorProperty = null;
				return;
			}

			// Only values that are actually set in a are copied. Empty colors, a null font and a
			// font height of 0 or less leave whatever the target appearance already holds.
			var f = new VoidFunctor<IAppearance>(app =>
			{
				if (!a.BackColor.IsEmpty) app.BackColor = a.BackColor;
				if (!a.BackColor2.IsEmpty) app.BackColor2 = a.BackColor2;
				if (!a.BorderColor.IsEmpty) app.BorderColor = a.BorderColor;
				if (a.Font != null) app.Font = a.Font;
				if (a.FontHeight>0) app.FontHeight = a.FontHeight;
				if (!a.ForeColor.IsEmpty) app.ForeColor = a.ForeColor;
			});

			this.SetAppearanceFunctorProperty(f);
		}


		#endregion Appearance Functor Property

		#region ITransaction

		#region Explicit transaction
		BasicDataStructureInterfaces.ITransaction m_ExplicitTransaction;

		public BasicDataStructureInterfaces.ITransaction ExplicitTransaction
		{
			get
			{
				return this.m_ExplicitTransaction;
			}
			set
			{
				this.m_ExplicitTransaction = value;
			}
		}
		#endregion

		#region Local Transaction
		BasicDataStructureInterfaces.ITransaction m_LocalTransaction;

		/// <summary>
		/// Set a local definition for a transaction. This definition is ignored,
		/// when an explicit transaction is defined for this column
		/// </summary>
		public BasicDataStructureInterfaces.ITransaction LocalTransaction
		{
			get
			{
				return this.m_LocalTransaction;
			}
			set
			{
				this.m_LocalTransaction = value;
				// also reset the cached transaction
				this.createTransactionFunctor = null;
			}
		}
		#endregion

		// the functor which is called when a transaction is created
		// allows to register code which is executed when the transaction is finished
		BasicDataStructureInterfaces.VoidFunctor<BasicDataStructureInterfaces.VoidFunctor> m_RegisterDisposerFunctor;

		public void SetTransactionRegisterDisposerFunctor(BasicDataStructureInterfaces.VoidFunctor<BasicDataStructureInterfaces.VoidFunctor> registerDisposerFunctor)
		{
			this.m_RegisterDisposerFunctor = registerDisposerFunctor;
		}

		BasicDataStructureInterfaces.Functor<IDisposable> createTransactionFunctor;

		public BasicDataStructureInterfaces.Functor<BasicDataStructureInterfaces.IType, BasicDataStructureInterfaces.IType>
			ITypeTransactionFunctor { get; set; }

		BasicDataStructureInterfaces.IType StandardITypeTransactionFunctor(BasicDataStructureInterfaces.IType type)
		{

			if (createTransactionFunctor == null)
			{
				// Built once and reused by every type wrapped afterwards, until LocalTransaction
				// is set again.
				createTransactionFunctor = new Functor<IDisposable>(() => new ReadTransactionScope(this.LocalTransaction));
			}

			return BasicDataStructureInterfaces.ITypeServicePoint.TransactionedTypeForType(type,
				createTransactionFunctor, this.m_RegisterDisposerFunctor);
		}

		public void SetStandardITypeTransactionFunctor()
		{
			// Without this call ITypeTransactionFunctor stays null, and WrapValueType returns
			// types unwrapped.
			this.ITypeTransactionFunctor = StandardITypeTransactionFunctor;
		}

		#endregion ITransaction


		#region DynamicEnvironment helpers
		string m_DynEnv;
		public string DynamicEnvironment
		{
			get
			{
				return m_DynEnv;
			}
			set
			{
				m_DynEnv = value;
			}
		}
		#endregion

		#region localization
		public string LocalizeCaption(object s, IEnumerable<object> args = null)
		{
			// A null args value becomes an empty array, so the localization call never receives
			// null arguments.
			var argsArray = args != null ? args.ToArray() : new object[] { };
			var result = BasicDataStructureInterfaces.Localization.LocalizeTyped(s, "Property", "Foundation.PropertyColumn.Caption", DynamicEnvironment, "Caption", argsArray);
			return result as string;
		}
		#endregion

		#region constructors
		public PropertyColumn(BasicDataStructureInterfaces.IProperty<T, object> prop)
		{
			this.Initialize(prop);
		}

		/// <summary>
		/// simple constructor,
		/// all parameters must be non-null, when a parameter should not be used,
		/// set it to -1 (width) or "" (caption)
		/// </summary>
		/// <param name="f"></param>
		/// <param name="caption"></param>
		/// <param name="width"></param>
		public PropertyColumn(IFunction<T, object> f, string caption, int width)
		{
			// create transient dictionary property from f
			var prop = SimpleProperty<T, object>.CreateWithDictionary();
			prop.GetterFunction = f;
			// An empty caption is still stored. Only a null caption leaves "Caption" unset.
			if (caption != null) prop.SetAdditionalInformation("Caption", caption);
			// A negative width such as -1 leaves "Width" unset, so the Width getter falls back to
			// -1.
			if (width >= 0) prop.SetAdditionalInformation("Width", width);

			// initialize with prop
			this.Initialize(prop);
		}

		/// <summary>
		/// simple constructor,
		/// all parameters must be non-null, when a parameter should not be used,
		/// set it to -1 (width) or "" (caption)
		/// </summary>
		/// <param name="f"></param>
		/// <param name="caption"></param>
		/// <param name="width"></param>
		public PropertyColumn(Functor<T, object> f, string caption, int width) : this(new SimpleFunction<T, object>(f), caption, width) { }

		#endregion constructors

		#region IColumn Members

		public override object AdditionalInformation(string name)
		{
			if (Property == null)
				return null;

			return Property.AdditionalInformation(name);
		}

		public override void SetAdditionalInformation(string name, object v)
		{
			if (Property == null)
			{
				// see IColumn interface specification
				base.SetAdditionalInformation(name, v);
				return;
			}

			Property.SetAdditionalInformation(name, v);
		}

		public override string Caption
		{
			get
			{
				// local switch
				if(m_HasLocalCaption) return this.LocalizeCaption(m_LocalCaption);

				// if there is no local switch, then get the property's caption	
				if (Property == null) return null;
				// "CaptionArgs" must hold an IEnumerable<object> or null. Any other type makes
				// this cast throw.
				return LocalizeCaption(Property.AdditionalInformation("Caption"),
						(IEnumerable<object>)Property.AdditionalInformation("CaptionArgs"));
			}
			set
			{
				// local switch
				if (m_HasLocalCaption)
				{
					m_LocalCaption = value;
					return;
				}


				if (Property != null)
				{
					// not thread safe
					this.Property.SetAdditionalInformation("Caption", value);
				}
			}
		}

		public override int Width
		{
			get
			{
				if(m_HasLocalWidth)
				{
					return this.m_LocalWidth;
				}
				// -1 is the fallback when neither a local width nor a property "Width" exists.
				return FromAdditionalInformation("Width", -1);
			}
			set
			{
				if (m_HasLocalWidth)
				{
					this.m_LocalWidth = value;
					return;
				}

				if (Property != null)
				{
					// not thread safe
					this.Property.SetAdditionalInformation("Width",value);
				}
			}
		}

		/// <summary>
		/// base class override 
		/// </summary>
		public override bool ColumnIsEditable
		{
			get
			{
				// Editability needs all three: not forced read-only, a property present, and a
				// setter present.
				return (!ForceNotEditable) && (Property != null) && (Property.SetterFunction != null);
			}
		}

		public override void AdjustAppearance(IAppearance appearance, T t)
		{
			IProperty<T, VoidFunctor<IAppearance>> aF = this.AppearanceFunctorProperty;
			if(aF==null)
			{
				base.AdjustAppearance(appearance, t);
				return;
			}

			IFunction<T, VoidFunctor<IAppearance>> f = aF.GetterFunction;
			if (f == null) return;

			var app = f.Apply(t);
			if (app == null) return;

			app.Invoke(appearance);
		}

		public override IType WrapValueType(IType type)
		{
			var wrapper = this.ITypeTransactionFunctor;
			if (wrapper == null) return type;
			return wrapper(type);
		}

		public override IType ValueTypeBase(T t)
		{
			// Forcing the column read-only also changes the reported value type to the
			// unchangeable type, whatever the property declares.
			if (ForceNotEditable) return ITypeServicePoint.unchangeableType;
			if (Property == null) return null;

			var typeFunction = Property.ValueTypeFunction;
			if (typeFunction == null) return null;

			return typeFunction.Apply(t);
		}

		public override bool IsEditableBase(T t)
		{
			if (!ColumnIsEditable) return false;

			// An explicit true or false from SettableFunction decides the outcome. An undetermined
			// result falls through to the type check.
			var settable = Property.SettableFunction;
			if (settable != null)
			{
				Bool3 b = settable.Apply(t);
				if (b.IsFalse) return false;
				if (b.IsTrue) return true;
			}

			var typeFunction = Property.ValueTypeFunction;
			if (typeFunction == null) return true;

			var type = typeFunction.Apply(t);
			// Identity is compared against the two shared singleton types, not equality.
			return !ReferenceEquals(type, ITypeServicePoint.unchangeableType)
				&& !ReferenceEquals(type, ITypeServicePoint.emptyType);
		}

		public override object ValueBase(T t)
		{
			if (Property == null) return null;

			var getter = Property.GetterFunction;
			if (getter == null) return null;

			return getter.Apply(t);
		}

		public override IEnumerable<object> Value(IEnumerable<T> eN)
		{
			var getter = Property != null ? Property.GetterFunction : null;
			if (getter == null)
			{
				var result = new List<object>();
				// One null per input item, so callers can pair the results with their rows.
				foreach (T t in eN) result.Add(null);
				return result;
			}

			// The scope closes when this returns. Any lazy evaluation of the returned sequence
			// after that runs outside the read transaction.
			using (new ReadTransactionScope(GetLocalTransaction()))
			{
				return getter.Apply(eN);
			}
		}

		public override IEnumerable<bool> SetValues(IEnumerable<Pair<T, object>> eN)
		{
			if (Property == null)
			{
				// Every pair yields false when there is no property to write to.
				return new FunctorApplyEnumerable<Pair<T, object>, bool>(new Functor<Pair<T, object>, bool>(a => false), eN);
			}

			if (Property.SetterFunction == null)
			{
				return new FunctorApplyEnumerable<Pair<T, object>, bool>(new Functor<Pair<T, object>, bool>(a => false), eN);
			}
			return base.SetValues(eN);
		}


		public override bool SetValueBase(T t, object v)
		{
			if (Property == null) return false;
			var sF = Property.SetterFunction;
			if (sF == null) return false;
			return sF.Apply(new Pair<T, object>(t, v));
		}

		public override double RateSetValue(T t, object v)
		{
			if (!this.IsEditable(t))
			{
            	return 0.0d; // not editable
			}

			// get the type
			var type = ValueType(t);
			if (type != null)
			{
				// check if v already has the right type
				if (type.IsValue(v)) return 1.0d;
				// if not: check if this value can be converted to the right type
				if (type.FromArbitraryValue(ref v)) return 1.0d;

				// this parameter cannot be set
				return 0.0d;
			}

			// there is no type -> then we can set everything
			return 1.0d;
		}

		public override bool SetValueFromDataObjectBase(T t, IDataObject dO)
		{
			// see foundation/WorkshopModel coding style document for explanation of the following two lines
			if (Property == null) return false;
			if (Property.SetterFunction == null) return false;

			// get type for t
			var typeForT = Property.ValueTypeFunction;
			IType typeV = null;
			if (typeForT != null) typeV = typeForT.Apply(t);

			// if null, create type of some standard data (string)
			if (typeV == null)
			{
				// With no type known, the raw clipboard data is passed on to SetValue unconverted.
				object v = torneTec.Common.Foundation.GUIInterfaces.CopyPaste.GetDataFromDataObject(dO);
				return SetValue(t, v);
			}
			object o;
			return (typeV.FromValueContainer(dO, out o)
					&& SetValue(t, o));
		}

		public override bool CanSetValueFromDataObject(T t, System.Windows.Forms.IDataObject dO)
		{
			// Only a full rating of 1.0 counts as pasteable, not a partial one.
			return this.RateSetValueFromDataObject(t, dO) >= 1.0;
		}


		/// <summary>
		/// RateSetValue
		/// </summary>
		public override double RateSetValueFromDataObject(T t, System.Windows.Forms.IDataObject dO)
		{
			// see foundation/WorkshopModel coding style document for explanation of the following two lines
			if (Property == null) return 0.0;
			if (Property.SetterFunction == null) return 0.0;
			// get type for t
			var typeForT = Property.ValueTypeFunction;
			// No type function, or a null type, means any data is accepted at full rating.
			if (typeForT == null) return 1.0;
			// if null, create type of some standard data (string)
			var typeV = typeForT.Apply(t);
			if (typeV == null) return 1.0;
			return typeV.RateFromValueContainer(dO);
		}

		#endregion


		void AppearanceChangedEventHandler(object obj, EventArgs e)
		{
			// Appearance and property changes both raise the column event with null arguments, so
			// listeners learn only that something changed.
			this.RaiseEvent(null);
		}

		// dispatch event of property to event of PropertyColumn
		public void ComputePropertyEvent(object sender, BasicDataStructureInterfaces.PropertyChangedEventArgs<T,object> eA)
		{
			this.RaiseEvent(null);
		}

		#region transaction
		public override BasicDataStructureInterfaces.ITransaction GetExplicitTransaction()
		{
			var l = this.ExplicitTransaction;
			// The wrapped property itself serves as the transaction when no explicit one is set.
			// This is null once the column is disposed.
			if (l != null) return l;
			else return m_Property;
		}

		public override BasicDataStructureInterfaces.ITransaction GetLocalTransaction()
		{
			var l = this.LocalTransaction;
			if (l != null)
				return l;
			else return base.GetLocalTransaction();
		}
		#endregion

		public override void Dispose()
		{
			base.Dispose();
			// AppearanceFunctorProperty is set through its setter so the Changed handler is
			// unsubscribed as well.
			this.m_Property = null;
			this.AppearanceFunctorProperty = null;
		}
	}
}
