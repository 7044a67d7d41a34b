/*
 * Provides extension and helper methods over generic and non-generic enumerables: element-wise
 * equality and hashing, counting and count bounds, index access, membership tests, filtering,
 * duplicates, mapping, concatenation, string rendering, splitting and grouping. Many methods take
 * a new enumerator from their input and hand it to the matching CompareEnumerators method, which
 * does the element-by-element work. Counting, bound and index methods first check for ICollection
 * or IList and use Count or the indexer, so no walk of the sequence is needed. The generic count
 * and bound methods fall back to their non-generic overloads. The nested
 * EnumerableEqualityComparer lets an IEqualityComparer<T> compare and hash values that are
 * sequences of R by their elements.
 */
using System;
using System.Text;
using System.Collections.Generic;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using System.Collections;
using torneTec.Common.Foundation.BasicDataStructures.Enumerator;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerable
{
    [ComVisible(false)]
    public static class CompareEnumerables
    {
        /// <summary>
        /// Passes a null functor on; what a null functor means is decided by
        /// CompareEnumerators.AreEqual.
        /// </summary>
        public static bool AreEqual<T>(this IEnumerable<T> eN1, IEnumerable<T> eN2)
        {
            return AreEqual(eN1, eN2, null);
        }

        /// <summary>
        /// Fresh enumerators are taken from both sequences on each call; the element-wise
        /// comparison itself is done by CompareEnumerators.AreEqual.
        /// </summary>
        public static bool AreEqual<T>(this IEnumerable<T> eN1, IEnumerable<T> eN2,Functor<T,T,bool> equalFunctor) 
        {
            return CompareEnumerators.AreEqual(eN1.GetEnumerator(), eN2.GetEnumerator(), equalFunctor);
        }

        /// <summary>
        /// Same comparison, but bounded by maxCount and returning a Bool3; how the bound and the
        /// result are produced is decided by CompareEnumerators.AreEqual.
        /// </summary>
        public static Bool3 AreEqual<T>(this IEnumerable<T> eN1, IEnumerable<T> eN2, Functor<T,T,bool> equalFunctor, ulong maxCount)
        {
            return CompareEnumerators.AreEqual(eN1.GetEnumerator(), eN2.GetEnumerator(), equalFunctor,maxCount); 
        }

        /// <summary>
        /// Non-generic variant for System.Collections.IEnumerable, comparing the elements as object
        /// through the given functor.
        /// </summary>
        public static bool AreEqualTypeless(this System.Collections.IEnumerable eN1, System.Collections.IEnumerable eN2,Functor<object,object,bool> equalFunctor)
        {
            return CompareEnumerators.AreEqualTypeless(eN1.GetEnumerator(), eN2.GetEnumerator(), equalFunctor);
        }

        // methods to calculate the hash code from enumerables

        public static int CalculateHashCode<T>(this IEnumerable<T> eN,Functor<T,int> hashFunctor)
        {
            // Hashing is done by CompareEnumerators over a new enumerator of eN, with hashFunctor
            // passed along for the elements.
            return CompareEnumerators.CalculateHashCode(eN.GetEnumerator(),hashFunctor);

        }

        /// <summary>
        /// Equality comparer for values of T that may be sequences of R. When both values are
        /// IEnumerable&lt;R&gt;, they are compared and hashed element by element through the R
        /// comparer; otherwise the values' own Equals and GetHashCode are used.
        /// </summary>
        public class EnumerableEqualityComparer<T,R> : IEqualityComparer<T>
        {
            /// <summary>
            /// Element comparer for R, used by Equals as the element test and by GetHashCode as the
            /// element hash.
            /// </summary>
            IEqualityComparer<R> comparer;

            public EnumerableEqualityComparer(IEqualityComparer<R> comp)
            {
                // A null comparer is replaced by EqualityComparer<R>.Default, so the field is
                // never null after construction.
                if (comp == null)
                {
                    comp = EqualityComparer<R>.Default;
                }

                comparer = comp;

            }

            /// <summary>
            /// Falls back to object Equals as soon as either value is not an IEnumerable&lt;R&gt;,
            /// which includes a null value. Only when both are sequences of R are their elements
            /// compared.
            /// </summary>
            public bool Equals(T x, T y) 
            {
                IEnumerable<R> enX = x as IEnumerable<R>;
                IEnumerable<R> enY = y as IEnumerable<R>;

                if (enX == null || enY == null)
                {
                    // Example: x is a string and y is null, so x.Equals(null) is returned. If x is
                    // null and y is non-null, the next line calls y.Equals(null).
                    if (x != null) return x.Equals(y);

                    if (y != null) return y.Equals(x);

                    // Both values are null here, and two nulls count as equal.
                    return true;
                }
                else
                {
                    // comparer.Equals is passed as a method group and serves as the
                    // Functor<R,R,bool> element test.
                    return CompareEnumerables.AreEqual(enX, enY, comparer.Equals);
                }
            }

            /// <summary>
            /// Sequences of R are hashed from their elements through the R comparer, matching the
            /// element-wise Equals above; any other value uses its own GetHashCode.
            /// </summary>
            public int GetHashCode(T obj) 
            {
                IEnumerable<R> eN = obj as IEnumerable<R>;

                if (eN != null)
                {
                    return CompareEnumerables.CalculateHashCode(eN, comparer.GetHashCode);
                }
                else
                {
                    return obj.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Factory for the nested comparer; passing null for comparer selects default equality for
        /// R.
        /// </summary>
        public static IEqualityComparer<T> GetEqualityComparer<T,R>(IEqualityComparer<R> comparer)
        {
            return new EnumerableEqualityComparer<T,R>(comparer);
        }

        /// <summary>
        /// counts the number of values in an IEnumerable<T>. In case IEnumerable<T> is a list or collection,
        /// the property Count is used and no run through the stream is necessary
        /// WARNING: will not work with IEnumerable<T> for uninitialized enumerators (i.e. those that need a call to the Reset() method)
        /// in those cases the count will not be correct, or an exception will be thrown
        /// </summary>
        /// <param name="eN"></param>
        public static int Count<T>(IEnumerable<T> eN)
        {
            // ICollection<T> is checked first because a generic collection, such as HashSet<T>,
            // need not implement the non-generic ICollection that the fallback tests.
            ICollection<T> c = eN as ICollection<T>;
            if (c != null)
            {
                return c.Count;
            }
            else
            {
                // The cast only selects the non-generic overload. A null eN also reaches it and
                // yields 0.
                return CompareEnumerables.Count((IEnumerable)eN);
            }
        }

        public static long Count1<T>(this IEnumerable<T> eN)
        {
            // Extension form of Count<T>, returning its int result widened to long.
            return Count<T>(eN);
        }

        /// <summary>
        /// counts the number of values in an IEnumerable. In case IEnumerable is a list or collection,
        /// the property Count is used and no run through the stream is necessary
        /// WARNING: will not work with IEnumerable for uninitialized enumerators (i.e. those that need a call to the Reset() method)
        /// in those cases the count will not be correct, or an exception will be thrown
        /// </summary>
        /// <param name="eN"></param>
        public static int Count(IEnumerable eN)
        {
            ICollection c = eN as ICollection;
            if (c != null)
            {
                return c.Count;
            }
            else if (eN == null)
            {
                return 0;
            }
            else
            {
                // CompareEnumerators.Count walks a new enumerator of eN; its result is narrowed to
                // int to match the return type.
                return (int)CompareEnumerators.Count(eN.GetEnumerator());
            }
        }

        public static long Count1(this IEnumerable eN)
        {
            return Count(eN);
        }

        /// <summary>
        /// Stops reading once maxCount elements have been seen, so no more than maxCount items are
        /// pulled. Example: with maxCount 3, five items return 3 right after the third item, and
        /// two items return 2. With maxCount 0, a non-empty sequence returns 0 after reading one
        /// element.
        /// </summary>
        public static long Count1(this IEnumerable eN, long maxCount)
        {
            long n = 0;

            foreach (var v in eN)
            {
                n++;
                if (n >= maxCount)
                {
                    return maxCount;
                }
            }

            // A postfix increment yields the value before it is incremented, so this returns n.
            return n++;
        }


        /// <summary>
        /// analyzes, if an IEnumerable<T> has at least n (n is long) objects
        /// </summary>
        /// <param name="eN"></param>
        /// <param name="n"></param>
        public static bool HasAtLeastCountValues<T>(this IEnumerable<T> eN, long n)
        {
            // Count answers directly for generic collections; any other sequence is passed to the
            // non-generic overload.
            ICollection<T> c = eN as ICollection<T>;
            if (c != null)
            {
                return (c.Count >= n);
            }
            else
            {
                return CompareEnumerables.HasAtLeastCountValues((IEnumerable)eN, n);
            }
        }

        /// <summary>
        /// A null enumerable yields false for any n, even for n 0 or below. An empty collection
        /// yields true for n 0.
        /// </summary>
        public static bool HasAtLeastCountValues(this IEnumerable eN, long n)
        {
            ICollection c = eN as ICollection;
            if (c != null)
            {
                return (c.Count >= n);
            }
            else if (eN == null)
            {
                return false;
            }
            else
            {
                return CompareEnumerators.HasAtLeastCountValues(eN.GetEnumerator(), n);
            }
        }

        /// <summary>
        /// analyzes, if an IEnumerable<T> has at most n (n is long) objects
        /// </summary>
        /// <param name="eN"></param>
        /// <param name="n"></param>
        public static bool HasAtMostCountValues<T>(this IEnumerable<T> eN, long n)
        {
            ICollection<T> c = eN as ICollection<T>;
            if (c != null)
            {
                return (c.Count <= n);
            }

            // Non-collections fall through to the non-generic check, which reads at most n + 1
            // elements.
            return CompareEnumerables.HasAtMostCountValues((IEnumerable)eN, n);

        }

        public static bool HasAtMostCountValues(this IEnumerable eN, long n)
        {
            // At most n is the negation of at least n + 1. Example: for n 2 on three items, at
            // least 3 holds, so the result is false. A null eN makes at least false, so it yields
            // true.
            return (!HasAtLeastCountValues(eN, n + 1));
        }


        /// <summary>
        /// analyzes, if an IEnumerable<T> has at least min and at most max (min,max are long) objects
        /// </summary>
        /// <param name="eN"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public static bool HasInRangeCountValues<T>(this IEnumerable<T> eN, long min, long max)
        {
            ICollection<T> c = eN as ICollection<T>;
            if (c != null)
            {
                long n = c.Count;

                // Both bounds are inclusive. If min is greater than max, no count satisfies the
                // range.
                return (min <= n && n <= max);
            }
            else
            {
                return CompareEnumerables.HasInRangeCountValues((IEnumerable)eN, min, max);
            }
        }

        public static bool HasInRangeCountValues(this IEnumerable eN, long min, long max)
        {
            ICollection c = eN as ICollection;
            if (c != null)
            {
                int n = c.Count;

                return (min <= n && n <= max);
            }
            else if (eN == null)
            {
                return false;
            }
            else
            {
                // Sequences that are not collections are checked by CompareEnumerators over a new
                // enumerator.
                return CompareEnumerators.HasInRangeCountValues(eN.GetEnumerator(), min, max);
            }
        }


        // accessing an element in the enumerable: if the enumerable implements the IList, it is used to access the index
        // directly, otherwise the enumerable is traversed to get the item..
        public static bool TryAccessIndex<T>(this IEnumerable<T> eN,int index, out T v)
        {
            // A negative index fails before any enumeration starts, with v set to default.
            if (index < 0)
            {
                v = default(T);
                return false;
            }

            IList<T> lI = eN as IList<T>;

            if (lI != null)
            {
                // The indexer is read only when index is below Count. Otherwise v is set to
                // default and false is returned.
                bool inRange = (lI.Count > index);
                if (inRange)
                {
                    v = lI[index];
                    return inRange;
                }
                else
                {
                    v = default(T);
                    return inRange; 
                }
            }
            else
            {
                // Walks the sequence, counting positions from 0, and returns as soon as position
                // index is reached, so later elements are never read. Example: index 2 on a, b, c,
                // d returns c after reading three elements.
                int n = 0;
                foreach (T e in eN)
                {
                    if (n == index)
                    {
                        v = e;
                        return true;
                    }

                    n++;
                }

                // index not found: return default value
                v = default(T);
                return false;
            }
        }

        public static T AccessIndex<T>(this IEnumerable<T> eN, int index)
        {
            T obj;
            // Throws when TryAccessIndex fails, which covers negative indexes as well as sequences
            // that are too short.
            if (TryAccessIndex<T>(eN, index, out obj))
            {
                return obj;
            }
            else
            {
                // The enumerable and the index are passed to ExceptionBase along with the message.
                throw new ExceptionBase("Enumerable does not have enough elements for index", null, eN, index);
            }
        }

        /// <summary>
        /// Returns defaultValue in exactly the cases where the overload above throws.
        /// </summary>
        public static T AccessIndex<T>(this IEnumerable<T> eN, int index, T defaultValue)
        {
            T obj;
            if (TryAccessIndex<T>(eN, index, out obj))
            {
                return obj;
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Mirror of TryAccessIndex for the non-generic IList and IEnumerable. A miss sets v to
        /// null.
        /// </summary>
        public static bool TryAccessIndexTypeless(this System.Collections.IEnumerable eN, int index, out object v)
        {
            if (index < 0)
            {
                v = null;
                return false;
            }

            System.Collections.IList lI = eN as System.Collections.IList;

            if (lI != null)
            {
                bool inRange = (lI.Count > index);
                if (inRange)
                {
                    v = lI[index];
                    return inRange;
                }
                else
                {
                    v = default(object);
                    return inRange;
                }
            }
            else
            {
                int n = 0;
                foreach (object e in eN)
                {
                    if (n == index)
                    {
                        v = e;
                        return true;
                    }

                    n++;
                }

                // index not found: return default value
                v = null;
                return false;
            }
        }

        public static object AccessIndexTypeless(this IEnumerable eN, int index)
        {
            object obj;
            if (TryAccessIndexTypeless(eN, index, out obj))
            {
                return obj;
            }
            else
            {
                throw new ExceptionBase("Enumerable does not have enough elements for index", null, eN, index);
            }
        }

        public static object AccessIndexTypeless(this IEnumerable eN, int index, object defaultValue)
        {
            object obj;
            if (TryAccessIndexTypeless(eN, index, out obj))
            {
                return obj;
            }
            else
            {
                return defaultValue;
            }
        }


        /// <summary>
        /// Uses IReadSet&lt;T&gt;.IsIn when eN is such a set. Otherwise it falls back to a linear
        /// scan with EqualityComparer&lt;T&gt;.Default, whose equality may differ from the set's
        /// own.
        /// </summary>
        public static bool IsInQuick<T>(IEnumerable<T> eN, T v)
        {
            IReadSet<T> set = eN as IReadSet<T>;
            if (set != null)
            {
                return set.IsIn(v);
            }
            else
            {
                return IsIn(eN, v);
            }
        }

        public static bool IsIn<T>(this IEnumerable<T> eN, T v)
        {
            return CompareEnumerables.IsIn(eN, v, EqualityComparer<T>.Default);
        }

        public static bool IsIn<T>(this IEnumerable<T> eN, T v,IEqualityComparer<T> eq)
        {
            // Linear scan that stops at the first r for which eq.Equals(r, v) holds. An empty
            // sequence gives false.
            foreach (T r in eN)
            {
                if (eq.Equals(r,v)) return true;
            }

            return false;
        }

        public static bool HasValue<T>(this IEnumerable<T> eN, Functor<T, bool> pred)
        {
            return HasValue(eN, pred, 0);
        }

        /// <summary>
        /// The first skipNum elements are read but not tested. Example: skipNum 2 on a, b, c tests
        /// only c. If the sequence ends while skipping, the result is false. A skipNum of 0 or
        /// below skips nothing.
        /// </summary>
        public static bool HasValue<T>(this IEnumerable<T> eN, Functor<T, bool> pred, int skipNum)
        {
            IEnumerator<T> enu = eN.GetEnumerator();

            for (int i = 0; i < skipNum; i++)
            {
                if (!enu.MoveNext()) return false;
            }

            while (enu.MoveNext())
            {
                if (pred(enu.Current)) return true;
            }

            return false;
        }

        /// <summary>
        /// This is an iterator method, so no enumerator is created until the result is enumerated.
        /// Each enumeration takes fresh enumerators of eN1 and eN2 and yields what
        /// CompareEnumerators.Filter produces.
        /// </summary>
        public static IEnumerable<T> Filter<T,R>(this IEnumerable<T> eN1, IEnumerable<R> eN2, Functor<T,R,bool> filter) 
        {
            IEnumerator<T> enu = CompareEnumerators.Filter<T,R>(eN1.GetEnumerator(),eN2.GetEnumerator(),filter);
            while (enu.MoveNext()) 
            {
                yield return enu.Current;
            } 
        }

        public static IEnumerable<T> Filter<T>(this IEnumerable<T> eN, Functor<T,bool> filter) 
        {
            // Deferred like the overload above: the filtering enumerator is built from a new
            // enumerator of eN only when enumeration starts.
            IEnumerator<T> enu = CompareEnumerators.Filter(eN.GetEnumerator(),filter);
            while (enu.MoveNext()) 
            {
                yield return enu.Current;
            }
        }

        // returns all duplicate elements in source (without duplicates)
        public static IEnumerable<TSource> Duplicates<TSource, TKey>(this IEnumerable<TSource> source, Functor<TSource, TKey> keySelector)
        {
            return CompareEnumerables.Duplicates(source, keySelector, EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// Because this is an iterator, the null check runs only when enumeration starts, not at
        /// the call. Both enumerators are disposed when enumeration ends or is abandoned.
        /// </summary>
        public static IEnumerable<TSource> Duplicates<TSource, TKey>(this IEnumerable<TSource> source, Functor<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
        {
            if (source == null) throw new ArgumentNullException("source");

            using (IEnumerator<TSource> sourceEnu = source.GetEnumerator())
            using (IEnumerator<TSource> e = CompareEnumerators.Duplicates(sourceEnu, keySelector, comparer))
                while (e.MoveNext()) yield return e.Current;
        }

        public static  IEnumerable<R> Map<T, R>(this IEnumerable<T> eN, Functor<T, R> f)
        {
            // The mapping is left to FunctorApplyEnumerable, which receives f and eN.
            return new FunctorApplyEnumerable<T, R>(f, eN);
        }

        // Creates an enumerable that concatenates enumerables.
        public static IEnumerable<T> Concatenate1<T>(params IEnumerable<T>[] eNs)
        {
            // An array of sequences is itself an IEnumerable<IEnumerable<T>>, so it goes straight
            // to Concatenate.
            return Concatenate(eNs);
        }

        // Creates an enumerable that concatenates enumerables.
        public static IEnumerable<T> Concatenate<T>(this IEnumerable<IEnumerable<T>> eNs)
        {
            // JoinEnumerables<T> receives the outer sequence of sequences.
            return new JoinEnumerables<T>(eNs);
        }

        /// <summary>
        /// Nothing is appended for a null eN. A null converter is replaced by identity, so
        /// StringBuilder.Append(object) renders each element, and a null element appends nothing.
        /// </summary>
        public static void ToStringMax(this System.Collections.IEnumerable eN, StringBuilder sB, Functor<object, object> converter,string separator,long maxNum,string elipse)
        {
            if (eN == null) return;

            if (converter == null)
            {
                converter = delegate(object obj) { return obj; };
            }

            long count = 0;
            foreach (object o in eN)
            {
                // The separator is written before every element except the first, so no trailing
                // separator appears. Example with separator "," and maxNum 2 on a, b, c, d: a and b
                // are written, then on c the separator and the ellipsis, giving "a,b,...".
                // The ellipsis appears only if an element remains once count reaches maxNum.
                if (count > 0) sB.Append(separator);
                // Example: maxNum 0 on a non-empty sequence appends only the ellipsis.
                if (count >= maxNum)
                {
                    sB.Append(elipse);
                    return;
                }
                else
                {
                    sB.Append(converter(o));
                }
                count++;
            }
        }

        public static void ToString(this System.Collections.IEnumerable eN, StringBuilder sB, Functor<object, object> converter, string separator)
        {
            // With long.MaxValue as the limit, count never reaches it for any real sequence, so
            // every element is written and no ellipsis appears.
            ToStringMax(eN, sB, converter, separator, long.MaxValue, "...");
        }


        public static string ToStringMax(this System.Collections.IEnumerable eN, Functor<object, object> converter, string separator, long maxNum, string elipse)
        {
            // Writes into a new StringBuilder and returns its text; a null eN gives an empty
            // string.
            StringBuilder sB = new StringBuilder();
            ToStringMax(eN, sB, converter, separator, maxNum, elipse);
            return sB.ToString();
        }

        public static string ToString(this System.Collections.IEnumerable eN, Functor<object, object> converter, string separator)
        {
            StringBuilder sb = new StringBuilder();
            ToString(eN, sb, converter, separator);
            return sb.ToString();
        }

        public static void ToStringMax(this System.Collections.IEnumerable eN, StringBuilder sB, string separator, long maxNum, string elipse)
        {
            ToStringMax(eN, sB, null, separator, maxNum, elipse);
        }

        public static void ToString(this System.Collections.IEnumerable eN, StringBuilder sB, string separator)
        {
            ToString(eN, sB, null, separator);
        }


        public static string ToStringMax(this System.Collections.IEnumerable eN, string separator, long maxNum, string elipse)
        {
            // The local typed as Functor<object, object> selects the converter overload. A bare
            // null would match the StringBuilder overload as well, making the call ambiguous.
            Functor<object, object> fun = null;
            return ToStringMax(eN, fun, separator, maxNum, elipse);
        }

        public static string ToString(this System.Collections.IEnumerable eN, string separator)
        {
            Functor<object, object> fun = null;
            return ToString(eN, fun, separator);
        }

        /* splits the string s into its components using 'separator'. An empty list is returned in case s is null or empty;
         * special use of ' escape characters: if separator is preceeded by the escape char as in
         *      "a\ b", separator = ' ' , escapeChar = '\':
         * then the separator character will not trigger a split operation. The return value will be "a b", NOT ["a","b"];
         */
        public static IEnumerable<string> Split(string s, char separator, char escapeChar)
        {
            List<string> res = new List<string>();
            // Only a null or empty s gives an empty list. Otherwise at least one part is always
            // returned; for example, "a," with separator ',' gives "a" and an empty string.
            if (string.IsNullOrEmpty(s)) return res;

            int start = 0;
            int end = 0;
            end = s.IndexOf(separator, start);

            StringBuilder sb = new StringBuilder();
            while (end != -1)
            {
                // end == start means the segment is empty, so the separator splits without looking
                // behind it; this also avoids reading s[-1] when s begins with the separator.
                if (end == start || s[end - 1] != escapeChar)
                {
                    sb.Append(s.Substring(start, end - start));
                    res.Add(sb.ToString());
                    sb = new StringBuilder();
                }
                else
                {
                    // Example with separator ' ' and escape '\' on "a\ b c": the first space is
                    // escaped, so "a " is buffered; the second space splits, giving "a b" and "c".
                    sb.Append(s.Substring(start, end - start - 1)); // remove escape char
                    sb.Append(separator);
                }

                // The search resumes after this separator. sb carries text across escaped
                // separators until an unescaped one flushes it.
                start = end + 1;
                end = s.IndexOf(separator, end + 1);
            }


            // append last word..
            sb.Append(s.Substring(start));
            // The rest after the last separator is always added, even when it is empty.
            res.Add(sb.ToString());

            return res;
        }


        public static IReadSet<T> ToLazySet<T>(this IEnumerable<T> eN)
        {
            return ToLazySet<T>(eN, null);
        }

        /// <summary>
        /// Returns a LazyIEnumerableBasedReadSet over eN with eC passed as given, so the overload
        /// above passes a null comparer.
        /// </summary>
        public static IReadSet<T> ToLazySet<T>(this IEnumerable<T> eN, IEqualityComparer<T> eC)
        {
            return new torneTec.Common.Foundation.BasicDataStructures.ReadSet.LazyIEnumerableBasedReadSet<T>(eN, eC);
        }

        /// <summary>
        /// Builds every group eagerly in one pass over eN, unlike the iterator methods here. Each
        /// element goes into the Set&lt;T&gt; for the key groupFunctor(t), with keys compared by
        /// eC.
        /// </summary>
        public static IEnumerable<Pair<R, IReadSet<T>>> GroupElements<T, R>(this IEnumerable<T> eN, Functor<T,R> groupFunctor, IEqualityComparer<R> eC)
        {
            ExtendedDictionary<R, Set<T>> groups = new ExtendedDictionary<R, Set<T>>(eC);
            // groups[r] is read for keys not seen before, so the default function supplying a new
            // Set<T> and CacheCaculatedValue are both set before the loop runs.
            groups.SetDefaultFunction(
                delegate(R r1)
                {
                    return new Set<T>();
                }
            );
            groups.CacheCaculatedValue = true;

            foreach (T t in eN)
            {
                R r = groupFunctor(t);

                groups[r].Add(t);
            }

            {
                List<Pair<R, IReadSet<T>>> res = new List<Pair<R, IReadSet<T>>>();

                // Each key is paired with its set viewed as IReadSet<T>; the groups come out in
                // the order of groups.Keys.
                foreach (R r in groups.Keys)
                {
                    res.Add(FTuple.Get(r, (IReadSet<T>)groups[r]));
                }

                return res;
            }
        }

        public static T FirstOrProvidedDefault<T>(this IEnumerable<T> source, Functor<T,bool> predicate, T providedDefault, out bool isEmpty)
        {
            // This is not an iterator, so a null source throws at the call itself. The enumerator
            // is disposed after CompareEnumerators has determined the result and isEmpty.
            if (source == null) throw new ArgumentNullException( "source");

            using (IEnumerator<T> enu = source.GetEnumerator())
            {
                return torneTec.Common.Foundation.BasicDataStructures.Enumerator.CompareEnumerators.FirstOrProvidedDefault<T>(enu, predicate, providedDefault, out isEmpty);
            }
        }

        public static T FirstOrProvidedDefault<T>(this IEnumerable<T> source, Functor<T, bool> predicate, T providedDefault)
        {
            // Same as the overload above, except that the isEmpty flag is discarded.
            if (source == null) throw new ArgumentNullException( "source");

            using (IEnumerator<T> enu = source.GetEnumerator())
            {
                bool isEmpty;
                return torneTec.Common.Foundation.BasicDataStructures.Enumerator.CompareEnumerators.FirstOrProvidedDefault<T>(enu, predicate, providedDefault, out isEmpty);
            }
        }


        public static T SingleOrProvidedDefault<T>(this IEnumerable<T> source, Functor<T, bool> predicate, T providedDefault, out bool isEmpty)
        {
            // Same null check and disposal as FirstOrProvidedDefault; the choice of result is left
            // to CompareEnumerators.SingleOrProvidedDefault.
            if (source == null) throw new ArgumentNullException( "source");

            using (IEnumerator<T> enu = source.GetEnumerator())
            {
                return torneTec.Common.Foundation.BasicDataStructures.Enumerator.CompareEnumerators.SingleOrProvidedDefault<T>(enu, predicate, providedDefault, out isEmpty);
            }
        }

        public static T SingleOrProvidedDefault<T>(this IEnumerable<T> source, Functor<T, bool> predicate, T providedDefault)
        {
            // Same as the overload above, except that the isEmpty flag is discarded.
            if (source == null) throw new ArgumentNullException( "source");

            using (IEnumerator<T> enu = source.GetEnumerator())
            {
                bool isEmpty;
                return torneTec.Common.Foundation.BasicDataStructures.Enumerator.CompareEnumerators.SingleOrProvidedDefault<T>(enu, predicate, providedDefault,out isEmpty);
            }
        }
    }
}
