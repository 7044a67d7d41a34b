/*
 * Counts occurrences per element in a dictionary from element to count, so a key stays present
 * only while its count is at least 1. Count and enumeration cover the distinct elements once each,
 * not the summed counts. Changes go through the helper overrides, and ForceAdd also logs to
 * RecordChanges when it is set.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  [ComVisible( false )]
  public class MultiSet<T> : SetBase<T>
  {
    private ExtendedDictionary<T, long> m_Set;


    private ExtendedDictionary<T, long> SetImpl
    {
      get
      {
        return m_Set;
      }
    }

    public MultiSet()
      : this( null )
    {
    }

    public MultiSet( IEqualityComparer<T> comparer )
    {
      m_Set = new ExtendedDictionary<T, long>( comparer, null, false, false );
      // Every key's default count is 0, which AddHelper and ForceAdd start from for a new element.
      m_Set.SetDefaultFunction( ( T a ) => 0 );
    }

    public override IEnumerator<T> GetEnumerator()
    {
      return m_Set.Keys.GetEnumerator();
    }

    public override void ForceAdd( T t )
    {
      long count = m_Set[ t ];
      if ( count > 0 )
      {
        m_Set.Remove( t );
      }
      // E.g. a count of 2 is removed and written back as 3; a new element goes from 0 to 1.
      m_Set[ t ] = count + 1;

      // Changes might not be relevant outside an algorithm
      if ( RecordChanges != null )
        RecordChanges.Add( new RecordChangesImpl.ChangeAdd( t ) );
    }

    #region implement abstract methodes
    public override long Count
    {
      get
      {
        return m_Set.Count;
      }
    }

    public override bool IsIn( T t )
    {
      return m_Set.ContainsKey( t );
    }

    public override void ClearHelper()
    {
      SetImpl.Clear();
    }

    public override bool AddHelper( T t )
    {
      SetImpl[ t ] += 1;
      return true;
    }

    public override bool RemoveHelper( T t )
    {
      long total = SetImpl[ t ];
      total--;
      // At 0 or below the key is removed, so removing an element that is not present changes
      // nothing yet still returns true.
      if ( total <= 0 )
      {
        SetImpl.Remove( t );
      }
      else
      {
        SetImpl[ t ] = total;
      }
      return true;
    }
    #endregion;
  }
}
