/*
 * Keeps recent entries in a fixed-size ring with a movable cursor, like a history you can step
 * back and forth through. The two indexes run modulo twice the size, while slots are addressed
 * modulo the size, so a full ring (distance equal to the size) differs from an empty one (distance
 * 0). Adding at the cursor drops the entries ahead of it. Once the ring is full, each add pushes
 * out the oldest entry.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  /// <summary>
  /// Fixed size circular buffer with backward and forward navigation.
  /// 
  /// When the buffer is full, adding an element overwrites the oldest one.
  /// 
  /// Not serialized
  /// </summary>

  [ComVisible( false )]
  public class ForwardBackward<T> : ForwardBackwardBase<T>
  {
    private IList<T> elements;
    private int currentIndex;
    private int firstElementIndex;

    /// <summary>
    /// Entries from the oldest up to the last one ahead of the cursor; ForwardCount is this minus
    /// BackwardCount.
    /// </summary>
    private int elementCount; // complete count

    // Circular buffer:

    private int Size
    {
      get
      {
        return elements.Count;
      }
    }

    private T GetElement( int i )
    {
      // circular buffer
      return elements[Mod( i, Size )];
    }

    private void SetElement( int i, T v )
    {
      // circular buffer
      elements[Mod( i, Size )] = v;
    }

    /// <summary>
    /// Gives a non-negative remainder, e.g. Mod(-1, 3) is 2, where -1 % 3 is -1.
    /// </summary>
    private int Mod( int i1, int i2 )
    {
      int res = i1 % i2;
      if ( res < 0 )
      {
        res += i2;
      }
      return res;
    }


    /// <summary>
    /// With Size 3, Subtract(1, 4) is Mod(-3, 6) = 3, which means a full ring rather than 0.
    /// </summary>
    private int Subtract( int i1, int i2 )
    {
      return Mod( i1 - i2, 2 * Size );
    }

    private int Add( int i1, int i2 )
    {
      return Mod( i1 + i2, 2 * Size );
    }

    private readonly object lockObject = new object();

    /// <param name="size">Unchangeable size</param>
    public ForwardBackward( int size )
    {
      elements = new T[ size ];
      currentIndex = 0;
      firstElementIndex = 0;
      elementCount = 0;
    }

    public override void Clear()
    {
      lock ( lockObject )
      {
        for ( int c = 0; c < elements.Count; c++ )
        {
          elements[ c ] = default;
        }
        currentIndex = 0;
        firstElementIndex = 0;
        elementCount = 0;
      }
      RaiseEvent( null );
    }

    public override void Add( T v )
    {
      lock ( lockObject )
      {
        // cyclic elements  list

        elementCount = BackwardCount;
        // The count was just cut to BackwardCount, dropping the forward entries. With Size 3
        // holding three entries (current 3, first 0), a fourth goes to slot 0, current becomes 4
        // and first becomes 1, so BackwardCount stays 3.
        SetElement( currentIndex, v );
        currentIndex = Add( currentIndex, 1 );
        if ( elementCount == Size )
        {
          firstElementIndex = Add( firstElementIndex, 1 );
        }
        else
        {
          elementCount++;
        }
      }
      // Raised after the lock is released, so handlers do not run while holding it.
      RaiseEvent( null );
    }

    public override int BackwardCount
    {
      get
      {
        lock ( lockObject )
        {
          return Math.Abs( Subtract( currentIndex, firstElementIndex ) );
        }
      }
    }
    public override int ForwardCount
    {
      get
      {
        lock ( lockObject )
        {
          return elementCount - BackwardCount;
        }
      }
    }

    public override T this[ int i ]
    {
      get
      {
        lock ( lockObject )
        {
          // Negative i reads behind the cursor (-1 is the newest entry before it); positive i
          // reads ahead (1 is the slot at the cursor). Indexes are not checked against the counts
          // and wrap around the ring.
          if ( i == 0 )
          {
            throw new Exception( "Index must not be 0" );
          }
          if ( i > 0 )
          {
            i--;
          }
          return GetElement( currentIndex + i );
        }
      }
    }

    public override void Move( int i )
    {
      lock ( lockObject )
      {
        // Test:
        if ( i < 0 )
        {
          if ( -i > BackwardCount )
          {
            throw new Exception( "Move index must not be smaller than BackwardCount" );
          }
        }
        else
        {
          if ( i > ForwardCount )
          {
            throw new Exception( "Move index must not be greater than ForwardCount" );
          }
        }

        // Move(0) passes both checks and still raises Changed.
        currentIndex = Add( currentIndex, i );
      }
      RaiseEvent( null );
    }
  }
}
