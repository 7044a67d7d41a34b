using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;
using torneTec.Common.Foundation.BasicDataStructures.Misc;

namespace torneTec.Common.Foundation.BasicDataStructures.Containers
{
  [ComVisible( false )]
  public class InheritDictionary<T, R>
    : DisposableBase,
      IDictionary<IEnumerable<T>, R>, IFunctor<IEnumerable<T>, R>
  {

    //InheritDictionary ist ein Dictionary, dessen keys

    //beliebige NTuple<T> sein duerfen. Trifft man auf ein solches Tupel im

    //Dictionary an, wird der zugehoerige value ueber die Anfangsstuecke

    //dieses NTuple ermittelt: jedes Anfangsstueck wird drauf getestet, ob im

    //Dictionary ein key vorliegt, der zu ihm korrespondiert.

    //Findet man <einen> solchen key, nimmt man den value fuer den key.

    //Gibt es mehrere solche keys, gilt der value des laengsten Anfangsstuecks.

    Dictionary<NTuple<T>, R> dict;

    private R GetValue( NTuple<T> key, R defaultValue )
    {
      R res;
      if ( dict.TryGetValue( key, out res ) )
      {
        return res;
      }
      else
      {
        return defaultValue;
      }
    }

    public InheritDictionary()
    {
      dict = new Dictionary<NTuple<T>, R>();
    }

    /// <summary>
    /// The empty prefix is looked up first, so a value stored under the empty key acts as the
    /// fallback for every key; otherwise default(R).
    /// </summary>
    public R Apply( IEnumerable<T> eN )
    {
      NTuple<T> n = new NTuple<T>();
      R res = GetValue( n, default );
      foreach ( T t in eN )
      {
        n.Add( t );
        // Each longer prefix that is present replaces the value, so the longest stored prefix
        // wins: with "a" -> 1 and "ab" -> 2, "abc" gives 2 and "ac" gives 1.
        res = GetValue( n, res );
      }
      return res;
    }

    public void Add( IEnumerable<T> key, R value )
    {
      NTuple<T> n = new NTuple<T>( key );
      dict[ n ] = value;
    }

    public Boolean ContainsKey( IEnumerable<T> key )
    {
      NTuple<T> n = new NTuple<T>( key );
      return dict.ContainsKey( n );
    }

    public ICollection<IEnumerable<T>> Keys
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public Boolean Remove( IEnumerable<T> key )
    {
      NTuple<T> n = new NTuple<T>( key );
      return dict.Remove( n );
    }

    /// <summary>
    /// Always returns true: every key inherits a value, default(R) at worst.
    /// </summary>
    public Boolean TryGetValue( IEnumerable<T> key, out R value )
    {
      value = Apply( key );
      return true;
    }

    public ICollection<R> Values
    {
      get
      {
        return dict.Values;
      }
    }

    /// <summary>
    /// Reading applies prefix inheritance, so a key that was never set can still yield a value.
    /// </summary>
    public R this[ IEnumerable<T> key ]
    {
      get
      {
        return Apply( key );
      }
      set
      {
        Add( key, value );
      }
    }

    public void Add( KeyValuePair<IEnumerable<T>, R> item )
    {
      Add( item.Key, item.Value );
    }

    public void Clear()
    {
      dict.Clear();
    }

    public Boolean Contains( KeyValuePair<IEnumerable<T>, R> item )
    {
      throw new NotImplementedException();
    }

    public void CopyTo( KeyValuePair<IEnumerable<T>, R>[] array, int arrayIndex )
    {
      throw new NotImplementedException();
    }

    public Int32 Count
    {
      get
      {
        return dict.Count;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        throw new NotImplementedException();
      }
    }

    public Boolean Remove( KeyValuePair<IEnumerable<T>, R> item )
    {
      throw new NotImplementedException();
    }

    public IEnumerator<KeyValuePair<IEnumerable<T>, R>> GetEnumerator()
    {
      throw new NotImplementedException();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      throw new NotImplementedException();
    }
  }
}
