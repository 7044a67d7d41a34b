/*
 * Wraps an existing IType so that each member it overrides runs inside a scope opened by a
 * caller-supplied functor. Every override calls transactionFunctor to get an IDisposable,
 * delegates to the base decorator (or to Decorated directly), and disposes the scope when the call
 * returns or throws. Types derived from the wrapped one, such as the set element type and the
 * supertypes, are wrapped again with the same functor through ITypeServicePoint. The only shared
 * state is the two functors given at construction.
 */
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl
{
    /// <summary>
    /// Decorator over IType in which each overridden member gets its own scope. Scopes come from
    /// calling transactionFunctor anew on each access, so nested accesses open nested scopes.
    /// </summary>
    [ComVisible(false)]
    public class TransactionedTyped : DecoratorType
    {
        /// <summary>
        /// Called once per overridden member access. The IDisposable it returns marks the scope and
        /// is disposed by a using block. It also takes part in Equals and GetHashCode.
        /// </summary>
        Functor<IDisposable> transactionFunctor;
        /// <summary>
        /// Optional. Only the three-argument constructor sets it, so it is null for objects built
        /// through Create or the two-argument constructor.
        /// </summary>
        VoidFunctor<VoidFunctor> registerDisposerFunctor;

        /// <summary>
        /// Factory that falls back to the undecorated type. If either argument is null, baseType
        /// itself is returned, possibly null, so callers cannot assume they get a
        /// TransactionedTyped back.
        /// </summary>
        public static IType Create(IType baseType, Functor<IDisposable> transactionFunctor)
        {
            if (baseType == null || transactionFunctor == null)
                return baseType;
            return new TransactionedTyped(baseType, transactionFunctor);
        }

        public TransactionedTyped(IType baseType, Functor<IDisposable> transactionFunctor)
            : base(baseType)
        {
            this.transactionFunctor = transactionFunctor;
            ForwardHasInRangeNumberOfValues = true;
            ForwardEverything = true;
        }

        /// <summary>
        /// Same as the two-argument constructor, but also keeps a functor that receives the
        /// disposers passed to RegisterDisposer.
        /// </summary>
        public TransactionedTyped(IType baseType, Functor<IDisposable> transactionFunctor, VoidFunctor<VoidFunctor> registerDisposerFunctor)
            : base(baseType)
        {
            this.transactionFunctor = transactionFunctor;
            this.registerDisposerFunctor = registerDisposerFunctor;
            ForwardHasInRangeNumberOfValues = true;
            ForwardEverything = true;
        }

        /// <summary>
        /// Hands the disposer to registerDisposerFunctor. When that functor is null, the disposer
        /// is neither stored nor called.
        /// </summary>
        public override void RegisterDisposer(VoidFunctor disposer)
        {
            if (registerDisposerFunctor != null)
                registerDisposerFunctor(disposer);
        }

        /// <summary>
        /// Calls Decorated directly rather than the base implementation, but still inside a scope.
        /// </summary>
        public override string GetName(string staticEnv, string dynEnv)
        {
            using (transactionFunctor())
                return Decorated.GetName(staticEnv, dynEnv);
        }

        public override System.Collections.Generic.IEqualityComparer<object> EqualityComparer
        {
            get
            {
                using (transactionFunctor())
                    return base.EqualityComparer;
            }
        }

        /// <summary>
        /// Like the other plain overrides, the using block disposes the scope even if the base call
        /// throws, and the ref/out results come straight from the base.
        /// </summary>
        public override bool FromArbitraryValue(ref object v)
        {
            using (transactionFunctor())
                return base.FromArbitraryValue(ref v);
        }

        public override bool FromArbitraryValue(ref object v, string staticEnv, string dynEnv)
        {
            using (transactionFunctor())
                return base.FromArbitraryValue(ref v, staticEnv, dynEnv);
        }

        public override bool FromValueContainer(object container, out object v)
        {
            using (transactionFunctor())
                return base.FromValueContainer(container, out v);
        }

        public override bool IsRangeType
        {
            get 
            {
                using (transactionFunctor())
                    return base.IsRangeType;
            }
        }

        public override bool IsSetType
        {
            get
            {
                using (transactionFunctor())
                    return base.IsSetType;
            }
        }

        public override bool IsSmaller(object v1, object v2)
        {
            using (transactionFunctor())
                return base.IsSmaller(v1, v2);
        }

        public override bool IsValue(object v)
        {
            using (transactionFunctor())
                return base.IsValue(v);
        }

        public override double RateIsValue(object v)
        {
            using (transactionFunctor())
                return base.RateIsValue(v);
        }

        public override bool IsVectorType
        {
            get
            {
                using (transactionFunctor())
                    return base.IsVectorType;
            }
        }

        public override System.Collections.Generic.IEnumerable<object> MaximalValues
        {
            get
            {
                using (transactionFunctor())
                    return base.MaximalValues;
            }
        }

        public override System.Collections.Generic.IEnumerable<object> MinimalValues
        {
            get
            {
                using (transactionFunctor())
                    return base.MinimalValues;
            }
        }

        public override System.Collections.Generic.IEnumerable<object> NextBiggerValues(object v)
        {
            using (transactionFunctor())
                return base.NextBiggerValues(v);
        }

        public override System.Collections.Generic.IEnumerable<object> NextSmallerValues(object v)
        {
            using (transactionFunctor())
                return base.NextSmallerValues(v);
        }

        /// <summary>
        /// Both the read and the write open their own scope, so a read followed by a write runs in
        /// two separate scopes.
        /// </summary>
        public override int NumberOfValues
        {
            get
            {
                using (transactionFunctor())
                    return base.NumberOfValues;
            }
            set
            {
                using (transactionFunctor())
                    base.NumberOfValues = value;
            }
        }

        public override object RangeTypeLowerBound
        {
            get
            {
                using (transactionFunctor())
                    return base.RangeTypeLowerBound;
            }
        }

        public override bool RangeTypeLowerBoundIncluded
        {
            get
            {
                using (transactionFunctor())
                    return base.RangeTypeLowerBoundIncluded;
            }
        }

        public override object RangeTypeUpperBound
        {
            get
            {
                using (transactionFunctor())
                    return base.RangeTypeUpperBound;
            }
        }

        public override bool RangeTypeUpperBoundIncluded
        {
            get
            {
                using (transactionFunctor())
                    return base.RangeTypeUpperBoundIncluded;
            }
        }

        public override double RateFromValueContainer(object container)
        {
            using (transactionFunctor())
                return base.RateFromValueContainer(container);
        }

        public override object SetTypeAddElements(object v, System.Collections.IList elems)
        {
            using (transactionFunctor())
                return base.SetTypeAddElements(v, elems);
        }

        public override object SetTypeAddRemoveElements(object v, System.Collections.IList addElems, System.Collections.IList removeElems)
        {
            using (transactionFunctor())
                return base.SetTypeAddRemoveElements(v, addElems, removeElems);
        }

        public override bool SetTypeCreate(ref object v, System.Collections.IList elems)
        {
            using (transactionFunctor())
                return base.SetTypeCreate(ref v, elems);
        }

        public override bool SetTypeElementIsInSet(object v, object elem)
        {
            using (transactionFunctor())
                return base.SetTypeElementIsInSet(v, elem);
        }

        public override System.Collections.Generic.IEnumerable<object> SetTypeElements(object v)
        {
            using (transactionFunctor())
                return base.SetTypeElements(v);
        }

        /// <summary>
        /// The element type is wrapped with the same transactionFunctor before it is returned, so
        /// queries made later on the element type also run inside scopes. The wrapping call itself
        /// runs inside the scope opened here.
        /// </summary>
        public override IType SetTypeElementType
        {
            get
            {
                using (transactionFunctor())
                    return ITypeServicePoint.TransactionedTypeForType(base.SetTypeElementType, transactionFunctor);
            }
        }

        public override bool SetTypeIsOrderDependent
        {
            get
            {
                using (transactionFunctor())
                    return base.SetTypeIsOrderDependent;
            }
        }

        public override object SetTypeRemoveElements(object v, System.Collections.IList elems)
        {
            using (transactionFunctor())
                return base.SetTypeRemoveElements(v, elems);
        }

        public override bool SetTypeSupportsMultipleOccurrences
        {
            get
            {
                using (transactionFunctor())
                    return base.SetTypeSupportsMultipleOccurrences;
            }
        }

        public override object StringToValue(string s)
        {
            using (transactionFunctor())
                return base.StringToValue(s);
        }

        /// <summary>
        /// Because this getter is an iterator (yield return), reading the property runs no code.
        /// The scope opens on the first MoveNext and stays open across all yields until enumeration
        /// finishes or the enumerator is disposed. Each supertype is wrapped with the same functor
        /// as it is yielded.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<IType> SuperTypes
        {
            get
            {
                using (transactionFunctor())
                {
                    foreach(IType t in base.SuperTypes)
                        yield return ITypeServicePoint.TransactionedTypeForType(t, transactionFunctor);
                }
            }
            set
            {
                using (transactionFunctor())
                    base.SuperTypes = value;
            }
        }

        /// <summary>
        /// The result is the base text in a fixed wrapper. For example, a base ToString of "Int"
        /// gives "TransactionedType(Int)". The base call runs inside the scope.
        /// </summary>
        public override string ToString()
        {
            using (transactionFunctor())
            { 
                System.Text.StringBuilder b = new System.Text.StringBuilder();
                b.Append("TransactionedType(");
                b.Append(base.ToString());
                b.Append(")");
                return b.ToString();
            }
        }

        public override bool TryStringToValue(string s, out object v)
        {
            using (transactionFunctor())
                return base.TryStringToValue(s, out v);
        }

        public override bool TryStringToValue(string s, out object v, string staticEnv, string dynEnv)
        {
            using (transactionFunctor())
                return base.TryStringToValue(s, out v, staticEnv, dynEnv);
        }

        public override System.Collections.Generic.IEnumerable<Type> Types
        {
            get
            {
                using (transactionFunctor())
                    return base.Types;
            }
            set
            {
                using (transactionFunctor())
                    base.Types = value;
            }
        }

        /// <summary>
        /// The base sequence is copied into a new List while the scope is still open, so the
        /// underlying enumeration happens inside the scope. The caller then enumerates the copy
        /// after the scope has closed. A null result from the base is passed through as null.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Object> Values
        {
            get
            {
                using (transactionFunctor())
                {
                    var v = base.Values;
                    if (v == null)
                        return null;
                    else
                        return new System.Collections.Generic.List<object>(v);
                }
            }
            set
            {
                using (transactionFunctor())
                    base.Values = value;
            }
        }

        /// <summary>
        /// Same copying rule as Values: the sequence returned for maxNumber is materialised into a
        /// List inside the scope, and a null result stays null.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<Object> GetValues(int maxNumber)
        {
            using (transactionFunctor())
            {
                var v = base.GetValues(maxNumber);
                if (v == null)
                    return null;
                else
                    return new System.Collections.Generic.List<object>(v);
            }
        }

        /// <summary>
        /// Forwarded like the rest. The constructors set ForwardHasInRangeNumberOfValues on the
        /// base decorator.
        /// </summary>
        public override bool HasInRangeNumberOfValues(long min, long max)
        {
            using (transactionFunctor())
                return base.HasInRangeNumberOfValues(min, max);
        }

        public override string ValueToString(Object o)
        {
            using (transactionFunctor())
                return base.ValueToString(o);
        }

        public override string ValueToString(object o, string staticEnv, string dynEnv)
        {
            using (transactionFunctor())
                return base.ValueToString(o, staticEnv, dynEnv);
        }

        public override System.Text.RegularExpressions.Regex GetStringRepresentationRegex(string staticEnv, string dynEnv)
        {
            using (transactionFunctor())
                return base.GetStringRepresentationRegex(staticEnv, dynEnv);
        }

        /// <summary>
        /// Only the getter is wrapped in a scope.
        /// </summary>
        public override string Unit
        {
            get
            {
                using (transactionFunctor())
                {
                    return base.Unit;
                }
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Two wrappers are equal when their Decorated types are equal and their transactionFunctor
        /// delegates are equal. Delegate equality means the same method on the same target.
        /// registerDisposerFunctor is ignored, and no scope is opened here.
        /// </summary>
        public override bool Equals(object obj)
        {
            TransactionedTyped tt = obj as TransactionedTyped;
            if (tt == null)
                return false;
            return Object.Equals(Decorated, tt.Decorated) &&
                Object.Equals(transactionFunctor, tt.transactionFunctor);
        }

        /// <summary>
        /// Mixes the decorated type's hash with the functor's hash, consistent with the fields
        /// compared in Equals. For example, with Decorated null and a functor hash of 5, the result
        /// is 17 * 11 + 5 = 192. With a decorated hash of 3 and a functor hash of 5, it is 3 * 11 +
        /// 5 = 38.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = 17;
            // A null Decorated keeps the seed 17 in place of a decorated hash.
            if (Decorated != null)
                hc = Decorated.GetHashCode();
            hc *= 11;
            // transactionFunctor is dereferenced without a null check.
            hc += transactionFunctor.GetHashCode();
            return hc;
        }

    }

}
