/*
 * Non-generic value type contract. It covers membership (IsValue, RateIsValue), conversion from
 * strings and arbitrary values, ordering and enumeration of values, and three optional shapes
 * announced by IsRangeType, IsSetType and IsVectorType. Names and string conversions take a static
 * and a dynamic environment string, and several members also have overloads without them. Changed
 * lets holders react when the type changes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// A value type: tells which objects are its values, converts them from and to strings and
    /// describes them as range, set or vector type. TypeBase implements it, DecoratorType forwards it.
    /// </summary>
    [ComVisible(false)]
    public interface IType
    {
        bool IsValue(object v);
        string GetName(string staticEnv, string dynEnv);
        IEnumerable<IType> SuperTypes { get; }
        /// <summary>
        /// The four RangeType* members describe the range shape announced by IsRangeType: each
        /// bound, and whether that bound is included.
        /// </summary>
        bool IsRangeType { get; }
        object RangeTypeLowerBound { get; }
        bool RangeTypeUpperBoundIncluded { get; }
        object RangeTypeUpperBound { get; }
        bool RangeTypeLowerBoundIncluded { get; }
        bool IsSetType { get; }
        bool SetTypeIsOrderDependent { get; }
        bool SetTypeSupportsMultipleOccurrences { get; }
        IType SetTypeElementType { get; }
        bool SetTypeElementIsInSet(object v, object elem);
        /// <summary>
        /// Set edits return the resulting value as object, and v is not passed by ref;
        /// SetTypeCreate instead writes its value through ref and returns whether it succeeded.
        /// </summary>
        object SetTypeAddElements(object v, System.Collections.IList elems);
        object SetTypeRemoveElements(object v, System.Collections.IList elems);
        object SetTypeAddRemoveElements(object v, System.Collections.IList addElems, System.Collections.IList removeElems);
        bool SetTypeCreate(ref object v, System.Collections.IList elems);
        IEnumerable<object> SetTypeElements(object v);
        bool IsVectorType { get; }
        void VectorTypeCountRange(out int minCount, out int maxCount);
        IType VectorTypeGetElementType(int index);
        IType VectorTypeGetElementType(object v, int index);
        int VectorTypeGetCount(object v);
        object VectorTypeGetElementValue(object v, int index);
        IEnumerable<object> VectorTypeGetElementValues(object v);
        /// <summary>
        /// Like SetTypeCreate, the vector edits write the value through ref or out and return
        /// success; the index addresses a position whose type VectorTypeGetElementType gives.
        /// </summary>
        bool VectorTypeSetElementValue(ref object v, object elem, int index);
        bool VectorTypeCreateValue(out object v, IEnumerable<object> elems);
        bool IsSmaller(object v1, object v2);
        IEnumerable<object> NextBiggerValues(object v);
        IEnumerable<object> NextSmallerValues(object v);
        IEnumerable<object> MaximalValues { get; }
        IEnumerable<object> MinimalValues { get; }
        IEnumerable<Type> Types { get; }
        IEnumerable<object> Values { get; }
        IEnumerable<object> GetValues(int maxNumber);
        IEqualityComparer<object> EqualityComparer { get; }
        /// <summary>
        /// RateIsValue and RateFromValueContainer give a double rating, where IsValue and
        /// FromValueContainer give a plain yes or no.
        /// </summary>
        double RateIsValue(object v);
        bool FromArbitraryValue(ref object v);
        bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv);
        bool FromValueContainer(object container, out object v);
        double RateFromValueContainer(object container);
        int NumberOfValues { get; }
        bool HasInRangeNumberOfValues(long min, long max);
        Bool3 SupportsStringToValue();
        Regex GetStringRepresentationRegex(string staticEnv, string dynEnv);
        object StringToValue(string s);
        /// <summary>
        /// TryStringToValue reports failure through its bool result; its second overload also takes
        /// staticEnv and dynEnv.
        /// </summary>
        bool TryStringToValue(string s, out object v);
        bool TryStringToValue(string s, out object v, string staticEnv, string dynEnv);
        string ValueToString(object o);
        string ValueToString(object o, string staticEnv, string dynEnv);
        string Unit { get; }
        bool TryGetDefaultValue(string viewName, out object defaultValue);
        IReadSet<string> DefaultValueViewPointSet { get; }
        event VoidFunctor<object, ITypeChangedEventArgs> Changed;
    }
}
