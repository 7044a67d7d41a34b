/*
 * Comparison helpers: null-safe equality, an ordering that uses a type-specific compare functor
 * when both values share a type and otherwise compares ToString text, a natural order that
 * compares runs of digits by numeric value, and a factory for comparers that sort by child count
 * and then by a value.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using BasicDataStructureInterfaces;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public class Comparer
  {
    static readonly Regex integerRegex = new Regex(@"\d+");

    public static bool AreEqual<T>(T t1, T t2)
    {
      if((object)t1 == null)
        return (object)t2 == null;
      return t1.Equals(t2);
    }

    public static int CompareTypeBased(object t1, object t2)
    {
      // Equal values give 0 before the null checks, so null sorts before any non-null value.
      if (object.Equals(t1, t2))
        return 0;

      if (t1 == null)
        return -1;

      if (t2 == null)
        return 1;

      Type type1 = t1.GetType();
      Type type2 = t2.GetType();

      if (type1 == type2)
      {
        Functor<object, object, int> compareFunctor = ArithemticObjectConverter.GetCompareFunctor(type1);
        if (compareFunctor != null)
          return compareFunctor(t1, t2);
      }
      return string.Compare(t1.ToString(), t2.ToString());
    }
    /// <summary>
    /// Returns the index of the first character other than '0', or -1 when all are zeros; "007"
    /// gives 2 and "000" gives -1.
    /// </summary>
    private static int FindFirstNonZero(string s)
    {
      int index = 0;
      foreach (char c in s)
      {
        if (c != '0')
          return index;
        ++index;
      }

      return -1;
    }

    /// <summary>
    /// Compares the text before the first digit run, then the runs by value, then recurses on the
    /// text after them; "file9" sorts before "file10" because 9 has fewer significant digits.
    /// </summary>
    public static int CompareAsStringRespectingEmbeddedIntegers(object t1, object t2)
    {
      if (object.Equals(t1, t2))
        return 0;

      if (t1 == null)
        return -1;

      if (t2 == null)
        return 1;

      string s1 = t1.ToString();
      string s2 = t2.ToString();


      Match m1 = integerRegex.Match(s1);

      // If either text has no digits, the whole strings are compared with the default string
      // comparer.
      if (!m1.Success)
      {
        return Comparer<string>.Default.Compare(s1, s2);
      }
 
      Match m2 = integerRegex.Match(s2);
      if(!m2.Success)
      {
        return Comparer<string>.Default.Compare(s1, s2);
      }
      string sp1 = s1.Substring(0, m1.Index);
      string sp2 = s2.Substring(0, m2.Index);

      int cp = Comparer<string>.Default.Compare(sp1, sp2);
      if (cp != 0)
      {
        return cp;
      }

      string integer1 = s1.Substring(m1.Index, m1.Length);
      string integer2 = s2.Substring(m2.Index, m2.Length);

      int firstNonZero1 = FindFirstNonZero(integer1);
      int firstNonZero2 = FindFirstNonZero(integer2);

      // A run of only zeros sorts before a nonzero run, and between two such runs the longer comes
      // first, so "00" precedes "0".
      if (firstNonZero1 == -1)
      {
        if (firstNonZero2 == -1)
        { 
          int cl01 = Comparer<int>.Default.Compare(integer2.Length, integer1.Length);
          if (cl01 != 0)
            return cl01;
        }
        else
          return -1;
      }
      else
      {
        if (firstNonZero2 == -1)
          return 1;
        
        // More significant digits means a larger number; equal lengths fall back to comparing the
        // digit text, which orders the same way.
        int lengthDiff = integer1.Length - firstNonZero1 - (integer2.Length - firstNonZero2);
        if (lengthDiff != 0)
          return Comparer<int>.Default.Compare(lengthDiff, 0);

        integer1 = integer1.Substring(firstNonZero1);
        integer2 = integer2.Substring(firstNonZero2);
        int ci12 = Comparer<string>.Default.Compare(integer1, integer2);
        if (ci12 != 0)
          return ci12;

        // For equal numbers, more leading zeros sorts first: "a007" precedes "a7", since
        // Compare(0, 2) is negative.
        if (firstNonZero1 != firstNonZero2)
          return Comparer<int>.Default.Compare(firstNonZero2, firstNonZero1);
      }

      string rem1 = s1.Substring(m1.Index + m1.Length);
      string rem2 = s2.Substring(m2.Index + m2.Length);

      // The remainders are shorter each time, so recursion ends once one lacks digits or both are
      // equal.
      return CompareAsStringRespectingEmbeddedIntegers(rem1, rem2);
    }

    public static Functor<T, T, int> GetCompareBasedOnChildCountAndValueFunctor<T>(Functor<T, int> childCountFunctor, Functor<T, object> valueFunctor, Functor<object, object, int> valueComparer)
    {
      // Returns the Compare method as a delegate: fewer children sorts first, and only equal
      // counts reach valueComparer.
      return new CompareBasedOnChildCountAndPropertyValue<T>(childCountFunctor, valueFunctor, valueComparer).Compare;
    }

    class CompareBasedOnChildCountAndPropertyValue<T> : IComparer<T>
    {
      Functor<T, int> childCountFunctor;
      Functor<T, object> valueProperty;
      Functor<object, object, int> valueComparer;
      public CompareBasedOnChildCountAndPropertyValue(Functor<T, int> childCountFunctor, Functor<T, object> valueProperty, Functor<object, object, int> valueComparer)
      {
        this.childCountFunctor = childCountFunctor;
        this.valueProperty = valueProperty;
        this.valueComparer = valueComparer;
      }

      #region IComparer<T> Members

      public int Compare(T x, T y)
      {
        int c1 = childCountFunctor(x);
        int c2 = childCountFunctor(y);
        int cc = Comparer<int>.Default.Compare(c1, c2);
        if (cc != 0)
          return cc;
        object value1 = valueProperty(x);
        object value2 = valueProperty(y);
        return valueComparer(value1, value2);
      }

      #endregion
    }
  }
}
