/*
 * Supplies shared empty argument containers and a view that flattens a list of name/value pairs
 * into a read-only IList. In the view, pair i's name sits at index 2i and its value at 2i+1, so
 * Count, the indexer, IndexOf and the enumerator all translate between flat and pair positions.
 * Every mutating member throws NotSupportedException.
 */
using System.Collections;
using System.Collections.Generic;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using BasicDataStructures.Enumerable;
  using BasicDataStructures.Function;
  using BasicDataStructureInterfaces;
  using FundamentalTypes;
  using System;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public static class ArgHelper
  {
    static IList emptyArgsList = new object[0];
    static IList<Pair<string, object>> emptyNamedArgsList = new Pair<string, object>[0];
    /// <summary>
    /// Looking up any name returns null, and the two extra functors yield empty sequences.
    /// </summary>
    static IFunction<string, object> emptyNamedArgsFunction = new SimpleFunction<string, object>(delegate(string name) { return null; }) { PreSetFunctor = () => EmptyEnumerable<string>.Create(), PostSetFunctor = () => EmptyEnumerable<object>.Create() };

    public static IList EmptyArgsList
    {
      get { return emptyArgsList; }
    }
    public static IList<Pair<string, object>> EmptyNamedArgsList
    {
      get { return emptyNamedArgsList; }
    }

    public static IFunction<string, object> EmptyNamedArgsFunction
    {
      get { return emptyNamedArgsFunction; }
    }
    /// <summary>
    /// The wrapper keeps a reference to args rather than copying it, so later changes to args show
    /// through the view.
    /// </summary>
    public static IList CreatedWrappedArgList(IList<Pair<string, object>> args)
    {
      return new ArgListWrapper(args);
    }

    class ArgListWrapper : IList
    {
      readonly IList<Pair<string, object>> argList;

      internal ArgListWrapper(IList<Pair<string, object>> argList)
      {
        this.argList = argList;
      }

      class Enumerator : IEnumerator
      {
        readonly ArgListWrapper argList;
        int pos;
        internal Enumerator(ArgListWrapper argList)
        {
          this.argList = argList;
          // Starting at -1 makes the first MoveNext land on index 0, and Current throws until then
          // or after Reset.
          this.pos = -1;
        }

        public object Current
        {
          get 
          {
            if (pos == -1)
              throw new InvalidOperationException();
            return argList[pos]; 
          }
        }

        public bool MoveNext()
        {
          // Once MoveNext has returned false, pos equals Count, so a further call throws; with two
          // pairs (Count 4), four calls return true, the fifth returns false and the sixth throws.
          if (pos == argList.Count)
            throw new InvalidOperationException();
          return argList.Count > ++pos;
        }

        public void Reset()
        {
          this.pos = -1;
        }
      }

      #region IList Members

      public int Add(object value)
      {
        throw new NotSupportedException();
      }

      public void Clear()
      {
        throw new NotSupportedException();
      }

      public bool Contains(object value)
      {
        foreach (var p in argList)
        {
          if(p.First == value as string || object.Equals(p.Second, value))
            return true;
        }
        return false;
      }

      /// <summary>
      /// Checks the name before the value within each pair and returns the flat position; for
      /// ("a",1),("b",2), IndexOf(2) gives 3 and IndexOf("b") gives 2.
      /// </summary>
      public int IndexOf(object value)
      {
        for (int i = 0; i < argList.Count; ++i)
        {
          var p = argList[i];
          if (p.First == value as string)
            return i * 2;
          if (object.Equals(p.Second, value))
            return i * 2 + 1;
        }
        return -1;
      }

      public void Insert(int index, object value)
      {
        throw new NotSupportedException();
      }

      public bool IsFixedSize
      {
        get { return true; }
      }

      public bool IsReadOnly
      {
        get { return true; }
      }

      public void Remove(object value)
      {
        throw new NotSupportedException();
      }

      public void RemoveAt(int index)
      {
        throw new NotSupportedException();
      }

      public object this[int index]
      {
        get
        {
          return this.Get(index);
        }
        set
        {
          throw new NotSupportedException();
        }
      }

      /// <summary>
      /// Index 2i reads pair i's name and 2i+1 its value; an index at or past Count throws
      /// IndexOutOfRangeException.
      /// </summary>
      private object Get(int index)
      {
        if (index >= Count)
          throw new IndexOutOfRangeException();
        var p = argList[index / 2];
        if (index % 2 == 0)
          return p.First;
        else
          return p.Second;
      }
      #endregion

      #region ICollection Members

      public void CopyTo(Array array, int index)
      {
        throw new NotSupportedException();
      }

      public int Count
      {
        get { return argList.Count * 2; }
      }

      public bool IsSynchronized
      {
        get { return false; }
      }

      public object SyncRoot
      {
        // SyncRoot throws, so callers that lock on it cannot use this list.
        get { throw new NotSupportedException(); }
      }

      #endregion

      #region IEnumerable Members

      public IEnumerator GetEnumerator()
      {
        return new Enumerator(this);
      }

      #endregion
    }
  }
}
