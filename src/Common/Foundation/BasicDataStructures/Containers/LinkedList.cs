using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  /// <summary>
  /// A linked List class
  /// 
  /// It consists of a payload, and a "list" pointer pointing 
  /// to the pieces of the linked list. Each list piece can be
  /// null, or can point to another list piece. By dereferencing
  /// the "list" pointer, the payload can be accessed as well as
  /// the next list piece. If no next list piece exists, the 
  /// period of dereferencing this list ends.
  /// 
  /// The main purpose of a linked list LL is, that LLs can be 
  /// used as dictionary keys. The ordering of the list items 
  /// define a unique value of the LL.
  /// </summary>
  [ComVisible( false )]
  public sealed class LinkedList<T>
  {
    #region Creators

    /// <summary>
    /// Returns null for an empty sequence; the empty list is represented by null throughout.
    /// </summary>
    public static LinkedList<T> Create( IEnumerator<T> eN )
    {
      if ( !eN.MoveNext() )
      {
        return null;
      }
      LinkedList<T> l = new LinkedList<T>( eN.Current );
      LinkedList<T> p = l;
      while ( eN.MoveNext() )
      {
        p.Tail = new LinkedList<T>( eN.Current );
        p = p.Tail;
      }
      return l;
    }

    public static LinkedList<T> CreateForced( System.Collections.IEnumerator eN )
    {
      if ( !eN.MoveNext() )
      {
        return null;
      }
      // Each element is cast to T, so one of another type throws InvalidCastException at that
      // element.
      LinkedList<T> l = new LinkedList<T>( ( T ) eN.Current );
      LinkedList<T> p = l;
      while ( eN.MoveNext() )
      {
        p.Tail = new LinkedList<T>( ( T ) eN.Current );
        p = p.Tail;
      }
      return l;
    }

    /// <summary>
    /// This method should be used preferable,
    /// because it is faster by checking the 
    /// internals of MyEnumerable.
    /// </summary>
    public static LinkedList<T> Create( IEnumerable<T> eN )
    {
      // A MyEnumerable already wraps a list, so that same list is returned without copying;
      // changes through the result affect the wrapped list.
      MyEnumerable me = eN as MyEnumerable;
      // We know the internals and its effect to the 
      // resulting linked list
      if ( me != null )
      {
        return me.linkedList;
      }
      // Might be a hard one - reassure using the enumerator 
      //interface functions
      return Create( eN.GetEnumerator() );
    }

    public static LinkedList<T> CreateForced( System.Collections.IEnumerable eN )
    {
      return CreateForced( eN.GetEnumerator() );
    }
    #endregion;

    #region Fundamental Data structure

    public LinkedList<T> Tail
    {
      get
      {
        return m_Tail;
      }
      set
      {
        m_Tail = value;
      }
    }

    /// <summary>
    /// The payload may be null as well.
    /// </summary>
    public T Payload
    {
      get
      {
        return m_Payload;
      }
      set
      {
        m_Payload = value;
      }
    }
    public LinkedList( T payload )
      : this( payload, null )
    {
    }
    public LinkedList( T payload, LinkedList<T> tail )
    {
      Payload = payload;
      Tail = tail;
    }
    #endregion;

    #region Equality

    public static IEqualityComparer<LinkedList<T>> GetExtendedEqualityComparer( IEqualityComparer<T> eC )
    {
      // Passes eC's methods for T, so payloads are compared element by element rather than by list
      // reference.
      return new ExtendedEqualityComparer<LinkedList<T>>( eC.Equals, eC.GetHashCode );
    }

    /// <summary>
    /// Two nulls are equal through ReferenceEquals; lists of different length end with one null
    /// tail and so are unequal.
    /// </summary>
    public static bool ExtendedEquals( LinkedList<T> l1, LinkedList<T> l2, Functor<T, T, bool> equalsFunctor )
    {
      if ( ReferenceEquals( l1, l2 ) )
      {
        return true;
      }
      if ( l1 == null || l2 == null )
      {
        return false;
      }
      if ( !equalsFunctor( l1.Payload, l2.Payload ) )
      {
        return false;
      }
      return ExtendedEquals( l1.Tail, l2.Tail, equalsFunctor );
    }


    /// <summary>
    /// Folds from the tail: payload hashes h0, h1, h2 give h0 + 11 * (h1 + 11 * h2), so the order
    /// of payloads counts. Recursion depth equals the list length.
    /// </summary>
    public int ExtendedHash( Functor<T, int> hashFunctor )
    {
      int res = hashFunctor( Payload );
      LinkedList<T> l = Tail;
      if ( l == null )
      {
        return res;
      }
      int r = l.ExtendedHash( hashFunctor );
      return 11 * r + res;
    }
    #endregion;

    #region Spezial

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append( "LinkedList(" );
      CompareEnumerables.ToString( ( System.Collections.IEnumerable ) LinkedListHelper.GetEnumerable( this ), sb, ", " );
      sb.Append( ")" );
      return sb.ToString();
    }

    /// <summary>
    /// rootFirst puts the tail's text before this node's, so the output runs from last element to
    /// first.
    /// </summary>
    public string ToString( Functor<T, string> payloadStringFct, string separator, bool rootHasSeparator, bool rootFirst )
    {
      if ( payloadStringFct == null )
      {
        payloadStringFct = t => t != null ? t.ToString() : "";
      }
      string ts = payloadStringFct( Payload );
      LinkedList<T> l = Tail;
      if ( l == null )
      {
        if ( rootHasSeparator )
        {
          return Combine( ts, separator, rootFirst );
        }
        return ts;
      }
      ts = Combine( ts, separator, rootFirst );
      // rootFirst is also passed as rootHasSeparator, so with rootFirst the last element gets a
      // separator too.
      return Combine( ts, l.ToString( payloadStringFct, separator, rootFirst, rootFirst ), rootFirst );
    }

    private string Combine( string s, string tailString, bool rootFirst )
    {
      if ( rootFirst )
      {
        return tailString + s;
      }
      return s + tailString;
    }
    #endregion;

    #region Types & fields

    internal class MyEnumerable : System.Collections.Generic.IEnumerable<T>
    {
      public LinkedList<T> linkedList;

      public MyEnumerable( LinkedList<T> linkedList )
      {
        this.linkedList = linkedList;
      }

      public System.Collections.Generic.IEnumerator<T> GetEnumerator()
      {
        return linkedList.GetEnumerator();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        return linkedList.GetEnumerator();
      }
    }

    public class ExtendedEqualityComparer<U> : IEqualityComparer<U>
    {
      // Fields:

      private Functor<T, T, bool> m_EqualsFunctor;
      private Functor<T, int> m_HashFunctor;

      // Constructors:

      public ExtendedEqualityComparer( Functor<T, T, bool> equalsFunctor, Functor<T, int> hashFunctor )
      {
        if ( equalsFunctor == null )
        {
          equalsFunctor = ( t1, t2 ) => object.Equals( t1, t2 );
        }
        if ( hashFunctor == null )
        {
          // Null payloads hash to 13, so lists holding nulls still get a stable hash.
          hashFunctor = ( t ) => t != null ? t.GetHashCode() : 13;
        }
        m_EqualsFunctor = equalsFunctor;
        m_HashFunctor = hashFunctor;
      }

      public bool Equals( U x, U y )
      {
        LinkedList<T> l1 = x as LinkedList<T>;
        LinkedList<T> l2 = y as LinkedList<T>;
        return LinkedList<T>.ExtendedEquals( l1, l2, m_EqualsFunctor );
      }


      /// <summary>
      /// A null object hashes to 0, consistent with two nulls being equal.
      /// </summary>
      public int GetHashCode( U obj )
      {
        if ( obj == null )
        {
          return 0;
        }
        LinkedList<T> l = obj as LinkedList<T>;
        if ( l == null )
        {
          return obj.GetHashCode();
        }
        return l.ExtendedHash( m_HashFunctor );
      }
    }

    // Fields 
    private T m_Payload;
    private LinkedList<T> m_Tail;

    #endregion;
  }



}
