/*
 * Pairs a value with attached data where only Value takes part in equality and hashing, so two
 * instances with equal values but different Associated compare equal.
 */
namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
  using System;
  using System.Runtime.InteropServices;

  [ComVisible(false)]
  public sealed class AssociateValue<T, A>
  {
    private T m_Value;
    private A m_Associated;

    public T Value
    {
      get
      {
        return this.m_Value;
      }
      set
      {
        this.m_Value = value;
      }
    }

    public A Associated
    {
      get
      {
        return this.m_Associated;
      }
      set
      {
        this.m_Associated = value;
      }
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
        return this.m_Value == null;
      AssociateValue<T, A> associateValue = obj as AssociateValue<T, A>;
      if (associateValue != null)
        return object.Equals(this.m_Value, associateValue.m_Value);
      // A raw object equals this one only when its runtime type is exactly T, so an instance of a
      // subclass of T never matches.
      if (obj.GetType() == typeof (T))
      {
        T value = (T) obj;
        return object.Equals(this.m_Value, value);
      }
      return false;
    }

    public override int GetHashCode()
    {
      if (this.m_Value == null)
        return 0;
      return this.m_Value.GetHashCode();
    }
  }
}
