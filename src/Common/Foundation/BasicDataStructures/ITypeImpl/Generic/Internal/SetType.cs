/*
 * Describes unordered sets of elements of a generic element type, stored as HashSet<TValue>.
 * Parsing, formatting, conversion and rating all work element by element through ElementType. A
 * single element that converts on its own can stand in for a one-element set. Set operations build
 * a new HashSet and return it, so duplicates collapse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal
{
    internal sealed class SetType<T, TValue> : SetTypeBase<T, TValue>
    {
        internal SetType(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> elementType)
        {
            this.ElementType = elementType;
        }

        public override bool FromArbitraryValue(T obj, ref object o, string staticEnv, string dynEnv)
        {
            // If the value is not already accepted as a set, it is tried as a single element. For
            // example, an element-typed value v becomes the set {v}.
            if (!base.FromArbitraryValue(obj, ref o, staticEnv, dynEnv))
            {
                object element = o;
                if (!this.ElementType.FromArbitraryValue(obj, ref element, string.Empty, null))
                {
                    return false;
                }
                o = new System.Collections.Generic.HashSet<TValue>
                {
                    (TValue)element
                };
            }
            return true;
        }

        public override double RateIsValue(T obj, System.Collections.Generic.IEnumerable<TValue> v)
        {
            // Every element must rate above 0.8 for the set to rate 1.0; otherwise the set rates
            // 0.0. An empty set rates 1.0.
            return System.Linq.Enumerable.All<TValue>(v, (TValue e) => 0.8d < this.ElementType.RateIsValue(obj, e)) ? 1.0d : 0.0d;
        }

        public override bool TryStringToValue(T obj, string s, out System.Collections.Generic.IEnumerable<TValue> v, string staticEnv, string dynEnv)
        {
            v = System.Linq.Enumerable.Empty<TValue>();
            // Null, empty or whitespace-only text parses as the empty set.
            if (string.IsNullOrWhiteSpace(s))
            {
                return true;
            }
            // The separator is trimmed, and each of its characters splits the text. Blank pieces
            // are dropped, and each remaining piece is trimmed and converted in the "Edit"
            // environment.
            System.Collections.Generic.IEnumerable<TValue> enumerable = System.Linq.Enumerable.ToList<TValue>(System.Linq.Enumerable.Select<string, TValue>(System.Linq.Enumerable.Where<string>(s.Split(torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.SetToStringSeparator.Trim().ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries), (string x) => !string.IsNullOrWhiteSpace(x)), delegate(string x)
            {
                object element = x.Trim();
                if (!this.ElementType.FromArbitraryValue(obj, ref element, "Edit", null))
                {
                    // A piece that fails to convert becomes default(TValue), which marks the whole
                    // parse as failed.
                    return default(TValue);
                }
                return (TValue)element;
            }));
            bool success = !System.Linq.Enumerable.Contains<TValue>(enumerable, default(TValue));
            if (success)
            {
                v = enumerable;
            }
            return success;
        }

        public override string ValueToString(T obj, System.Collections.Generic.IEnumerable<TValue> v, string staticEnv, string dynEnv)
        {
            // Joins the element strings with the same SetToStringSeparator that TryStringToValue
            // splits on.
            return torneTec.Common.Foundation.BasicDataStructures.Enumerable.CompareEnumerables.ToString(v, (object x) => this.ElementType.ValueToString(obj, (TValue)x, staticEnv, dynEnv), torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.SetToStringSeparator);
        }

        public override System.Collections.Generic.IEnumerable<System.Type> Types(T obj)
        {
            yield return typeof(System.Collections.Generic.HashSet<TValue>);
        }

        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> ElementType
        {
            get;
        }

        /// <summary>
        /// Additions are applied before removals, so an element in both lists ends up absent.
        /// Example: {1,2}, add {3}, remove {3,1} gives {2}.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<TValue> AddRemoveElements(T obj, System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> addElems, System.Collections.Generic.IEnumerable<TValue> removeElems)
        {
            System.Collections.Generic.HashSet<TValue> hashSet = new System.Collections.Generic.HashSet<TValue>(v);
            foreach (TValue addElem in addElems)
            {
                hashSet.Add(addElem);
            }
            foreach (TValue removeElem in removeElems)
            {
                hashSet.Remove(removeElem);
            }
            return hashSet;
        }

        /// <summary>
        /// Duplicates in elems collapse in the new HashSet, and this method always reports success.
        /// </summary>
        public override bool Create(T obj, ref System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> elems)
        {
            v = new System.Collections.Generic.HashSet<TValue>(elems);
            return true;
        }

        /// <summary>
        /// Both answers are fixed and match the HashSet storage: elements have no order and no
        /// repeats.
        /// </summary>
        public override bool IsOrderDependent(T obj)
        {
            return false;
        }

        public override bool SupportsMultipleOccurrences(T obj)
        {
            return false;
        }
    }
}
