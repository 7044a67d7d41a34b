/*
 * Abstract base for cursor buffers that routes the Changed event through the ChangedWrapper field
 * and raises it with this instance as sender. Derived classes supply storage, counts, indexing and
 * moves, and call RaiseEvent after each change. ToString builds its text from the abstract
 * BackwardCount and ForwardCount.
 */
using System;
using System.Text;
using System.Linq;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructures.Misc;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  [ComVisible( false )]
  public abstract class ForwardBackwardBase<T> : IForwardBackward<T>
  {
    /// <summary>
    /// The wrapper of the Changed event.
    /// </summary>
    public EventWrapper<object, ForwardBackwardChangedEventArgs<T>> ChangedWrapper;

    public abstract void Clear();

    public abstract void Add( T v );

    public abstract int BackwardCount
    {
      get;
    }

    public abstract int ForwardCount
    {
      get;
    }

    public abstract T this[ int i ]
    {
      get;
    }

    public abstract void Move( int i );

    /// <summary>
    /// Action-Event - fires on each change.
    /// </summary>
    public virtual event VoidFunctor<object, ForwardBackwardChangedEventArgs<T>> Changed
    {
      add
      {
        // Subscriptions are stored on ChangedWrapper, so RaiseEvent reaches every handler added
        // here.
        ChangedWrapper.Event += value;
      }
      remove
      {
        ChangedWrapper.Event -= value;
      }
    }

    public virtual void RaiseEvent( ForwardBackwardChangedEventArgs<T> eA )
    {
      ChangedWrapper.RaiseEvent( this, eA );
    }

    /// <summary>
    /// The sender argument is ignored; the event is raised with this instance as sender.
    /// </summary>
    public virtual void RaiseEvent( object sender, ForwardBackwardChangedEventArgs<T> eA )
    {
      RaiseEvent( eA );
    }

    public override string ToString()
    {
      StringBuilder res = new StringBuilder();
      // Produces text such as ForwardBackward(Backward=2, Forward=1).
      res.Append( "ForwardBackward(Backward=" );
      res.Append( BackwardCount );
      res.Append( ", Forward=" );
      res.Append( ForwardCount );
      res.Append( ")" );
      return res.ToString();
    }
  }
}
