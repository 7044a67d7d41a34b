/*
 * Pairs a value with a separate display string: ToString returns the stored string, while Equals
 * and GetHashCode look only at the wrapped value. So two wrappers with equal values but different
 * text are equal.
 */
using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [ComVisible(false)]
    public sealed class ToStringWrapper<T>
    {
        private T m_Value;

        public T Value
        {
            get
            {
                return m_Value;
            }

            set
            {
                m_Value = value;
            }
        }

        private string m_ToStringValue;
        public string ToStringValue
        {
            get
            {
                return m_ToStringValue;
            }

            set
            {
                m_ToStringValue = value;
            }
        }
        public ToStringWrapper(T v, string s)
        {
            this.m_Value = v;
            this.m_ToStringValue = s;
        }
        public override int GetHashCode()
        {
            // A null value hashes to the constant 0x0b, which fits Equals treating two null-valued
            // wrappers as equal.
            if (this.m_Value != null)
                return this.m_Value.GetHashCode();
            else return 0x0b;
        }
        public override bool Equals( Object obj)
        {
            // Null, or an object that is not a ToStringWrapper of the same T, gives false.
            ToStringWrapper<T> o = obj as ToStringWrapper<T>;
            if (o != null)
            {
                if (this.m_Value == null)
                    return o.m_Value==null;
                else
                    return this.m_Value.Equals(o.m_Value);
            }
            else
            {
                return false;
            }
        }
        public override string ToString()
        {
            // Returns null if the wrapper was built with a null string.
            return this.ToStringValue;
        }
    }
}
