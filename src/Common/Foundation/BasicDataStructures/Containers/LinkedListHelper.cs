/*
 * Extension helpers for the singly linked list. Prepend and Remove build new lists that share
 * unchanged nodes with their source, while RemoveFromThisList unlinks nodes in place. Because
 * nodes can be shared, an in-place removal also changes every list built on those nodes.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructures.Enumerable;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  /// <summary>
  /// A helper class for the torneTec.Common.Foundation.BasicDataStructures.Containers
  /// class LinkedList.
  /// </summary>
  [ComVisible( false )]
  public static class LinkedListHelper
  {
    #region Creators

    /// <summary>
    /// Creates a new list piece holding v in front of lL.
    /// </summary>
    public static LinkedList<T> Prepend<T>( this LinkedList<T> lL, T v )
    {
      return new LinkedList<T>( v, lL );
    }
    #endregion;

    #region Values

    /// <summary>
    /// The wrapper lets LinkedList.Create(IEnumerable) return this same list without copying it.
    /// </summary>
    public static IEnumerable<T> GetEnumerable<T>( this LinkedList<T> lL )
    {
      return new LinkedList<T>.MyEnumerable( lL );
    }

    /// <summary>
    /// Walks lazily from the head; a null list yields nothing.
    /// </summary>
    public static IEnumerator<T> GetEnumerator<T>( this LinkedList<T> lL )
    {
      while ( lL != null )
      {
        yield return lL.Payload;
        lL = lL.Tail;
      }
    }

    /// <summary>
    /// A new list is created.
    /// </summary>
    public static LinkedList<T> Remove<T>( this LinkedList<T> lL, Functor<T, bool> isMatchFunctor, long maxRemove = long.MaxValue )
    {
      // Matching payloads are dropped and the others copied until maxRemove matches are gone; the
      // unvisited rest is then shared. E.g. 1, 2, 3, 2 with x == 2 and maxRemove 1 gives a new 1
      // linked to the original 3, 2 nodes; the source list is left unchanged.
      LinkedList<T> res = null;
      LinkedList<T> lastNew = null;
      while ( lL != null && maxRemove > 0 )
      {
        if ( isMatchFunctor( lL.Payload ) )
        {
          maxRemove--;
        }
        else
        {
          LinkedList<T> n = new LinkedList<T>( lL.Payload );
          if ( res == null )
          {
            res = n;
            lastNew = res;
          }
          else
          {
            lastNew.Tail = n;
            lastNew = n;
          }
        }
        lL = lL.Tail;
      }
      // Nothing copied means res is still null, so the shared rest itself becomes the result.
      if ( lL != null )
      {
        if ( lastNew != null )
        {
          lastNew.Tail = lL;
        }
        else
        {
          res = lL;
        }
      }
      return res;
    }

    /// <summary>
    /// Returns how many nodes were unlinked; lL is reassigned when the head matches.
    /// </summary>
    public static long RemoveFromThisList<T>( ref LinkedList<T> lL, Functor<T, bool> isMatchFunctor, long maxRemove = long.MaxValue )
    {
      long res = 0;
      LinkedList<T> last = null;
      LinkedList<T> cur = lL;
      while ( cur != null && maxRemove > 0 )
      {
        if ( isMatchFunctor( cur.Payload ) )
        {
          res++;
          maxRemove--;
          if ( last == null )
          {
            lL = cur.Tail;
          }
          else
          {
            last.Tail = cur.Tail;
          }
        }
        else
        {
          last = cur;
        }
        // A removed node keeps its Tail, so stepping on from it still reaches the rest.
        cur = cur.Tail;
      }
      return res;
    }
    #endregion;
  }
}
