/*
 * Describes a vector value of fixed length whose elements all share one element type, with the
 * length given per object by countFunctor. RateIsValue and TryStringToValue both hold a value to
 * exactly that length: rating gives the lowest element rating, and parsing splits the string and
 * parses each part with the element type. ValueToString joins the element strings with the shared
 * separator. Values are List<TValue>, as CreateValue, TryStringToValue and Types show, and
 * SetElementValue depends on that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
namespace torneTec.Common.Foundation.BasicDataStructures.ITypeImpl.Generic.Internal
{
    internal sealed class VectorType<T, TValue> : VectorTypeBase<T, TValue>
    {
        /// <summary>
        /// Used for every index; GetElementType ignores its argument and returns this one type.
        /// </summary>
        private readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> elementType;

        /// <summary>
        /// Gives the exact element count for a given obj; it is called again on each rating or
        /// parse, so the length can differ from object to object.
        /// </summary>
        private readonly torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, int> countFunctor;

        public VectorType(torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> elementType, torneTec.Common.Foundation.BasicDataStructureInterfaces.Functor<T, int> countFunctor)
        {
            this.elementType = elementType;
            this.countFunctor = countFunctor;
        }

        public override double RateIsValue(T obj, System.Collections.Generic.IEnumerable<TValue> v)
        {
            int count = this.countFunctor(obj);
            double lowestRating = 1.0;
            int elementCount = 0;
            foreach (TValue current in v)
            {
                elementCount++;
                // Stops as soon as there is one element too many, without walking the rest of v.
                if (elementCount > count)
                {
                    return 0.0;
                }
                double rating = this.elementType.RateIsValue(obj, current);
                if (rating < lowestRating)
                {
                    lowestRating = rating;
                }
            }
            // Example: count 3 with ratings 0.9, 0.5 and 1.0 gives 0.5, while only two elements
            // give 0.0. An empty v with count 0 gives 1.0.
            if (elementCount == count)
            {
                return lowestRating;
            }
            return 0.0;
        }

        public override bool TryStringToValue(T obj, string s, out System.Collections.Generic.IEnumerable<TValue> v, string staticEnv, string dynEnv)
        {
            System.Collections.Generic.IEnumerable<string> enumerable = torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.SplitStringToVector(s);
            int minCount;
            int maxCount;
            // Min and max are both countFunctor(obj), so the string must split into exactly that
            // many parts.
            this.CountRange(obj, out minCount, out maxCount);
            if (!torneTec.Common.Foundation.BasicDataStructures.Enumerable.CompareEnumerables.HasInRangeCountValues<string>(enumerable, minCount, maxCount))
            {
                v = null;
                return false;
            }
            // The capacity is the exact count, since the range check above has passed.
            System.Collections.Generic.IList<TValue> list = new System.Collections.Generic.List<TValue>(maxCount);
            foreach (string current in enumerable)
            {
                TValue item;
                // A single part that fails to parse fails the whole vector, with v set to null.
                if (!this.elementType.TryStringToValue(obj, current, out item, staticEnv, dynEnv))
                {
                    v = null;
                    return false;
                }
                list.Add(item);
            }
            // v is a List<TValue>, which the cast in SetElementValue relies on.
            v = list;
            return true;
        }

        public override string ValueToString(T obj, System.Collections.Generic.IEnumerable<TValue> v, string staticEnv, string dynEnv)
        {
            return this.ValueToStringBuilder(obj, v, staticEnv, dynEnv);
        }

        private string ValueToStringBuilder(T obj, System.Collections.Generic.IEnumerable<TValue> o, string staticEnv, string dynEnv)
        {
            string vectorToStringSeparator = torneTec.Common.Foundation.BasicDataStructureInterfaces.ITypeServicePoint.VectorToStringSeparator;
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            bool isFirst = true;
            // All elements share one type, so index 0 stands for all of them.
            torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> elementType = this.GetElementType(0);
            foreach (TValue current in o)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    // The separator goes before every element but the first; an empty vector gives
                    // an empty string.
                    stringBuilder.Append(vectorToStringSeparator);
                }
                stringBuilder.Append(elementType.ValueToString(obj, current, staticEnv, dynEnv));
            }
            return stringBuilder.ToString();
        }

        public override System.Collections.Generic.IEnumerable<System.Type> Types(T obj)
        {
            yield return typeof(System.Collections.Generic.List<TValue>);
        }

        public override void CountRange(T obj, out int minCount, out int maxCount)
        {
            int count = this.countFunctor(obj);
            minCount = count;
            maxCount = count;
        }

        public override torneTec.Common.Foundation.BasicDataStructureInterfaces.GenericIType.IType<T, TValue> GetElementType(int index)
        {
            return this.elementType;
        }

        public override bool SetElementValue(T obj, ref System.Collections.Generic.IEnumerable<TValue> v, TValue elem, int index)
        {
            ((System.Collections.Generic.List<TValue>)v)[index] = elem;
            // Always reports success; the cast above needs v to be a List<TValue>, and index must
            // be within its bounds.
            return true;
        }

        public override bool CreateValue(T obj, out System.Collections.Generic.IEnumerable<TValue> v, System.Collections.Generic.IEnumerable<TValue> elems)
        {
            // Copies elems into a new list without checking its length against countFunctor.
            v = System.Linq.Enumerable.ToList<TValue>(elems);
            return true;
        }
    }
}
