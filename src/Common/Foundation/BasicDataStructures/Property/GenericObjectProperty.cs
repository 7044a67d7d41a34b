/*
 * Exposes one named property of an IGenericObject as a SimpleProperty, passing the stored name and
 * extra arguments unchanged to the object's get, set, settable and type calls. Input that is not
 * an IGenericObject gives default(R), false, Bool3.False or a null type instead of a call. Each
 * read subscribes to the object's Changed event through an ExposedObjectsManager. The first change
 * drops every subscription and raises this property's event. Subscribing is switched on only while
 * a listener is connected through ChangedWrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class GenericObjectProperty<T, R> : SimpleProperty<T, R>
  {
    /// <summary>
    /// m_PropName and m_AddArgs are fixed at construction and sent as they are with every call on
    /// the wrapped object.
    /// </summary>
    private string m_PropName;
    private IList m_AddArgs;

    /// <summary>
    /// Tracks the objects whose Changed event this property has subscribed to, so all of them can
    /// be unsubscribed at once.
    /// </summary>
    private ExposedObjectsManager<IGenericObject> m_ExposedObjectsManager;


    /// <summary>
    /// Bildet eine Ueberdeckung im Falle von IGenericObjekt.
    /// </summary>
    /// <param name="propname">The propname of the IGenericObjekt, which is resembled by this property</param>
    public GenericObjectProperty(string propname, IList addArgs)
    {
      // Additional information lives in a dictionary owned by this instance and is not taken from
      // the wrapped objects.
      ExtendedDictionary<string, object> storage = new ExtendedDictionary<string, object>();
      AdditionalInformationFunctor = storage.Apply;
      SetAdditionalInformationFunctor = storage.Set;
      m_PropName = propname;
      m_AddArgs = addArgs;
      SetGetterFunction(Apply);
      SetSetterFunction(Set);
      SetSettableFunction(IsSettable);
      SetValueTypeFunction(ValueType);
      
      m_ExposedObjectsManager = new ExposedObjectsManager<IGenericObject>();
      m_ExposedObjectsManager.ExposeFunctor = Expose;
      m_ExposedObjectsManager.UnExposeFunctor = UnExpose;
      // Starts ignoring exposure, so reads made while nobody listens leave no subscriptions
      // behind.
      m_ExposedObjectsManager.IgnoreExpose = true;

      ChangedWrapper.ConnectFunctor = delegate (object a) { m_ExposedObjectsManager.IgnoreExpose = false; };
      // Disconnecting also unsubscribes from every exposed object, so nothing keeps raising events
      // once no listener is left.
      ChangedWrapper.UnConnectFunctor = delegate (object a) { m_ExposedObjectsManager.IgnoreExpose = true; m_ExposedObjectsManager.UnExposeAll(); };
    }

    private R Apply(T t)
    {
      IGenericObject gO = t as IGenericObject;
      if (null == gO)
      {
        return default(R);
      }
      // The object is exposed before it is read, so a later change to it raises this property's
      // event; Set does not expose.
      m_ExposedObjectsManager.Expose(gO);
      return (R)gO.GetPropertyValue1(m_PropName, m_AddArgs);
    }

    private bool Set(Pair<T, R> p)
    {
      IGenericObject gO = p.First as IGenericObject;
      if (null == gO)
      {
        return false;
      }
      return gO.SetPropertyValue1(m_PropName, p.Second, m_AddArgs);
    }

    private Bool3 IsSettable(T t)
    {
      IGenericObject gO = t as IGenericObject;
      if (null == gO)
      {
        return Bool3.False;
      }
      m_ExposedObjectsManager.Expose(gO);
      return gO.GetPropertyIsSettable1(m_PropName, m_AddArgs);
    }

    private IType ValueType(T t)
    {
      IGenericObject gO = t as IGenericObject;
      if (null == gO)
      {
        return null;
      }
      m_ExposedObjectsManager.Expose(gO);
      return gO.GetPropertyType1(m_PropName, m_AddArgs);
    }

    private void Expose(IGenericObject gO)
    {
      gO.Changed += GenericObjectChangedEventHandler;
    }

    private void UnExpose(IGenericObject gO)
    {
      gO.Changed -= GenericObjectChangedEventHandler;
    }

    private void GenericObjectChangedEventHandler(object sender, GenericObjectChangedEventArgs eA)
    {
      // All subscriptions are dropped before raising, and objects are subscribed again only when
      // they are next read through Apply, IsSettable or ValueType.
      m_ExposedObjectsManager.UnExposeAll();
      RaiseEvent(null);
    }

    public override void ResetEventKnowledge()
    {
      // Drops the Changed subscriptions before the base class resets its own event state.
      m_ExposedObjectsManager.UnExposeAll();
      base.ResetEventKnowledge();
    }
  }
}
