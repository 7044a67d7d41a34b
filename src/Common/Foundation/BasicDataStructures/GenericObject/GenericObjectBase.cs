namespace torneTec.Common.Foundation.BasicDataStructures.GenericObject
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;
    using torneTec.Common.Foundation.FundamentalTypes;

    /// <summary>
    /// This class provides a base implementation of <see cref="IGenericObject"/> in terms of events.
    /// </summary>
    [ComVisible(false)]
    public class GenericObjectBase : IGenericObject
    {
        /// <summary>
        /// Holds the event references
        /// </summary>
        public EventWrapper<Object, GenericObjectChangedEventArgs> ChangedWrapper;

        #region IGenericObject Members

        #region ... Property Tree

        #region ... Value Setter/Getter

        /// <summary>
        /// This getter does not expose the routine to <see cref="ExposedObjects"/>, so you must do it manually if needed (hence @once).
        /// </summary>
        /// <param name="propName"> The name of the route to the property </param>
        /// <param name="addArgs"> Optional additional argument required by the routing mechanism of the implementing type </param>
        /// <returns> The requested property value, or <see langword="null"/> if not available </returns>
        public virtual Object GetPropertyValue1(String propName, IList addArgs)
        {
            // The default object has no properties, so every lookup yields null. Derived classes
            // override this to route propName.
            return null;
        }

        /// <summary>
        /// The params form only forwards; override the IList variant so that both entry points
        /// change together.
        /// </summary>
        public Object GetPropertyValue(String propName, params Object[] addArgs)
        { return this.GetPropertyValue1(propName, addArgs); }

        /// <summary>
        /// By default the Once variant behaves the same as the plain getter. Subclasses separate
        /// the two when the plain call has side effects, such as exposing the route.
        /// </summary>
        public virtual Object GetPropertyValue1Once(String propName, IList addArgs)
        {
            return this.GetPropertyValue1(propName, addArgs);
        }

        public Object GetPropertyValueOnce(String propName, params Object[] addArgs)
        { return this.GetPropertyValue1Once(propName, addArgs); }


        /// <summary>
        /// This setter does not expose the routine to the <see cref="ExposedObjects"/>, so you must do it manually if needed (hence @once)
        /// </summary>
        /// <param name="propName"> The name of the route to the property </param>
        /// <param name="value"> The value to which the property is to be set </param>
        /// <param name="addArgs"> Optional additional argument required by the routing mechanism of the implementing type </param>
        /// <returns> <see langword="true"/> if the property has be set successfully, <see langword="false"/> otherwise </returns>
        public virtual Boolean SetPropertyValue1(String propName, Object value, IList addArgs)
        { return false; }

        /// <summary>
        /// The base object refuses every write; derived classes must override SetPropertyValue1 to
        /// accept one.
        /// </summary>
        public Boolean SetPropertyValue(String propName, Object value, params Object[] addArgs)
        { return this.SetPropertyValue1(propName, value, addArgs); }

        #endregion ... Value Setter/Getter

        #region ... Property Settable Info

        /// <summary>
        /// This getter does not expose the routine to <see cref="ExposedObjects"/>, so you must do it manually if needed (hence @once).
        /// </summary>
        /// <param name="propName"> The name of the route to the property </param>
        /// <param name="addArgs"> Optional additional argument required by the routing mechanism of the implementing type </param>
        /// <returns> <see cref="Bool3.True"/> if the property is settable in the object, <see cref="Bool3.False"/> if not, and otherwise Unknown (especially if the property is not available) </returns>
        public virtual Bool3 GetPropertyIsSettable1(String propName, IList addArgs)
        {
            // The default is False, not Unknown: a base object states that nothing is settable,
            // even though the contract allows Unknown for unavailable properties.
            return Bool3.False;
        }

        public Bool3 GetPropertyIsSettable(String propName, params Object[] addArgs)
        { return this.GetPropertyIsSettable1(propName, addArgs); }


        /// <summary>
        /// This getter does not expose the routine to <see cref="ExposedObjects"/>, so you must do it manually if needed (hence @once).
        /// </summary>
        /// <param name="propName"> The name of the route to the property </param>
        /// <param name="addArgs"> Optional additional argument required by the routing mechanism of the implementing type </param>
        /// <returns> <see cref="Bool3.True"/> if the property is settable in the object, <see cref="Bool3.False"/> if not, and otherwise Unknown (especially if the property is not available) </returns>
        public virtual Bool3 GetPropertyIsSettable1Once(String propName, IList addArgs)
        {
            // Delegates to the plain variant, so overriding only GetPropertyIsSettable1 changes
            // both results.
            return this.GetPropertyIsSettable1(propName, addArgs);
        }

        public Bool3 GetPropertyIsSettableOnce(String propName, params Object[] addArgs)
        { return this.GetPropertyIsSettable1Once(propName, addArgs); }
        #endregion ... Property Settable Info

        #region ... Property dType Info

        /// <summary>
        /// This getter does not expose the routine to <see cref="ExposedObjects"/>, so you must do it manually if needed (hence @once).
        /// </summary>
        /// <param name="propName"> The name of the route to the property </param>
        /// <param name="addArgs"> Optional additional argument required by the routing mechanism of the implementing type </param>
        /// <returns> The dType of the requested property, or <see langword="null"/> it the property is not available </returns>
        public virtual IType GetPropertyType1(String propName, IList addArgs)
        {
            // A null type means the property is not available. Callers must handle null rather
            // than expect an empty type.
            return null;
        }

        public IType GetPropertyType(String propName, params Object[] addArgs)
        { return this.GetPropertyType1(propName, addArgs); }

        /// <summary>
        /// This getter does not expose the routine to <see cref="ExposedObjects"/>, so you must do it manually if needed (hence @once).
        /// </summary>
        /// <param name="propName"> The name of the route to the property </param>
        /// <param name="addArgs"> Optional additional argument required by the routing mechanism of the implementing type </param>
        /// <returns> The dType of the requested property, or <see langword="null"/> it the property is not available </returns>
        public virtual IType GetPropertyType1Once(String propName, IList addArgs)
        {
            // As with the value getter, the Once form falls back to the plain form unless it is
            // overridden.
            return this.GetPropertyType1(propName, addArgs);
        }

        public IType GetPropertyTypeOnce(String propName, params Object[] addArgs)
        { return this.GetPropertyType1Once(propName, addArgs); }
        /// <summary>
        /// This setter does not expose the routine to <see cref="ExposedObjects"/>, so you must do it manually if needed (hence @once).
        /// </summary>
        /// <param name="propName"> The name of the route to the property </param>
        /// <param name="type"> The type to which the property is to be set </param>
        /// <param name="addArgs"> Optional additional argument required by the routing mechanism of the implementing type </param>
        /// <returns> <see langword="true"/> if the property has be set successfully, <see langword="false"/> otherwise </returns>
        public virtual Boolean SetPropertyType1(String propName, IType type, IList addArgs)
        { return false; }

        /// <summary>
        /// Property types cannot be changed on the base object; the call always reports false.
        /// </summary>
        public Boolean SetPropertyType(String propName, IType type, params Object[] addArgs)
        { return this.SetPropertyType1(propName, type, addArgs); }

        #endregion
        #endregion ... Property Tree

        #region ... Object Hierarchy

        public virtual IEnumerable<Object> GetChildren1(String hierName, IList addArgs)
        {
            // The base returns null, not an empty sequence, so callers must check for null.
            // PropertyBasedGenericObject instead returns an empty enumerable when it has no
            // children function.
            return null;
        }

        public IEnumerable<Object> GetChildren(String hierName, params Object[] addArgs)
        { return this.GetChildren1(hierName, addArgs); }

        public virtual IEnumerable<Object> GetChildren1Once(String hierName, IList addArgs)
        {
            // Same default forwarding as the property getters: Once equals the plain call unless
            // it is overridden.
            return this.GetChildren1(hierName, addArgs);
        }

        public IEnumerable<Object> GetChildrenOnce(String hierName, params Object[] addArgs)
        { return this.GetChildren1Once(hierName, addArgs); }

        public virtual Boolean SetChildren1(String hierName, IEnumerable<Object> children, IList addArgs)
        {
            // Children cannot be replaced on the base object.
            return false;
        }

        public Boolean SetChildren(String hierName, IEnumerable<Object> children, params Object[] addArgs)
        { return this.SetChildren1(hierName, children, addArgs); }

        #endregion ... Object Hierarchy

        #region ... Additional API

        /// <summary>
        /// Tells the underlying object which routine to use to determine, whether some other generic object can be considered equal to this one.
        /// </summary>
        /// <param name="equalName">Name of the routine to determine the equality of this generic object to another one.</param>
        /// <param name="addArgs">Optional additional argument required by the routing mechanism of the implementing type</param>
        /// <returns>An object, we are to be considered to be equal with (by the equalName). In this case it's that object.</returns>
        public virtual Object GetEqualityObject1(String equalName, IList addArgs)
        {
            // By default an object is compared by itself, so two distinct instances never share an
            // equality object.
            return this; // The default behavior
        }

        public Object GetEqualityObject(String equalName, params Object[] addArgs)
        { return this.GetEqualityObject1(equalName, addArgs); }
        #endregion

        #region ... Event API

        public virtual event VoidFunctor<Object, GenericObjectChangedEventArgs> Changed
        {
            // Handlers are stored in ChangedWrapper, so subscribing requires that field to be
            // assigned first.
            add { this.ChangedWrapper.Event += value; }
            remove { this.ChangedWrapper.Event -= value; }
        }
        /// <summary>
        /// Attach your own EventManager here, if inheriting objects which are <c>IEventSets</c>
        /// Standard is that this routine does nothing special.
        /// </summary>
        /// <param name="eA"> EventArgs of the event, if null, the sending object is argument for the event and no, event argument is set</param>
        public virtual void RaiseEvent(GenericObjectChangedEventArgs eA)
        {
            // A null eA is passed through unchanged. PropertyBasedGenericObject raises with null
            // after a property change.
            this.ChangedWrapper.RaiseEvent(this, eA);
        }

        /// <summary>
        /// Reset the event structures when cloning this object
        /// </summary>
        public virtual void ResetEventKnowledge()
        {
            // nothing to do here for now...
        }
        #endregion

        #endregion
    } // class end
}
