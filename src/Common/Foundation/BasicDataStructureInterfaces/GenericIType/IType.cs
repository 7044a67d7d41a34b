using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType
{
    /// <summary>
    /// The members of a value type for owner objects of type T that do not depend on the value type.
    /// </summary>
    [ComVisible(false)]
    public interface IType<T>
    {
        IEnumerable<IType> SuperTypes(T obj);
        string GetName(T obj, string staticEnv, string dynEnv);
        IEnumerable<Type> Types(T obj);
        int NumberOfValues(T obj);
        bool HasInRangeNumberOfValues(T obj, long min, long max);
        Regex GetStringRepresentationRegex(T obj, string staticEnv, string dynEnv);
        string Unit(T obj);
        Bool3 SupportsStringToValue(T obj);
        IReadSet<string> DefaultValueViewPointSet(T obj);
    }

    /// <summary>
    /// The type of the values TValue a property has on an owner object of type T; the generic
    /// counterpart of <see cref="BasicDataStructureInterfaces.IType"/>.
    /// </summary>
    [ComVisible(false)]
    public interface IType<T, TValue> : IType<T>, IGenericEventSource<object, TypeChangedEventArgs<T>>
    {
        double RateIsValue(T obj, TValue v);
        bool TryStringToValue(T obj, string s, out TValue v, string staticEnv, string dynEnv);
        string ValueToString(T obj, TValue v, string staticEnv, string dynEnv);
        IEnumerable<TValue> Values(T obj);
        IEqualityComparer<TValue> EqualityComparer(T obj);
        bool FromArbitraryValue(T obj, ref object v, string staticEnv, string dynEnv);
        bool FromValueContainer(T obj, object container, out TValue v);
        double RateFromValueContainer(T obj, object container);
        bool IsSmaller(T obj, TValue v1, TValue v2);
        IEnumerable<TValue> NextBiggerValues(T obj, TValue v);
        IEnumerable<TValue> NextSmallerValues(T obj, TValue v);
        IEnumerable<TValue> MaximalValues(T obj);
        IEnumerable<TValue> MinimalValues(T obj);
        bool TryGetDefaultValue(T obj, string viewName, out TValue defaultValue);
    }

    /// <summary>
    /// A value type whose values lie between a lower and an upper bound, each included or not.
    /// </summary>
    [ComVisible(false)]
    public interface IRangeType<T, TValue> : IType<T, TValue>
    {
        TValue LowerBound(T obj);
        TValue UpperBound(T obj);
        bool LowerBoundIncluded(T obj);
        bool UpperBoundIncluded(T obj);
    }

    /// <summary>
    /// A value type whose values are sets of elements of ElementType.
    /// </summary>
    [ComVisible(false)]
    public interface ISetType<T, TValue> : IType<T, IEnumerable<TValue>>
    {
        IType<T, TValue> ElementType { get; }
        bool IsOrderDependent(T obj);
        bool SupportsMultipleOccurrences(T obj);
        IEnumerable<TValue> AddElements(T obj, IEnumerable<TValue> v, IEnumerable<TValue> elems);
        IEnumerable<TValue> RemoveElements(T obj, IEnumerable<TValue> v, IEnumerable<TValue> elems);
        IEnumerable<TValue> AddRemoveElements(T obj, IEnumerable<TValue> v, IEnumerable<TValue> addElems, IEnumerable<TValue> removeElems);
        bool Create(T obj, ref IEnumerable<TValue> v, IEnumerable<TValue> elems);
    }

    /// <summary>
    /// A value type whose values are vectors; each position has its own element type.
    /// </summary>
    [ComVisible(false)]
    public interface IVectorType<T, TValue> : IType<T, IEnumerable<TValue>>
    {
        void CountRange(T obj, out int minCount, out int maxCount);
        IType<T, TValue> GetElementType(int index);
        IType<T, TValue> GetElementType(IEnumerable<TValue> v, int index);
        bool SetElementValue(T obj, ref IEnumerable<TValue> v, TValue elem, int index);
        bool CreateValue(T obj, out IEnumerable<TValue> v, IEnumerable<TValue> elems);
    }

    /// <summary>
    /// A generic value type that can be turned into a non-generic <see cref="BasicDataStructureInterfaces.IType"/>
    /// for one owner object.
    /// </summary>
    [ComVisible(false)]
    public interface IAdaptableType<T>
    {
        IType Adapt(T entity = default(T));
    }
}
