namespace torneTec.Common.Foundation.BasicDataStructures.GenericObject
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    using torneTec.Common.Foundation.BasicDataStructureInterfaces;
    using torneTec.Common.Foundation.BasicDataStructures.Containers;
    using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
    using torneTec.Common.Foundation.BasicDataStructures.Misc;
    using torneTec.Common.Foundation.FundamentalTypes;

    /// <summary>
    /// This class provides a <see cref="IGenericObject"/> wrapper to an object of generic type T which is associated by an property tree of generic type <see cref="IProperty{T,R}"/>
    /// </summary>
    /// <typeparam name="T"> The type of the object which is managed by the property tree </typeparam>
    /// <typeparam name="R"> The types common base class to all properties may have. If you don't have one, just use <see langword="Object"/>. </typeparam>
    [ComVisible(false)]
    public partial class PropertyBasedGenericObject<T, R> : GenericObjectBase
    {

        /// <summary>
        /// The function used to look up a property by its name.
        /// </summary>
        private Functor<String, IProperty<T, R>> m_PropertyFunctor;

        /// <summary>
        /// The associated value.
        /// </summary>
        private T m_Value;

        /// <summary>
        /// The funtion used to determine on the property level whether this object to which those properties belongs is considered to be valid for generic acces operations.
        /// This function may be <see langword="null" />, then it's considered to be true.
        /// </summary>
        private Functor<T, Boolean> m_IsValidFunctor;

        /// <summary>
        /// The object used to handle the exposion of the routing nodes of the property tree.
        /// </summary>
        private ExposedObjectsManager<IProperty<T, R>> m_ExposedPropertiesManager;

        /// <summary>
        /// The function used to determine the children from this object.
        /// <para>
        /// This member should be equal to <see langword="null" /> in cases, where the associated value, from which the property
        /// tree is derived does not hold any information about which children it may have or it may not compute it or
        /// in cases, where, there may be a problem with the recursive algorithm to enumerate all existing children.
        /// </para>
        /// </summary>
        private Functor<IGenericObject, String, IList, IEnumerable<Object>> m_ChildrenFunctor;

        /// <summary>
        /// A function to specify an alternative equality object to compare against for the <see cref="GetEqualityObject1"/> calls.
        /// Convenient if this calss hosts references to various sub-children of another object tree, those do not really belong to the
        /// tree then, but still, one may want to compare setable SpecialNodeTypes against some other nodes of another tree, only
        /// to determine not, whether or not our SpecialNode manages to control what one wants to control. Another way to achieve that
        /// is to lookup the equality object from here, instead of this object in <see cref="GetEqualityObject1"/> so, this functor is used in
        /// that case to determine the appropriate object to compare against in <see cref="GetEqualityObject1"/>
        /// <para>
        /// this function also takes precedence to <see cref="GenericObjectBase.GetEqualityObject1"/>, but evidently also over <see cref="IsValidFunctor"/>
        /// must be <see langword="null" /> to have any effect. Think about passing <see langword="this" /> as a default value to indicate no change...
        /// </para>
        /// </summary>
        private Functor<IGenericObject, String, IList, Object> m_EqualityObjectFunctor;

        /// <summary>
        /// Maps each property to the handler attached for it. It is created empty in the
        /// constructor.
        /// </summary>
        private ExtendedDictionary<IProperty<T, R>, VoidFunctor<Object, PropertyChangedEventArgs<T, R>>> eventHandlerDict;

        #region -- Extended Features --

        /// <summary>
        /// Used to determine, whether this object is valid.
        /// <para>
        /// If this functor evaluate the situation as being invalid, all properties a returned as <see langword="null" /> or
        /// <see cref="Bool3.False" /> for settable flags.
        /// </para>
        /// </summary>
        private Boolean IsValid()
        {
            // A missing validity callback counts as valid, so objects built without one expose all
            // of their properties.
            if (this.m_IsValidFunctor == null)
            { // No delegator was setted so we see all
                return true;
            }

            // The check runs on every access, so a change in m_Value between calls is reflected
            // without any reset.
            return this.m_IsValidFunctor(this.m_Value);
        }

        /// <summary>
        /// Gets/Sets the function used to determine the children of this generic object.
        /// </summary>
        public Functor<IGenericObject, String, IList, IEnumerable<Object>> ChildrenFunctor
        {
            get
            {
                // Null means children are not known. GetChildren1 then yields an empty sequence,
                // not null.
                return this.m_ChildrenFunctor;
            }
            set
            {
                this.m_ChildrenFunctor = value;
            }
        }

        /// <summary>
        /// Gets/Sets the <see cref="Functor{T0, TRet}"/> object which is called to evaluate the comparison
        /// for equality object retrieval from <see cref="GetEqualityObject1"/>. If this functor is set
        /// to a non-null value, it takes precedence to all others in this class and all its ancestors.
        /// </summary>
        public Functor<IGenericObject, String, IList, Object> EqualityObjectFunctor
        {
            get
            {
                // When this is non-null it decides the equality object before any property lookup
                // or the default of this.
                return this.m_EqualityObjectFunctor;
            }
            set
            {
                this.m_EqualityObjectFunctor = value;
            }
        }

        /// <summary>
        /// The <see cref="Functor{T0, TRet}"/> object which is called to evaluate if this generic object is valid.
        /// </summary>
        public Functor<T, Boolean> IsValidFunctor
        {
            // Setting this to null makes the object always valid again.
            get { return this.m_IsValidFunctor; }
            set { this.m_IsValidFunctor = value; }
        }

        /// <summary>
        /// Just reveal the associated object.
        /// </summary>
        public T GetAssociatedValue()
        {
            // Returns the stored value as given to the constructor; there is no setter after
            // construction.
            return this.m_Value;
        }

        #endregion

        public PropertyBasedGenericObject(Functor<String, IProperty<T, R>> propertyFunctor, T value)
        {

            // The lookup function is called on every property access and is not checked for null
            // here.
            this.m_PropertyFunctor = propertyFunctor;
            this.m_Value = value;

            // Event File
            this.eventHandlerDict = new ExtendedDictionary<IProperty<T, R>, VoidFunctor<Object, PropertyChangedEventArgs<T, R>>>();
            // Expose File
            this.m_ExposedPropertiesManager = new ExposedObjectsManager<IProperty<T, R>>();
            // These hooks must be set before any property is exposed, because GetProperty calls
            // Expose on the manager.
            this.m_ExposedPropertiesManager.ExposeFunctor = this.DoExpose;
            this.m_ExposedPropertiesManager.UnExposeFunctor = this.DoUnExpose;
        }

        #region IGenericObject Members

        #region ... Property Tree

        #region ... Value Setter/Getter

        public override Object GetPropertyValue1(String propName, IList addArgs)
        {
            // An invalid object hides every property: the result is null even if the property
            // exists.
            if (!IsValid())
            {
                return null;
            }
            // The plain getter exposes the property it found. The Once variant below skips that
            // step.
            IProperty<T, R> p = this.GetProperty(propName, addArgs);
            if (p == null)
            {
                return null;
            }
            IFunction<T, R> getter = p.GetterFunction;
            if (getter == null)
            {
                return null;
            }
            else
            {
                // The getter receives the associated value, not this wrapper.
                return getter.Apply(this.m_Value);
            }
        }

        public override Object GetPropertyValue1Once(String propName, IList addArgs)
        {
            if (!this.IsValid())
            {
                return null;
            }

            // This matches GetPropertyValue1 except that the found property is not passed to the
            // exposed-objects manager.
            IProperty<T, R> p = this.GetPropertyNoExpose(propName, addArgs);

            if (p == null)
            {
                return null;
            }
            IFunction<T, R> getter = p.GetterFunction;
            if (getter == null)
            {
                return null;
            }
            else
            {
                return getter.Apply(this.m_Value);
            }
        }

        /// <summary>
        /// This setter does not expose the routine to the <see cref="ExposedObjects"/>, so you must do it manually if needed (hence @once)
        /// </summary>
        /// <param name="propName"> The name of the route to the property </param>
        /// <param name="value"> The value to which the property is to be set </param>
        /// <param name="addArgs"> Optional additional argument required by the routing mechanism of the implementing type </param>
        /// <returns> <see langword="true"/> if the property has be set successfully, <see langword="false"/> otherwise </returns>
        public override Boolean SetPropertyValue1(String propName, Object value, IList addArgs)
        {
            if (!this.IsValid())
            {
                return false;
            }

            // The setter never exposes the property, so a write does not register the route the
            // way a plain read does.
            IProperty<T, R> p = this.GetPropertyNoExpose(propName, addArgs);

            if (p == null)
            {
                return false;
            }
            IFunction<Pair<T, R>, Boolean> setter = p.SetterFunction;
            if (setter == null)
            {
                return false;
            }
            else
            {
                // The cast to R throws InvalidCastException for a value of the wrong type instead
                // of returning false. A null value passes only when R is a reference or nullable
                // type.
                return setter.Apply(new Pair<T, R>(this.m_Value, (R)value));
            }
        }

        #endregion ... Value Setter/Getter

        #region ... Property Settable Info

        public override Bool3 GetPropertyIsSettable1(String propName, IList addArgs)
        {
            if (!this.IsValid())
            {
                // Invalid objects and unknown properties both report False, while a known property
                // without a settable function reports Unknown.
                return Bool3.False;
            }

            IProperty<T, R> p = this.GetProperty(propName, addArgs);
            if (p == null)
            {
                return Bool3.False;
            }
            IFunction<T, Bool3> settableFun = p.SettableFunction;

            // Without a settable function the answer is Unknown rather than False. Callers can
            // tell "no information" apart from "not settable".
            return settableFun == null ? Bool3.Unknown : settableFun.Apply(this.m_Value);
        }

        public override Bool3 GetPropertyIsSettable1Once(String propName, IList addArgs)
        {
            if (!this.IsValid())
            {
                return Bool3.False;
            }

            // This is the non-exposing counterpart of GetPropertyIsSettable1, with the same
            // results.
            IProperty<T, R> p = this.GetPropertyNoExpose(propName, addArgs);

            if (p == null)
            {
                return Bool3.False;
            }
            IFunction<T, Bool3> settableFun = p.SettableFunction;

            return settableFun == null ? Bool3.Unknown : settableFun.Apply(this.m_Value);
        }

        #endregion ... Property Settable Info

        #region ... Property dType Info

        public override IType GetPropertyType1(String propName, IList addArgs)
        {
            if (!this.IsValid())
            {
                return null;
            }

            IProperty<T, R> p = this.GetProperty(propName, addArgs);
            if (p == null)
            {
                return null;
            }
            // A property may exist without a type function; then the type is reported as null, the
            // same as for a missing property.
            IFunction<T, IType> typeFun = p.ValueTypeFunction;

            if (typeFun == null)
            {
                return null;
            }
            else
            {
                return typeFun.Apply(this.m_Value);
            }
        }

        public override IType GetPropertyType1Once(String propName, IList addArgs)
        {
            if (!this.IsValid())
            {
                return null;
            }

            // This is the non-exposing counterpart of GetPropertyType1.
            IProperty<T, R> p = this.GetPropertyNoExpose(propName, addArgs);
            if (p == null)
            {
                return null;
            }
            IFunction<T, IType> typeFun = p.ValueTypeFunction;

            if (typeFun == null)
            {
                return null;
            }
            else
            {
                return typeFun.Apply(this.m_Value);
            }
        }

        #endregion
        #endregion ... Property Tree

        #region ... Object Hierarchy

        public override IEnumerable<Object> GetChildren1(String hierName, IList addArgs)
        {
            Functor<IGenericObject, String, IList, IEnumerable<Object>> childrenFun = this.m_ChildrenFunctor;
            // The children function receives this wrapper, the hierarchy name and the extra
            // arguments. Without one, an empty sequence is returned, so callers never get null
            // from here.
            return childrenFun == null ? new EmptyEnumerable<Object>() : childrenFun(this, hierName, addArgs);
        }

        #endregion ... Object Hierarchy

        #region ... Additional API (Equality)

        /// <summary>
        /// This implementation provided the <see cref="EqualityObjectFunctor"/> as callback.
        /// This callback takes precedence to everything else.
        /// If not specified, the <see cref="IProperty{T,R}"/> association to <paramref name="equalName"/> is used if it exists.
        /// otherwise <c>this</c> is returned.
        /// </summary>
        /// <param name="equalName">Name of the routine to determine the equality of this generic object to another one.</param>
        /// <param name="addArgs">Optional additional argument required by the routing mechanism of the implementing type</param>
        /// <returns>An object, we are to be considered to be equal with (by the equalName).</returns>
        public override Object GetEqualityObject1(String equalName, IList addArgs)
        {
            // This is read through the property, so the callback wins over every other rule below.
            Functor<IGenericObject, String, IList, Object> functor = this.EqualityObjectFunctor;
            if (functor != null)
            {
                return functor(this, equalName, addArgs);
            }
            {
                // This lookup bypasses IsValid and exposure: the equality object is found even for
                // an invalid object, and it is not registered with the exposed-objects manager.
                IProperty<T, R> prop = this.m_PropertyFunctor(equalName);
                if (prop != null)
                {
                    // The property object itself becomes the equality object. Two wrappers whose
                    // lookup returns the same property for equalName therefore compare as equal.
                    return prop;
                }
                else
                {
                    return this;
                }
            }
        }

        #endregion

        #endregion IGenericObject Members

        #region private Methods

        /// <summary>
        /// This is the exposing lookup: a found property is registered with the manager, which runs
        /// DoExpose. A null result is never registered.
        /// </summary>
        private IProperty<T, R> GetProperty(String propName, IList addArgs)
        {
            IProperty<T, R> prop = this.GetPropertyNoExpose(propName, addArgs);
            if (prop != null)
            {
                this.m_ExposedPropertiesManager.Expose(prop);
            }
            return prop;
        }

        private IProperty<T, R> GetPropertyNoExpose(String propName, IList addArgs)
        {
            // addArgs is not passed on; the lookup depends only on propName.
            return this.m_PropertyFunctor(propName);
        }

        /// <summary>
        /// The signal handler for all attached <see cref="IProperty{T,R}"/> objects.
        /// </summary>
        /// <param name="sender">the sender of the message</param>
        /// <param name="eA">The argument to the message</param>
        /// <param name="genericObject">The <see cref="IGenericObject"/> receiving the notifications</param>
        private static void PropertyChangedEventHandler(Object sender, PropertyChangedEventArgs<T, R> eA, PropertyBasedGenericObject<T, R> genericObject)
        {
            // Any value in the property tree or the object may have changed
            // This may have destroyed the anchestor of any of the exposed objects, so un-expose everything.
            genericObject.m_ExposedPropertiesManager.UnExposeAll();
            // Inform the UI that some property has changed.
            genericObject.RaiseEvent(null);
        }
        #endregion

    } // class end
}
