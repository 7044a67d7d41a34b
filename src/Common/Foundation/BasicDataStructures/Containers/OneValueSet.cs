using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  /**   OneValueSet:       Allows a single value
   */



  [ComVisible( false )]
  public class OneValueSet<T> : Set<T>
  {
    // Constructors

    public OneValueSet( IEqualityComparer<T> comparer )
      : base( comparer )
    {
    }
    public OneValueSet()
      : this( null )
    {
    }

    // Public methods:

    public override void ForceAdd( T t )
    {
      Add( t );
    }

    // Internals 


    /// <summary>
    /// Only one value is stored at all times
    /// </summary>
    override public bool AddHelper( T t )
    {
      // Clears before adding, so any earlier value is dropped and at most one value remains.
      Clear();
      return base.AddHelper( t );
    }

  }
}
