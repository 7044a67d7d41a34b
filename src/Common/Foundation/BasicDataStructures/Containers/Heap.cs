/*
 * Keeps a binary heap in a list, with the parent of index i at (i - 1) / 2. It is ordered by
 * IsGreaterFunctor so that no parent is greater than its children, which puts the least element at
 * the root. Add appends and sifts the new element toward the root with MoveDown. Get takes the
 * root, moves the last element to the front and sifts it toward the leaves with MoveUp. The
 * comparer constructors treat Compare > 0 as greater, giving a min-heap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  [ComVisible( false )]
  public class Heap<T> : DisposableBase
  {
    private IList<T> m_List;
    public Functor<T, T, Boolean> IsGreaterFunctor;

    /// <summary>
    /// Shifts greater parents down one level and writes the new element once into the final gap;
    /// e.g. [2, 5] plus 1 gives [1, 5, 2].
    /// </summary>
    private void MoveDown()
    {
      int ci = m_List.Count - 1; // Last one - check if it fits

      T t = m_List[ ci ];
      while ( ci > 0 )
      {
        int pi = ( ci - 1 ) / 2;
        T p = m_List[ pi ];
        if ( !IsGreaterFunctor( p, t ) )
        {
          break;
        }
        m_List[ ci ] = p;
        ci = pi;
      }
      m_List[ ci ] = t;
    }

    /// <summary>
    /// Pulls the lesser child up until the value moved to the root is not greater than either
    /// child. When both children are equal and the value is greater, the right one moves up.
    /// </summary>
    private void MoveUp()
    {
      int size = m_List.Count;
      T Payload = m_List[ 0 ];
      int ci = 0;
      while ( true )
      {
        int li = 2 * ci + 1; // left
        if ( li >= size )
        {
          break;
        }
        T capay = m_List[ li ];
        int ri = li + 1; // right
        if ( ri >= size )
        {
          if ( IsGreaterFunctor( Payload, capay ) )
          {
            m_List[ ci ] = capay;
            ci = li;
          }
          break;
        }
        T ra = m_List[ ri ];
        if ( IsGreaterFunctor( Payload, capay ) )
        {
          if ( IsGreaterFunctor( ra, capay ) )
          {
            m_List[ ci ] = capay;
            ci = li;
          }
          else
          {
            m_List[ ci ] = ra;
            ci = ri;
          }
        }
        else
        {
          if ( !IsGreaterFunctor( Payload, ra ) )
          {
            break;
          }
          m_List[ ci ] = ra;
          ci = ri;
        }
      }
      m_List[ ci ] = Payload;
    }

    /// <summary>
    /// The given list is used in place and never reordered, so elements already in it must satisfy
    /// the heap order.
    /// </summary>
    public Heap( IList<T> baseList, Functor<T, T, Boolean> isGreaterFunctor )
    {
      if ( baseList == null )
      {
        baseList = new List<T>();
      }
      m_List = baseList;
      IsGreaterFunctor = isGreaterFunctor;
    }

    public Heap( IComparer<T> comparer )
      : this( null, ( v1, v2 ) => comparer.Compare( v1, v2 ) > 0 )
    {
    }
    public Heap()
      : this( Comparer<T>.Default )
    {
    }
    public void Add( T t )
    {
      m_List.Add( t );
      MoveDown();
    }
    public void Add( IEnumerable<T> eN )
    {
      foreach ( T t in eN )
      {
        Add( t );
      }
    }
    public Boolean IsEmpty
    {
      get
      {
        return m_List.Count == 0;
      }
    }
    public T Peek()
    {
      return m_List[ 0 ];
    }
    /// <summary>
    /// Needs a non-empty heap (see IsEmpty). Returns false when the element taken was the last one,
    /// and true when elements remain.
    /// </summary>
    public bool Get( out T t )
    {
      t = m_List[ 0 ];
      int count = m_List.Count - 1;
      if ( count == 0 )
      {
        m_List.Clear();
        return false;
      }
      T last = m_List[ count ];
      m_List[ 0 ] = last;
      m_List.RemoveAt( count );
      MoveUp();
      return true;
    }
    public long Count
    {
      get
      {
        return m_List.Count;
      }
    }
  }
}
