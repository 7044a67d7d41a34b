/*
 * Formats a T as text by passing each added property's value for that T, in the order added, as
 * the arguments of string.Format. LineBreakString occurrences are then replaced by "\n". A change
 * in any added property is re-raised as a change for all T.
 */
using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructures.Containers;
using torneTec.Common.Foundation.BasicDataStructures.Property;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.Common.Foundation.FundamentalTypes;



namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
  [System.Runtime.InteropServices.ComVisible(false)]
  public class FormatProperty<T, M,R>:SimpleProperty<T,R>
  {
    /// <summary>
    /// A null format string passed to the constructor is stored as an empty string.
    /// </summary>
    string m_FormatString;
    string m_LineBreakString;
    List<IProperty<T, M>> m_Properties;

    public string LineBreakString
    {
      set{m_LineBreakString=value;}
      get{return m_LineBreakString;}
    }
    public FormatProperty(string formatString)
    {
      if(formatString==null)
      {
        formatString="";
      }
      m_FormatString=formatString;
      m_Properties = new List<IProperty<T, M>>();
      SetGetterFunction(new Functor<T, R>(this.Apply));
    }

    /// <summary>
    /// Appends p as the next format argument; its changes are reported as changes of this property.
    /// </summary>
    public void AddProperty(IProperty<T, M> p)
    {
      m_Properties.Add(p);
      p.Changed += PropertyEventHandler;
    }

    /// <summary>
    /// Converts the argument's change into one reported for all T, since any added property feeds
    /// every formatted value.
    /// </summary>
    private void PropertyEventHandler(object prop, PropertyChangedEventArgs<T, M> e)
    {
      SimplePropertyChangedEventArgs<T,R> newEA = SimplePropertyChangedEventArgs<T,R>.CreateForAll(e);
      RaiseEvent((PropertyChangedEventArgs<T,R>)newEA);
    }

    /// <summary>
    /// With format "{0}-{1}" and values 3 and "a" the result is "3-a"; a placeholder beyond the
    /// number of added properties makes string.Format throw FormatException, and the cast throws
    /// unless R is string or object.
    /// </summary>
    private R Apply(T t)
    {
      object[] objects = new object[m_Properties.Count];
      for(int i=0;i<m_Properties.Count;i++)
      {
        objects[i] = m_Properties[i].GetterFunction.Apply(t);
      }
      string s=string.Format(m_FormatString, objects);
      if(m_LineBreakString!=null)
      {
        s=s.Replace(m_LineBreakString,"\n");
      }
      return (R) (object)s;
    }
  }
}
