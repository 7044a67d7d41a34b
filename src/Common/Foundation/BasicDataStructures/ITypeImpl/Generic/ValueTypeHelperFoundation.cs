using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Advanced;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToGeneric;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.AdapterToNonGeneric;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.Helper;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.RestrictDecorator;
using torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal.TransformatorDecorator;
using torneTec.Common.Foundation.FundamentalTypes;
using JetBrains.Annotations;


namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic
{
    /// <summary>
    /// Contains extension methods, helper functions and factory methods for value types that implements
    /// <see cref="IType{T,TValue}"/>.
    /// </summary>
    [ComVisible(false)]
    public static class ValueTypeHelperFoundation
    {
        #region Conversion between generic and non-generic types
        #region Convert non-generic "IType" into a generic one
        /// <summary>Converts the non-generic <paramref name="type"/> into a generic one.</summary>
        /// <typeparam name="T">The type of the object for which the type is defined.</typeparam>
        /// <typeparam name="TValue">The type of the values that are possible for the given
        ///  <paramref name="type"/>.</typeparam>
        /// <param name="type">Type implementation for which a generic type should be returned.</param>
        /// <returns>A generic instance of the <paramref name="type"/> parameter.</returns>
        /// <exception cref="NotSupportedException">When <paramref name="type"/> is a set type or a
        ///  vector type.</exception>
        public static IType<T, TValue> ToGeneric<T, TValue>([NotNull] this IType type)
        {
            // The unwrap cases come first. Otherwise a generic type that was wrapped as
            // non-generic would be wrapped a second time, and every call would pass through two
            // adapters.
            switch (type)
            {
                // The pattern names the exact generic arguments. It matches only when the
                // requested T and TValue equal those of the wrapped type, so the adaptee is never
                // returned under the wrong type parameters.
                case OtherTypeAdapter<T, TValue, IType<T, TValue>> advancedTypeToBeUnwrapped:
                    // if the type is a generic type that wrapped to become a non-generic type,
                    // we simply want to unwrap it to be efficient
                    // (ensures we unwrap only into the correct generic type)
                    return advancedTypeToBeUnwrapped.Adaptee;
                // This is the counterpart for range types that were adapted to the non-generic
                // interface. The adaptee already has the requested generic shape and is returned
                // directly.
                case Internal.AdapterToNonGeneric.RangeTypeAdapter<T, TValue> rangeType:
                    // similar as above
                    return rangeType.Adaptee;
            }

            // Range types are checked before the set and vector rejection. A range type therefore
            // still gets a range adapter, and callers can keep using it as a range type.
            if (type.IsRangeType)
            {
                // This wraps the non-generic range type so that its bound and rating queries come
                // through the generic range interface.
                return new Internal.AdapterToGeneric.RangeTypeAdapter<T, TValue>(type);
            }

            // Set and vector types have element values of their own, and this method offers no
            // generic adapter for them, so they are refused rather than flattened into a plain
            // type.
            if (type.IsSetType || type.IsVectorType)
            {
                // This exception is part of the documented contract of ToGeneric. Callers that may
                // pass set or vector types must check IsSetType and IsVectorType first.
                throw new NotSupportedException($"{nameof(type)} must not be a SetType or a VectorType.");
            }

            // Every remaining non-generic type goes through the general adapter, which presents it
            // with the generic signatures for T and TValue.
            return new OtherTypeAdapter<T, TValue>(type);
        }
        #endregion

        #region Restrict and modify rating
        #region OtherType

        /// <summary>Restricts the possible values of <paramref name="baseType"/> by using
        /// <paramref name="rateIsValueFunctor"/>.
        /// </summary>
        /// <typeparam name="T">Type of the object for which the modified type is needed.</typeparam>
        /// <typeparam name="TValue">The type of the possible values for the new generic type.</typeparam>
        /// <param name="baseType">A required type instance for which possible values of
        /// <see cref="IType{T,TValue}.RateIsValue"/> shall be restricted.</param>
        /// <param name="rateIsValueFunctor">Request functor which accepts the <paramref name="baseType"/>'s
        /// entity object <typeparamref name="T"/> and the requested value of type <typeparamref name="TValue"/>
        /// which have to be evaluated. It returns a value in the range
        /// [<see cref="IValidityIndicator.VeryLowValidity"/>;<see cref="IValidityIndicator.FullValidity"/>].
        /// </param>
        /// <returns>A changed type instance for the old one which rates some of its value validity probably
        /// different than they were before.</returns>
        /// <remarks>
        /// Using this method it is possible to create a copy of an existing <see cref="IType{T,TValue}"/>,
        /// which allows to modify the result of <see cref="IType{T,TValue}.RateIsValue"/> for some of its
        /// element values. Thus, those values not defined by the new copied type are <i>not</i> restricted.
        /// </remarks>
        public static IType<T, TValue> ModifyRating<T, TValue>(
            [NotNull] this IType<T, TValue> baseType, [NotNull] Functor<T, TValue, double> rateIsValueFunctor) =>
            (baseType is IRangeType<T, TValue> rangeType)
                ? new RangeTypeRestrictDecorator<T, TValue>(rangeType, rateIsValueFunctor)
                : new OtherTypeRestrictDecorator<T, TValue, IType<T, TValue>>(baseType, rateIsValueFunctor);

        /// <summary>Transforms an instance of an inner type into an outer type, reducing or extending the
        /// types constraints of the type. The transformation has effects on testing.</summary>
        /// <typeparam name="TOuter">The outer type object.</typeparam>
        /// <typeparam name="TInner">The inner type object.</typeparam>
        /// <typeparam name="TValue">The type of the value of the inner and outer type.</typeparam>
        /// <param name="innerType">The inner type that shall be transformed into an outer type.</param>
        /// <param name="transformation">This functor transforms the assets properties of an outer type into
        /// function values of the inner type. Similar to the pullback function on functions.</param>
        /// <returns>A decorated type for the inner type with transformed (type constraining) properties.
        /// </returns>
        public static IType<TOuter, TValue> Transform<TOuter, TInner, TValue>(
            [NotNull] this IType<TInner, TValue> innerType, [NotNull] Functor<TOuter, TInner> transformation) =>
            (innerType is IRangeType<TInner, TValue> rangeType)
                ? new RangeTypeTransformatorDecorator<TOuter, TInner, TValue>(rangeType, transformation)
                : new OtherTypeTransformatorDecorator<TOuter, TInner, TValue, IType<TInner, TValue>>(
                    innerType, transformation);
        #endregion

        #region RangeType

        /// <summary>Restricts the possible values of <paramref name="baseType"/> by using
        /// <paramref name="rateIsValueFunctor"/>.</summary>
        /// <typeparam name="T">Type of the owner object whose model contains a property of
        /// <paramref name="baseType"/>.</typeparam>
        /// <typeparam name="TValue">The type of the possible values for the new generic type.</typeparam>
        /// <param name="baseType">The <see cref="IRangeType{T,TValue}"/> instance for which possible values
        /// of <see cref="IReadableType{T}.RateIsValue"/> shall be restricted.</param>
        /// <param name="rateIsValueFunctor">Request functor which accepts the <paramref name="baseType"/>'s
        /// entity object.
        /// <typeparamref name="T"/> and the requested value of type <typeparamref name="TValue"/> which have
        /// to evaluated. The functor returns a value in the range
        ///[<see cref="IValidityIndicator.VeryLowValidity"/>; <see cref="IValidityIndicator.FullValidity"/>].
        /// </param>
        /// <returns>A changed <see cref="IRangeType{T,TValue}"/> instance of the old one which rates some of
        /// its value validities probably different than they were before.</returns>
        /// <remarks>
        /// Using this method it is possible to create a copy of an existing <see cref="IRangeType{T}"/> which
        /// allows to modify the result of <see cref="IReadableType{T}.RateIsValue"/>
        /// for some of its element values. Thus, those values not defined by the new copied type are
        /// <i>not</i> restricted.
        /// </remarks>
        public static IRangeType<T, TValue> ModifyRating<T, TValue>(
            [NotNull] this IRangeType<T, TValue> baseType, [NotNull] Functor<T, TValue, double> rateIsValueFunctor)
            => new RangeTypeRestrictDecorator<T, TValue>(baseType, rateIsValueFunctor);

        /// <summary>Transforms an instance of an inner range type into an outer type, reducing or extending the
        /// types constraints of the type. The transformation has effects on its testing and lower or upper
        /// bound properties.
        /// </summary>
        /// <typeparam name="TOuter">The outer type object.</typeparam>
        /// <typeparam name="TInner">The inner type object.</typeparam>
        /// <typeparam name="TValue">The type of the value of the inner and outer type.</typeparam>
        /// <param name="innerType">The inner type that shall be transformed into an outer type.</param>
        /// <param name="transformation">This functor transforms the assets properties of an outer type into
        /// function values of the inner type. Similar to the pullback function on functions.</param>
        /// <returns>A decorated type for the inner type with transformed (type constraining) properties.
        /// </returns>
        public static IRangeType<TOuter, TValue> Transform<TOuter, TInner, TValue>(
            [NotNull] this IRangeType<TInner, TValue> innerType, [NotNull] Functor<TOuter, TInner> transformation)
            =>
                new RangeTypeTransformatorDecorator<TOuter, TInner, TValue>(innerType, transformation);
        #endregion

        #region SetType

        /// <summary>Restricts the possible values of <paramref name="baseType"/> by using
        /// <paramref name="rateIsValueFunctor"/>.
        /// </summary>
        /// <typeparam name="T">Type of the owner object whose model contains a property of
        /// <paramref name="baseType"/>.</typeparam>
        /// <typeparam name="TValue">The type of the possible values for the new generic type.</typeparam>
        /// <param name="baseType">The <see cref="ISetType{T,TValue}"/> instance for which possible values
        /// of <see cref="IReadableType{T}.RateIsValue"/> shall be restricted.</param>
        /// <param name="rateIsValueFunctor">Request functor which accepts the <paramref name="baseType"/>'s
        /// entity object <typeparamref name="T"/> and the requested value of type
        /// <typeparamref name="TValue"/> which have to evaluated. The functor returns a value in the range
        /// [<see cref="IValidityIndicator.VeryLowValidity"/>; <see cref="IValidityIndicator.FullValidity"/>].
        /// </param>
        /// <returns>A changed <see cref="ISetType{T,TValue}"/> instance for the old one which rates some of
        /// its value validities probably different than they were before. </returns>
        /// <remarks>
        /// Using this method it is possible to create a copy of an existing <see cref="ISetType{T}"/>,
        /// which allows to modify the result of <see cref="IReadableType{T}.RateIsValue"/>
        /// for some of its element values. Thus, those values not defined by the new copied type
        /// are <i>not</i> restricted.
        /// </remarks>
        public static ISetType<T, TValue> ModifyRating<T, TValue>(
            [NotNull] this ISetType<T, TValue> baseType, [NotNull] Functor<T, IEnumerable<TValue>, double> rateIsValueFunctor)
            =>
                new SetTypeRestrictDecorator<T, TValue>(baseType, rateIsValueFunctor);

        /// <summary>Transforms an instance of an inner set type into an outer type, reducing or extending the
        /// types constraints of the type.. The transformation has effects on its testing.</summary>
        /// <typeparam name="TOuter">The outer type object.</typeparam>
        /// <typeparam name="TInner">The inner type object.</typeparam>
        /// <typeparam name="TValue">The type of the value of the inner and outer type.</typeparam>
        /// <param name="innterType">The inner type that shall be transformed into an outer type.</param>
        /// <param name="transformation">This functor transforms the assets properties of an outer type
        /// into function values of the inner type. Similar to the pullback function on functions.</param>
        /// <returns>A decorated type for the inner type with transformed (type constraining) properties.
        /// </returns>
        public static ISetType<TOuter, TValue> Transform<TOuter, TInner, TValue>(
            [NotNull] this ISetType<TInner, TValue> innterType, [NotNull] Functor<TOuter, TInner> transformation)
            =>
                new SetTypeTransformatorDecorator<TOuter, TInner, TValue>(innterType, transformation);
        #endregion

        #region VectorType

        /// <summary>Restricts the possible values of <paramref name="baseType"/> by using
        ///  <paramref name="rateIsValueFunctor"/>.
        /// </summary>
        /// <typeparam name="T">Type of the owner object whose model contains a property of
        /// <paramref name="baseType"/>.</typeparam>
        /// <typeparam name="TValue">The type of the possible values for the new generic type.</typeparam>
        /// <param name="baseType">The <see cref="IVectorType{T,TValue}"/> instance for which possible values
        /// of <see cref="IReadableType{T}.RateIsValue"/> shall be restricted.</param>
        /// <param name="rateIsValueFunctor">Request functor which accepts the <paramref name="baseType"/>'s
        /// entity object <typeparamref name="T"/> and the requested value of type
        /// <typeparamref name="TValue"/> which have to evaluated. The functor returns a value in the range:
        /// [<see cref="IValidityIndicator.VeryLowValidity"/>; <see cref="IValidityIndicator.FullValidity"/>]
        /// </param>
        /// <returns>A changed <see cref="IVectorType{T,TValue}"/>instance for the old one which rates some of
        /// its value validities probably different than they were before.</returns>
        /// <remarks>
        /// Using this method it is possible to create a copy of an existing <see cref="IVectorType{T}"/>,
        /// which allows to modify the result of <see cref="IReadableType{T}.RateIsValue"/>
        /// for some of its element values. Thus, those values not defined by the new copied type are
        /// <i>not</i> restricted.
        /// </remarks>
        public static IVectorType<T, TValue> ModifyRating<T, TValue>(
            [NotNull] this IVectorType<T, TValue> baseType,
            [NotNull] Functor<T, IEnumerable<TValue>, double> rateIsValueFunctor) =>
            new VectorTypeRestrictDecorator<T, TValue>(baseType, rateIsValueFunctor);

        /// <summary>Transforms an instance of an inner vector type into an outer type, reducing or extending the
        /// types constraints of the type. The transformation has effects on its testing and its
        /// count range.</summary>
        /// <typeparam name="TOuter">The outer type object.</typeparam>
        /// <typeparam name="TInner">The inner type object.</typeparam>
        /// <typeparam name="TValue">The type of the value of the inner and outer type.</typeparam>
        /// <param name="innerType">The inner type that shall be transformed into an outer type.</param>
        /// <param name="transformation">This functor transforms the assets properties of an outer type into
        /// function values of the inner type. Similar to the pullback function on functions.</param>
        /// <returns>A decorated type for the inner type with transformed (type constraining) properties.
        /// </returns>
        public static IVectorType<TOuter, TValue> Transform<TOuter, TInner, TValue>(
            [NotNull] this IVectorType<TInner, TValue> innerType, [NotNull] Functor<TOuter, TInner> transformation) =>
            new VectorTypeTransformatorDecorator<TOuter, TInner, TValue>(innerType, transformation);

        #endregion
        #endregion
        #endregion

        #region Factory methodes

        /// <summary>Contains factory methodes related to <see cref="OtherType{T,TValue}"/>.</summary>
        public static class Other
        {
            /// <summary>
            /// Gets an <see cref="IType{T, TValue}"/> based on another ITypes according to
            /// <paramref name="dispatcher"/>.
            /// </summary>
            /// <typeparam name="T">The type of the owner object for which a type implementation is required.
            /// </typeparam>
            /// <typeparam name="TValue">The type of the values in the <see cref="IType{T,TValue}"/>.
            /// </typeparam>
            /// <param name="dispatcher">Request functor returning the IType responsible for a particular
            /// owner object.</param>
            /// <returns>An implementation of the <see cref="IType{T, TValue}"/>
            /// interface, which is based off other ITypes that are provided according to the
            /// <paramref name="dispatcher"/>.
            /// </returns>
            public static IType<T, TValue> Create<T, TValue>([NotNull] IProperty<T, IType> dispatcher)
            => new OtherTypeDispatcher<T, TValue>(dispatcher);

            /// <summary>
            ///    Factory method for an <see cref="IType" /> which encapsulate a potential
            ///    relation between objects of type <typeparamref name="T"/>. The relation has no ends and
            ///    there is no predefined end of a relation.
            /// </summary>
            /// <typeparam name="T">Type of the objects of the potential relation</typeparam>
            /// <param name="possibleAssociations">Functor which returns all possibly relations for a specific
            /// object</param>
            /// <param name="isAssociated">Functor that returns true, if both specific objects are associated
            /// with each other.
            /// The value may differ, if the order is changed.</param>
            /// <param name="displayStringGetter">Functor that returns a human readable string for an object.
            /// </param>
            /// <param name="context">Functor returns for an particular object, all other objects considered
            /// relevant to display the object with a human readable string.</param>
            /// <param name="separator">String that separates the human readable strings in the human readable
            /// representation of a value.</param>
            /// <param name="prependLevel">Determines if and how much of the relevant context is shown when
            /// the human readable representation of the value is generated.</param>
            /// <param name="allowEmpty">Determines if an empty set is a valid value</param>
            /// <returns>An instance of a <see cref="RelationType{T}" />.
            /// </returns>
            public static IType<T, object> Create<T>(
                [NotNull] Functor<T, IEnumerable<T>> possibleAssociations,
                [NotNull] Functor<T, T, bool> isAssociated,
                [NotNull] Functor<T, string> displayStringGetter,
                [CanBeNull] Functor<T, IEnumerable<T>> context,
                [NotNull] string separator,
                int prependLevel, bool allowEmpty)
            {
                // The display function uses the context functor, the separator and prependLevel,
                // and encloses the shown context in " [" and "]". A null context is passed on
                // unchanged.
                var getNameValueFunc = ValueWithContext.Create(
                    displayStringGetter, context, separator, prependLevel, " [", "]");
                // displayStringGetter is passed twice. It goes in once through the context-aware
                // name function and once on its own for plain element names.
                return new RelationType<T>(possibleAssociations, isAssociated, allowEmpty, getNameValueFunc, displayStringGetter);
            }
        }

        /// <summary>Contains factory methodes related to <see cref="IRangeType{T,TValue}"/>.</summary>
        public static class Range
        {
            /// <summary>
            /// Creates a new instance of a type designed for some range of values.
            /// The <paramref name="lowerBound"/> and <paramref name="upperBound"/> arguments define the minimal
            /// and maximal value of the range, optionally including
            /// the bound (when its <paramref name="lowerBoundIncluded"/> or <paramref name="upperBoundIncluded"/>
            /// argument is true).
            /// </summary>
            /// <typeparam name="T">Type of the object for which the type is respectively the type is
            /// defined.</typeparam>
            /// <typeparam name="TValue">Type of the values which are possible for the returned
            /// <see cref="IRangeType{T,TValue}"/>.</typeparam>
            /// <param name="lowerBound">Functor which returns the lower bound of the range for a
            /// particular <typeparamref name="T"/> object. The argument <paramref name="lowerBoundIncluded"/>
            /// determines whether the lower bound is included (&le;) or not (&lt;) in the range.</param>
            /// <param name="lowerBoundIncluded">Determines whether the values <paramref name="lowerBound"/>
            /// returns are included in the returned range or not.</param>
            /// <param name="upperBound"> Functor which returns the upper bound of the range for a
            /// particular <typeparamref name="T"/> object (see also <paramref name="lowerBound"/>).</param>
            /// <param name="upperBoundIncluded">Determines whether the values <paramref name="upperBound"/>
            /// returns are included in the returned range or not.</param>
            /// <param name="unit">The unit of the values (without or with the leading '[' and trailing ']')
            /// or <i>null</i>.</param>
            /// <param name="baseType">This value may be <b>null</b>. If the <paramref name="baseType"/> is
            /// <b>null</b>, <see cref="ITypeServicePoint.TypeForType" /> will be used to determine an
            /// applicable IType.</param>
            /// <param name="dampingFactor">Defines how far values may overshoot the lower and upper bound
            /// (in the unit of the values) before they are rated as invalid.
            /// A value of 0 means that no overshoot is permitted.
            /// </param>
            /// <param name="tryGetDefaultValueFunc">Optional functor that returns for an object and a view
            /// name whether a default value exists and, if so, that value.</param>
            /// <returns>A new, parameter configured instance of <see cref="RangeType{T,TValue}"/>.</returns>
            /// <exception cref="ArgumentException">When <paramref name="baseType"/> is <b>null</b> and no
            /// <see cref="IType"/> is registered for <typeparamref name="TValue"/>.</exception>
            public static IRangeType<T, TValue> Create<T, TValue>(
                [NotNull] Functor<T, TValue> lowerBound, bool lowerBoundIncluded,
                [NotNull] Functor<T, TValue> upperBound, bool upperBoundIncluded,
                [CanBeNull] string unit,
                [CanBeNull] IType baseType = null,
                double dampingFactor = 0,
                [CanBeNull]
                Functor<T, string, Pair<bool, TValue>> tryGetDefaultValueFunc = null)
                where TValue : IComparable<TValue>
            {
                // An explicit baseType always wins. The service point is asked for a type
                // registered for TValue only when none is given.
                var availableBaseType = baseType ?? ITypeServicePoint.TypeForType(typeof(TValue));
                // Without a base type the range could not parse, format or compare its values, so
                // construction stops here rather than producing a type that fails later.
                if (availableBaseType == null)
                {
                    // ArgumentException is documented for this case. The message names both ways
                    // the caller can fix the arguments.
                    throw new ArgumentException(
                        $"Either the argument {nameof(baseType)} must not be null " +
                        $"or the type argument {nameof(TValue)} must be a type for " +
                        $"which an {nameof(IType)} is registered in the {nameof(ITypeServicePoint)}.");
                }

                // The bound flags are passed in a different order from this method's own
                // parameters: both bounds first, then both flags. The dampingFactor default of 0
                // means no overshoot beyond the bounds is tolerated.
                return new RangeType<T, TValue>(availableBaseType,
                    lowerBound, upperBound, lowerBoundIncluded, upperBoundIncluded, unit,
                    dampingFactor, tryGetDefaultValueFunc);
            }
        }

        /// <summary>Contains factory methodes related to <see cref="SetTypeBase{T,TValue}"/>.</summary>
        public static class Set
        {
            /// <summary>Creates a set type whose elements are objects of type <typeparamref name="T"/>,
            /// determined by <paramref name="possibleAssociations"/>.
            /// </summary>
            /// <typeparam name="T">The type of the object that will be passed in to the methods with a
            /// parameter of the interface type being created.</typeparam>
            /// <param name="possibleAssociations">Gets the possible values of a set type property.</param>
            /// <param name="displayStringGetter">A functor that returns a human readable representation of
            ///  an element value.</param>
            /// <param name="context">The functor that returns all other values considered relevant to create
            /// the human readable string of the currently examined value.</param>
            /// <param name="prependLevel">Determines if and how much of the relevant context is shown when
            /// the human readable representation of the value is generated.</param>
            /// <param name="incompleteMatch"><i>True</i> if a proposed set may contains values not in the
            /// value as set that is examined.</param>
            /// <returns>A interface that represents the set of elements of type <typeparamref name="T"/>.
            /// </returns>
            /// <remarks>
            /// Internally a set element type built from <paramref name="possibleAssociations"/> and the
            /// human readable representation is used as element type of the returned set type.
            /// </remarks>
            public static ISetType<T, T> Create<T>(
                [NotNull] Functor<T, IEnumerable<T>> possibleAssociations,
                [NotNull] Functor<T, string> displayStringGetter,
                [CanBeNull] Functor<T, IEnumerable<T>> context,
                int prependLevel,
                bool incompleteMatch)
            {
                // The name function is built once here and captured by the lambda below, so the
                // context lookup setup is not repeated for each name request.
                var closureValueGetterFunc = ValueWithContext.Create(
                    displayStringGetter, context, prependLevel);

                // The owner object is ignored. An element's display name depends only on the
                // element value v and the two environments, so the same element is named alike for
                // every owner.
                Functor<T, T, string, string, string> getNameValueFunc =
                    (obj, v, staticEnv, dynEnv) => closureValueGetterFunc.Apply(v, staticEnv, dynEnv);

                // The element type limits the elements to what possibleAssociations yields. With
                // incompleteMatch set, a proposed set may hold values outside the examined value.
                return new SetType<T, T>(
                    new SetElementsType<T>(possibleAssociations, getNameValueFunc, incompleteMatch));
            }
        }

        /// <summary>Contains factory methodes related to <see cref="VectorTypeBase{T,TValue}"/>.</summary>
        public static class Vector
        {
            /// <summary>Create a vector based <see cref="IVectorType{T,TValue}"/> type that can be used for
            /// object <typeparamref name="T"/>.
            /// </summary>
            /// <typeparam name="T">The type of the owner object for this property type instance.</typeparam>
            /// <typeparam name="TValue">Type of the value of this property.</typeparam>
            /// <param name="elementType">The type of the elements of the specified vector.</param>
            /// <param name="dimensionFunc">Determines the number of elements contained in this vector type
            /// instance.
            /// </param>
            /// <returns>The newly created type.</returns>
            public static IVectorType<T, TValue> Create<T, TValue>(
                [NotNull] IType<T, TValue> elementType,
                [NotNull] Functor<T, int> dimensionFunc)
            {
                // dimensionFunc is evaluated per owner object by the vector type, so the vector
                // length may differ between objects.
                return new VectorType<T, TValue>(elementType, dimensionFunc);
            }
        }
        #endregion
    }
}
