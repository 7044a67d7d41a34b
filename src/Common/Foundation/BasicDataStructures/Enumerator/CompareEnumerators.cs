/*
 * Static helpers that walk IEnumerator instances by hand: element-wise equality (generic, bounded
 * and untyped), an order-dependent hash, counting and count-range checks, lazy filtering,
 * duplicate detection, and first or single lookups with a caller-supplied fallback. Every method
 * advances the enumerators it is given and none calls Reset, so callers should pass fresh
 * enumerators and not reuse them afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Enumerator
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public static class CompareEnumerators
  {
    public static bool AreEqual<T>(IEnumerator<T> eN1, IEnumerator<T> eN2)
    {
      return AreEqual(eN1, eN2, null);
    }
    public static bool AreEqual<T>(IEnumerator<T> eN1, IEnumerator<T> eN2, Functor<T, T, bool> equalFuntor)
    {
      // With no delegate, two nulls are equal, a null never equals a non-null, and otherwise the
      // first element's Equals decides.
      if (equalFuntor == null)
        equalFuntor = delegate(T x1, T x2)
        {
          if (x1 == null && x2 != null)
            return false;
          if (x1 != null && !x1.Equals(x2))
            return false;
          return true;
        };
      var b1 = eN1.MoveNext();
      var b2 = eN2.MoveNext();
      for (; b1 && b2; b1 = eN1.MoveNext(), b2 = eN2.MoveNext())
      {
        var x1 = eN1.Current;
        var x2 = eN2.Current;
        if (!equalFuntor(x1, x2))
          return false;
      }
      // The loop ends once either side is exhausted, so equal MoveNext results mean both ended
      // together; [1,2] against [1,2,3] leaves b1 false and b2 true and returns false.
      return b1 == b2;
    }
    public static Bool3 AreEqual<T>(IEnumerator<T> eN1, IEnumerator<T> eN2, Functor<T, T, bool> equalFuntor, ulong maxCount)
    {
      if (equalFuntor == null)
        equalFuntor = delegate(T x1, T x2)
        {
          if (x1 == null && x2 != null)
            return false;
          if (x1 != null && !x1.Equals(x2))
            return false;
          return true;
        };
      var b1 = eN1.MoveNext();
      var b2 = eN2.MoveNext();
      // maxCount is tested only after both enumerators have advanced. With maxCount 2, two equal
      // 2-element sequences end with both MoveNext false and give True, while two equal 3-element
      // sequences stop with both still true and give Unknown.
      for (; b1 && b2 && maxCount > 0; b1 = eN1.MoveNext(), b2 = eN2.MoveNext())
      {
        maxCount--;
        var x1 = eN1.Current;
        var x2 = eN2.Current;
        if (!equalFuntor(x1, x2))
          return Bool3.False;
      }
      if (b1 && b2)
        return Bool3.Unknown;
      return new Bool3(b1 == b2);
    }
    public static bool AreEqualTypeless(IEnumerator eN1, IEnumerator eN2, Functor<Object, Object, bool> equalFuntor)
    {
      if (equalFuntor == null)
        equalFuntor = delegate(Object x1, Object x2)
        {
          if (x1 == null && x2 != null)
            return false;
          if (x1 != null && !x1.Equals(x2))
            return false;
          return true;
        };
      var b1 = eN1.MoveNext();
      var b2 = eN2.MoveNext();
      for (; b1 && b2; b1 = eN1.MoveNext(), b2 = eN2.MoveNext())
      {
        var x1 = eN1.Current;
        var x2 = eN2.Current;
        if (!equalFuntor(x1, x2))
          return false;
      }
      return b1 == b2;
    }

    public static int CalculateHashCode<T>(IEnumerator<T> eN, Functor<T, int> hashFunctor)
    {
      // The default hash ignores element values: 42 for null and the hash of true otherwise, so
      // without a functor the result depends only on the length and on which positions hold null.
      if (hashFunctor == null)
        hashFunctor = delegate(T t)
        {
          if (t == null)
            return 42;
          return true.GetHashCode();
        };
      // Each element folds in as hash = hash * 11 + elementHash, starting from 13, with overflow
      // wrapping in the unchecked block; one null element gives 13 * 11 + 42 = 185 by default. A
      // null enumerator gives 13, the same as an empty one.
      int cHC = (int)13;
      if (eN != null)
        while (eN.MoveNext())
        {
          unchecked
          {
            cHC *= (int)11;
            cHC += hashFunctor(eN.Current);
          }
        }
      return cHC;
    }
    public static long Count(IEnumerator eN)
    {
      long cN = 0;
      while (eN.MoveNext())
        cN++;
      return cN;
    }
    /// <summary>
    /// Reads at most n elements and stops once n are found; n of zero or less returns true without
    /// reading.
    /// </summary>
    public static bool HasAtLeastCountValues(IEnumerator eN, long n)
    {
      for (; n > 0 && eN.MoveNext(); n--) ;
      return n <= 0;
    }

    public static bool HasAtMostCountValues(IEnumerator eN, long n)
    {
      // At most n is the negation of at least n + 1, so up to n + 1 elements are read.
      return !HasAtLeastCountValues(eN, n + 1);
    }

    public static bool HasInRangeCountValues(IEnumerator eN, long min, long max)
    {
      if (min > max)
        return false;
      // The first loop reads min elements and lowers max by the same amount, leaving in max how
      // many more may follow. With min 2 and max 3, max is 1 after two reads; a third element
      // brings it to 0 and a fourth to -1, so three elements pass and four fail.
      for (; min > 0 && eN.MoveNext(); min--, max--) ;
      if (min > 0)
        return false;
      for (; max >= 0 && eN.MoveNext(); max--) ;
      return max >= 0;
    }
    public static IEnumerator<T> Filter<T, R>(this IEnumerator<T> eN1, IEnumerator<R> eN2, Functor<T, R, bool> filter)
    {
      // Lazy iterator that pairs elements in lockstep and advances the first sequence first, so
      // once it ends the second is not advanced again; the shorter sequence sets the length.
      while (eN1.MoveNext() && eN2.MoveNext())
      {
        var t = eN1.Current;
        if (filter(t, eN2.Current))
          yield return t;
      }
    }
    public static IEnumerator<T> Filter<T>(this IEnumerator<T> eN, Functor<T, bool> filter)
    {
      var b = eN.MoveNext();
      while (b)
      {
        var t = eN.Current;
        if (filter(t))
          yield return t;
        b = eN.MoveNext();
      }
    }
    /// <summary>
    /// Returns duplicate elements in the specified sequence.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of source.</typeparam>
    /// <param name="source">The sequence to filter for duplicate elements.</param>
    /// <returns>An IEnumerator&lt;TSource&gt; that contains duplicate values from the source sequence.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="source"/> is null.</exception>
    public static IEnumerator<TSource> Duplicates<TSource, TKey>(this IEnumerator<TSource> source, Functor<TSource, TKey> keySelector)
    {
      return new DuplicatesEnumerator<TSource, TKey>(source, keySelector);
    }

    /// <summary>
    /// Returns duplicate elements in the specified sequence by using the specified comparer to compare keys.
    /// </summary>
    /// <typeparam name="TSource">The type of the elements of source.</typeparam>
    /// <param name="source">The sequence to filter for duplicate elements.</param>
    /// <param name="comparer">The IEqualityComparer&lt;TKey&gt; to compare keys.</param>
    /// <returns>A generator that contains duplicate values from the source sequence.</returns>
    /// <exception cref="System.ArgumentNullException"><paramref name="source"/> is null.</exception>
    public static IEnumerator<TSource> Duplicates<TSource, TKey>(this IEnumerator<TSource> source, Functor<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer)
    {
      return new DuplicatesEnumerator<TSource, TKey>(source, keySelector, comparer);
    }
    public static TSource FirstOrProvidedDefault<TSource>(this IEnumerator<TSource> source,
      Functor<TSource, bool> predicate, TSource providedDefault, out bool isEmpty)
    {
      if (source == null)
        throw new ArgumentNullException("source");
      if (predicate == null)
        throw new ArgumentNullException("predicate");
      // isEmpty stays true only when the source yields nothing; a non-empty source with no match
      // returns providedDefault with isEmpty false.
      isEmpty = true;
      while (source.MoveNext())
      {
        isEmpty = false;
        if (predicate(source.Current))
          return source.Current;
      }
      return providedDefault;
    }
    public static TSource FirstOrProvidedDefault<TSource>(this IEnumerator<TSource> source, Functor<TSource, bool> predicate, TSource providedDefault)
    {
      bool isEmpty;
      return source.FirstOrProvidedDefault<TSource>(predicate, providedDefault, out isEmpty);
    }
    public static TSource SingleOrProvidedDefault<TSource>(this IEnumerator<TSource> source,
      Functor<TSource, bool> predicate, TSource providedDefault, out bool isEmpty)
    {
      if (source == null)
        throw new ArgumentNullException("source");
      if (predicate == null)
        throw new ArgumentNullException("predicate");
      isEmpty = false;
      if (!source.MoveNext())
      {
        isEmpty = true;
        return providedDefault;
      }

      // Only the first element is tested, and it is returned only if it matches and no second
      // element exists: with x > 0, [5] gives 5, while [5, 6] and [-1] give providedDefault.
      // Nothing after the second element is read.
      var current = source.Current;
      if (predicate(current) && !source.MoveNext())
        return current;

      return providedDefault;
    }
    public static TSource SingleOrProvidedDefault<TSource>(this IEnumerator<TSource> source,
      Functor<TSource, bool> predicate, TSource providedDefault)
    {
      bool isEmpty;
      return source.SingleOrProvidedDefault<TSource>(predicate, providedDefault, out isEmpty);
    }
  }
}
