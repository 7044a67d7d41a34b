using torneTec.Common.Foundation.GUIInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructures.Function;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.GUIDataStructures.Column {
  /// <summary>
  /// This class implements a standard column for Hierarchies (IEnumerators).
  ///
  /// It is driven by a arbitrary Property. Value, Settable, and ValueType
  /// just forward to the methods of the Property. A not set Property is
  /// essentially the same as a ReadOnlyProperty
  ///
  /// There are constructors that allow the ad-hoc definition
  /// of a HierarchyPropertyColumn driven by a IFunction/Functor (interpreted as a Getter for the Property).
  ///
  /// The column is an Appearance Notifier. I.e. all the properties that define an appearance
  /// alternatively provide a Func: T -> Appearance.
  /// All the appearances are collected in one with AdjustAppearance
  /// </summary>
  /// <typeparam name="T"></typeparam>
  [ComVisible(false)]
  public class HierarchyPropertyColumn<T> : HierarchyColumnBase<T>, IColumn<T> {
    #region private members
    private IProperty<IEnumerable<T>,object> m_Property;

    private String m_LocalCaption; private bool m_HasLocalCaption;
    private int m_LocalWidth; private bool m_HasLocalWidth;

    private bool m_ForceNotEditable;


    private IProperty<IEnumerable<T>,VoidFunctor<IAppearance>> m_AppearanceFunctorProperty;


    private ITransaction m_ExplicitTransaction;
    private ITransaction m_LocalTransaction;

    private VoidFunctor<VoidFunctor> m_RegisterDisposerFunctor;


    private Functor<IType,IType> m_ITypeTransactionFunctor;


    private String m_DynEnv;

    /// <summary>
    /// called by constructors to initialize
    /// </summary>
    /// <param name="prop"></param>
    private void Initialize(IProperty<IEnumerable<T>,object> prop) {
      m_Property=prop;
      if (m_Property!=null) {
        // The handlers subscribe and unsubscribe with the same method group, so the Changed event
        // is connected only while the wrapper connects it. These functors are set only when a
        // Property exists. With a null Property the column never forwards Property changes.
        ChangedWrapper.ConnectFunctor=a => m_Property.Changed+=ComputePropertyEvent;
        ChangedWrapper.UnConnectFunctor=a => m_Property.Changed-=ComputePropertyEvent;
      }
      // "Default" is the localization environment until DynamicEnvironment is set. LocalizeCaption
      // passes it on every call.
      m_DynEnv="Default";
    }

    #endregion

    /// <summary>
    /// the Property driving this column
    /// </summary>
    public IProperty<IEnumerable<T>,object> Property {
      get { return m_Property; }
    }

    /// <summary>
    /// sets a local caption that is used instead of the Property's caption
    /// </summary>
    /// <param name="caption"></param>
    public void SetLocalCaption(string caption) {
      m_LocalCaption=caption;
      m_HasLocalCaption=true;
    }

    /// <summary>
    /// sets a local width that is used instead of the Property's width
    /// </summary>
    /// <param name="width"></param>
    public void SetLocalWidth(int width) {
      m_LocalWidth=width;
      m_HasLocalWidth=true;
    }

    #region IColumn internals

    #region implement ITransaction
    /// <summary>
    /// stores the ExplicitTransaction
    /// </summary>
    public ITransaction ExplicitTransaction {
      get { return m_ExplicitTransaction; }
      set { m_ExplicitTransaction=value; }
    }

    /// <summary>
    /// stores the LocalTransaction. createTransactionFunctor is reset to null to trigger its recreation when
    /// needed
    /// </summary>
    public ITransaction LocalTransaction {
      get { return m_LocalTransaction; }
      // Clearing the cached functor makes StandardITypeTransactionFunctor rebuild it. The lambda
      // it builds reads LocalTransaction each time it runs.
      set { m_LocalTransaction=value; createTransactionFunctor=null;}
    }

    public void SetTransactionRegisterDisposerFunctor(VoidFunctor<VoidFunctor> registerDisposerFunctor) {
      m_RegisterDisposerFunctor=registerDisposerFunctor;
      // new createTransactionFunctor is created on demand, as <registerDisposerFunctor> might be added, removed or changed.
    }

    #endregion

    #region IType from Property

    /// <summary>
    /// getter and setter for the m_ITypeTransactionFunctor member. This Functor must be
    /// "wrapped" around the results from Property.ValueTypeFunction in order to
    /// support transactions.
    /// </summary>
    public Functor<IType,IType> ITypeTransactionFunctor {
      get { return m_ITypeTransactionFunctor; }
      set { m_ITypeTransactionFunctor=value; }
    }

    /// <summary>
    /// the "standard" function that transactions a IType.
    /// This function first tries to create a ReadTransaction on the LocalTransaction and uses this
    /// in calls to ITypeServicePoint.TransactionedTypeForType. If no LocalTransaction is set, the this
    /// function might fall back onto the GlobalReadTransaction (see ITypeServicePoint.TransactionedTypeForType).
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    IType StandardITypeTransactionFunctor(IType type) {
      // The functor is built once and reused. It reads LocalTransaction only when invoked, so each
      // read scope uses the current local transaction.
      if (createTransactionFunctor==null) {
        createTransactionFunctor=() => new torneTec.Common.Foundation.BasicDataStructures.Transaction.ReadTransactionScope(LocalTransaction);
      }
      // m_RegisterDisposerFunctor is read on every call, not captured, so a later
      // SetTransactionRegisterDisposerFunctor takes effect without a rebuild.
      return ITypeServicePoint.TransactionedTypeForType(type,createTransactionFunctor,m_RegisterDisposerFunctor);
    }

    /// <summary>
    /// sets m_ITypeTransactionFunctor to the StandardITypeTransactionFunctor
    /// </summary>
    public void SetStandardITypeTransactionFunctor() {
      ITypeTransactionFunctor=StandardITypeTransactionFunctor;
    }
    #endregion
    #endregion

    #region constructors

    /// <summary>
    /// Constructor that caches the Property prop
    /// </summary>
    /// <param name="prop"></param>
    public HierarchyPropertyColumn(IProperty<IEnumerable<T>,object> prop) {
      Initialize(prop);
    }

    /// <summary>
    /// Constructor that creates a SimpleProperty (with dictionary for additional info)
    /// using the given Getter's Value.
    /// If caption!=null, then this column's caption is
    /// initialized from the Appearance Notifier, if width >= 0, then the initial width
    /// is initialized from the same additional information property.
    /// </summary>
    /// <param name="f"></param>
    /// <param name="caption"></param>
    /// <param name="width"></param>
    public HierarchyPropertyColumn(IFunction<IEnumerable<T>,object> f,string caption,int width) {
      // The dictionary-backed property is needed because the Caption and Width keys below are
      // stored as additional information. Caption and Width later read them back by the same key
      // names.
      var prop=SimpleProperty<IEnumerable<T>,object>.CreateWithDictionary();
      prop.GetterFunction=f;
      if (caption!=null) {
        prop.SetAdditionalInformation("Caption",caption);
      }
      // A negative width leaves the "Width" key unset. Width then falls back to -1 through
      // FromAdditionalInformation.
      if (width >= 0) {
        prop.SetAdditionalInformation("Width",width);
      }
      Initialize(prop);
    }

    /// <summary>
    /// This is just for overload resolution
    /// </summary>
    /// <param name="f"></param>
    /// <param name="caption"></param>
    /// <param name="width"></param>
    public HierarchyPropertyColumn(Functor<IEnumerable<T>,object> f,string caption,int width) :
      this(new SimpleFunction<IEnumerable<T>,object>(f),caption,width) {
    }
    #endregion

    #region IColumn adjusting the appearance

    /// <summary>
    /// an IProperty that describes the way the appearance properties are computed
    /// </summary>
    public IProperty<IEnumerable<T>,VoidFunctor<IAppearance>> AppearanceFunctorProperty {
      get { return m_AppearanceFunctorProperty; }
      set {
        // The handler moves from the old property to the new one, so only the current property can
        // raise appearance changes. Setting null detaches it completely.
        if (m_AppearanceFunctorProperty!=null) {
          m_AppearanceFunctorProperty.Changed-=AppearanceChangedEventHandler;
        }
        m_AppearanceFunctorProperty=value;
        if (m_AppearanceFunctorProperty != null) {
          m_AppearanceFunctorProperty.Changed += AppearanceChangedEventHandler;
        }
      }
    }
    /// <summary>
    /// sets the functor property as new AppearanceFunctorProperty
    /// </summary>
    /// <param name="f"></param>
    public void SetAppearanceFunctorProperty(IFunction<IEnumerable<T>,VoidFunctor<IAppearance>> f) {
      if (f==null) {
        AppearanceFunctorProperty=null;
      } else {
        var prop=new SimpleProperty<IEnumerable<T>,VoidFunctor<IAppearance>>();
        prop.SetGetterFunction(f.Apply);
        AppearanceFunctorProperty=prop;
      }
    }
    /// <summary>
    /// sets the functor property as new AppearanceFunctorProperty
    /// </summary>
    /// <param name="f"></param>
    public void SetAppearanceFunctorProperty(Functor<IEnumerable<T>,VoidFunctor<IAppearance>> f) {
      if (f==null) {
        AppearanceFunctorProperty=null;
      } else {
        var prop=new SimpleProperty<IEnumerable<T>,VoidFunctor<IAppearance>>();
        prop.SetGetterFunction(f);
        AppearanceFunctorProperty=prop;
      }
    }
    /// <summary>
    /// sets a new  AppearanceFunctorProperty, whose GetterFunction may depend on an
    /// arbitrary function T -> AppearanceFunctor
    /// </summary>
    /// <param name="f"></param>
    public void SetAppearanceFunctorProperty(VoidFunctor<IAppearance> f) {
      if (f==null) {
        AppearanceFunctorProperty=null;
      } else {
        // The functor ignores the cell path, so every cell gets the same adjustment.
        Functor<IEnumerable<T>,VoidFunctor<IAppearance>> pathToAdjuster=
          new Functor<IEnumerable<T>,VoidFunctor<IAppearance>>(a => f);
        SetAppearanceFunctorProperty(pathToAdjuster);
      }
    }
    /// <summary>
    /// sets a new  AppearanceFunctorProperty, whose GetterFunction may depend on an
    /// arbitrary function T -> AppearanceFunctor
    /// </summary>
    /// <param name="a"></param>
    public void SetAppearanceFunctorProperty(IAppearance a) {
      if (a==null) {
        AppearanceFunctorProperty=null;
      } else {
        VoidFunctor<IAppearance> copySetComponents=app => {
          // Only set components are copied. Empty colors, a null font and a non-positive font
          // height leave the target appearance as it was, so several adjusters can be layered.
          if (!a.BackColor.IsEmpty) { app.BackColor=a.BackColor; }
          if (!a.BackColor2.IsEmpty) { app.BackColor2=a.BackColor2; }
          if (!a.BorderColor.IsEmpty) { app.BorderColor=a.BorderColor; }
          if (a.Font!=null) { app.Font=a.Font; }
          if (a.FontHeight > 0) { app.FontHeight=a.FontHeight; }
          if (!a.ForeColor.IsEmpty) { app.ForeColor=a.ForeColor; }
        };
        SetAppearanceFunctorProperty(copySetComponents);
      }
    }
    /// <summary>
    /// This method "adjusts" <paramref name="appearance"/> such that it can be used to create an
    /// appearance for the cell specified by <paramref name="seq"/>.
    /// </summary>
    /// <param name="appearance"></param>
    /// <param name="seq"></param>
    public override void AdjustAppearance(IAppearance appearance, IEnumerable<T> seq) {
      // Each missing link leaves the appearance unchanged instead of failing: no property, no
      // getter, or a getter that returns null for this cell.
      if (AppearanceFunctorProperty==null) { return; }
      if (AppearanceFunctorProperty.GetterFunction==null) { return; }
      VoidFunctor<IAppearance> f=AppearanceFunctorProperty.GetterFunction.Apply(seq);
      if (f==null) { return; }
      f(appearance); // adjust the appearance right away
    }
    #endregion

    #region IColumn Overrides

    /// <summary>
    /// a function that computes the type of the property's values for [seq].
    /// It is wrapped by ITypeTransactionFunction
    /// </summary>
    /// <param name="seq"></param>
    /// <returns></returns>
    public override IType ValueTypeBase(IEnumerable<T> seq) {
      // ForceNotEditable is checked before the Property, so a forced column reports the
      // unchangeable type even when the Property has a value-type function. It also returns null
      // when there is no Property or no value-type function.
      if (ForceNotEditable) {
        return ITypeServicePoint.unchangeableType;
      }
      return Property?.ValueTypeFunction?.Apply(seq);
    }

    public override bool IsEditableBase(IEnumerable<T> seq) {
      // ColumnIsEditable already checks that Property and its setter are non-null, so the Property
      // dereferences below cannot meet a null Property.
      if (!ColumnIsEditable) { return false; }
      var settableFunctor=Property.SettableFunction;
      if (settableFunctor!=null) {
        // A definite answer from the settable function wins. An undecided answer falls through to
        // the value-type check.
        Bool3 bothResult=settableFunctor.Apply(seq);
        if (bothResult.IsFalse) { return false; }
        if (bothResult.IsTrue) { return true; }
      }
      var vTF=Property.ValueTypeFunction;
      // Without a value-type function the column counts as editable once it has a setter.
      // RateSetValue relies on this when ValueType returns null.
      if (vTF==null) { return true; }
      IType vt=vTF.Apply(seq);
      // Both the unchangeable type and the empty type mean no edit is possible. Any other type,
      // including null, permits editing.
      return ((vt!=ITypeServicePoint.unchangeableType) && (vt!=ITypeServicePoint.emptyType));
    }

    public override object HierarchyValueBase(IEnumerable<T> seq) {
      return Property?.GetterFunction?.Apply(seq);
    }

    /// <summary>
    /// setter for the value: T -> object given by the property
    /// </summary>
    /// <param name="seq"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    public override bool SetValueBase(IEnumerable<T> seq, object v) {
      if (Property==null) { return false; }
      var setter=Property.SetterFunction;
      if (setter==null) { return false; }
      return setter.Apply(new Pair<IEnumerable<T>, object>(seq,v));
    }

    /// <summary>
    /// gives a good idea of how SetValue would behave if v was used instead of dO
    /// </summary>
    /// <param name="seq"></param>
    /// <param name="v"></param>
    /// <returns></returns>
    public override double RateSetValue(IEnumerable<T> seq, object v) {
      // IsEditable and ValueType are the public wrappers, not the Base methods, so any transaction
      // wrapping applied by the base class also affects the rating.
      if (!IsEditable(seq)) { return 0.0; }
      IType vT=ValueType(seq);
      if (vT!=null) {
        // The result is all or nothing. It is 1.0 if v already fits or can be converted in place,
        // otherwise 0.0, and never a value in between.
        if (vT.IsValue(v)) { return 1.0; }
        // FromArbitraryValue may replace v through the ref argument. Only the local copy changes,
        // so the caller's value is untouched.
        if (vT.FromArbitraryValue(ref v)) { return 1.0; }
        return 0.0;
      } else {
        return 1.0; // we hack here: Property.ValueType(seq) should never return null,
        // since IsEditable would return false then
      }
    }

    /// <summary>
    /// sets the value for [seq] using the current ValueType
    /// </summary>
    /// <param name="seq"></param>
    /// <param name="dO"></param>
    /// <returns></returns>
    public override bool SetValueFromDataObjectBase(IEnumerable<T> seq, IDataObject dO) {
      if (Property==null) { return false; }
      if (Property.SetterFunction==null) { return false; }
      object v;
      // The raw Property value-type function is used here, not ValueType, so ForceNotEditable does
      // not affect which type reads the data object.
      IType vT=Property.ValueTypeFunction?.Apply(seq);
      if (vT==null) {
        // With no type known, the raw clipboard data goes to SetValue unconverted, and the setter
        // decides whether it accepts it.
        v=CopyPaste.GetDataFromDataObject(dO);
        return SetValue(seq,v); // rely on the setter being capable of dealing with anything, also return false if the setter can't
      } else {
        // The && skips SetValue when the data object cannot be converted to the value type, so a
        // failed conversion never reaches the setter.
        return vT.FromValueContainer(dO,out v) && SetValue(seq,v);
      }
    }


    /// <summary>
    /// gives a good idea of how SetValueFromDataObject would behave if v was put into dO
    /// </summary>
    /// <param name="seq"></param>
    /// <param name="dO"></param>
    /// <returns></returns>
    public override double RateSetValueFromDataObject(IEnumerable<T> seq, IDataObject dO) {
      return base.RateSetValueFromDataObject(seq,dO);
    }


    #endregion

    #region Get / Set Column Info

    /// <summary>
    /// forwards to the Property
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public override object AdditionalInformation(string name) {
      if (Property==null) { return null; }
      return Property.AdditionalInformation(name);
    }

    /// <summary>
    /// forwards to the Property
    /// </summary>
    /// <param name="name"></param>
    /// <param name="v"></param>
    public override void SetAdditionalInformation(string name,object v) {
      // Without a Property the base class storage is used. AdditionalInformation still returns
      // null in that case, so values stored there cannot be read back through this class.
      if (Property==null) { base.SetAdditionalInformation(name,v); return; }
      Property.SetAdditionalInformation(name,v);
    }

    /// <summary>
    /// getter for the column' caption. Reads the local caption if HasLocalCaption is true,
    /// forwards to Property (with key "Caption") if there's no local caption
    /// </summary>
    public override String Caption {
      get {
        // A local caption still goes through localization, but without caption arguments.
        if (m_HasLocalCaption) { return LocalizeCaption(m_LocalCaption); }
        if (Property==null) { return null; }
        // The cast requires the "CaptionArgs" entry to be null or an IEnumerable of objects. Any
        // other type makes the cast throw.
        return LocalizeCaption(Property.AdditionalInformation("Caption"),
                               (IEnumerable<object>) Property.AdditionalInformation("CaptionArgs"));
      }
      set {
        // Once a local caption is set, later caption sets only update it and never reach the
        // Property. The same holds for Width below.
        if (m_HasLocalCaption) { m_LocalCaption=value; }
        else {
          if (Property!=null) { Property.SetAdditionalInformation("Caption",value); }
        }
      }
    }

    /// <summary>
    /// getter for the column' width. Reads the local width if HasLocalWidth  is true,
    /// forwards to Property (with key "Width") if there's no local width.
    /// </summary>
    public override int Width {
      get {
        if (m_HasLocalWidth) { return m_LocalWidth; }
        return FromAdditionalInformation("Width",-1);
      }
      set {
        if (m_HasLocalWidth) { m_LocalWidth=value; }
        else {
          if (Property!=null) {
            Property.SetAdditionalInformation("Width",value);
          }
        }
      }
    }

    /// <summary>
    /// forces an unchangeable type, when ForceNotEditable is true
    /// </summary>
    public bool ForceNotEditable {
      get { return m_ForceNotEditable; }
      set { m_ForceNotEditable=value; }
    }


    /// <summary>
    /// returns true iff ForceNotEditable is false and there's a valid Property with a setter
    /// </summary>
    public override bool ColumnIsEditable {
      get { return !ForceNotEditable && (Property!=null) && (Property.SetterFunction!=null); }
    }
    #endregion

    #region Event Handling

    /// <summary>
    /// called to handle a change of the AppearanceFunctorProperty
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="e"></param>
    private void AppearanceChangedEventHandler(object obj, EventArgs e) {
      RaiseEvent(null);
    }

    /// <summary>
    /// called in a Property for handling a property change
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="eA"></param>
    public void ComputePropertyEvent(object sender,PropertyChangedEventArgs<IEnumerable<T>,object> eA) {
      RaiseEvent(null);
    }
    #endregion

    private Functor<IDisposable> createTransactionFunctor;

    /// <summary>
    /// resolution order is
    /// - ExplicitTransaction (ExplicitTransaction!=null)
    /// - Property (otherwise)
    /// </summary>
    /// <returns></returns>
    public override ITransaction GetExplicitTransaction() {
      var pr=ExplicitTransaction;
      if (pr!=null) { return pr; }
      // The Property itself serves as the fallback transaction. It is null when the column has no
      // Property.
      return m_Property;
    }

    /// <summary>
    /// Resolution order is
    /// - LocalTransaction (LocalTransaction!=null)
    /// - the base class's local transaction (otherwise)
    /// </summary>
    /// <returns></returns>
    public override ITransaction GetLocalTransaction() {
      ITransaction lW = LocalTransaction;
      if (lW!=null) { return lW; }
      return base.GetLocalTransaction();
    }
    #region Localization


    /// <summary>
    /// returns the appropriate local string for <paramref name="s"/>, or <paramref name="s"/>
    /// if no localization is possible.
    /// <see cref="DynamicEnvironment"/>
    /// </summary>
    /// <param name="s"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public string LocalizeCaption(Object s,IEnumerable<object> args=null) {
      // Null arguments become an empty array, so the localizer always receives an array.
      Object[] aV=args!=null ? args.ToArray() : new Object[0];
        return Localization.LocalizeTyped(s,"Property",
                                       "Foundation.PropertyColumn.Caption",DynamicEnvironment,
                                       "Caption",
                                       aV)
               as String;
    }

    /// <summary>
    /// controls preferred localization environment. Used by LocaliseCaption to identify new captions.
    /// </summary>
    public String DynamicEnvironment { get { return m_DynEnv; } set { m_DynEnv=value; } }
    #endregion
  }
}
