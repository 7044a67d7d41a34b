/*
 * Pairs a value with an optional IType and routes equality, hashing and text through that type
 * when present; also declares an empty abstract base for IType change events.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Immutable: type and value are set only in the constructor and exposed read-only.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class TypedValue<T>
    {
        private readonly IType type;
        private readonly T value;

        public IType Type
        {
            get { return type; }
        }

        public T Value
        {
            get { return value; }
        }
        
        public TypedValue(IType type, T value)
        {
            this.type = type;
            this.value = value;
        }

        /// <summary>
        /// Equal only when the types are equal by object.Equals, two null types included; values
        /// are then compared with the type's EqualityComparer if it has one, else with
        /// object.Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            TypedValue<T> other = obj as TypedValue<T>;
            if (other == null)
                return false;
            if (!object.Equals(this.type, other.type))
                return false;
            if (type != null)
            {
                IEqualityComparer<object> eC = type.EqualityComparer;
                if (eC != null)
                    return eC.Equals(this.value, other.value);
            }
            return object.Equals(this.value, other.value);
        }

        /// <summary>
        /// Hashes the value with the same comparer Equals uses, falling back to the default
        /// comparer, so equal instances hash alike; mixing starts at 11 and multiplies by 7.
        /// Example: null value and null type give 11; null value with type hash 5 gives 11*7+5 =
        /// 82; the sums wrap on overflow in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int code = 11;
            object v = value;
            if (v == null)
            {
                if (type != null)
                    code = code * 7 + type.GetHashCode();
                return code;
            }
            if (type != null)
            {
                IEqualityComparer<object> eC = type.EqualityComparer ?? EqualityComparer<object>.Default;
                code = code * 7 + eC.GetHashCode(v);
                code = code * 7 + type.GetHashCode();
                return code;
            }
            code = code * 7 + v.GetHashCode();
            return code;
        }

        /// <summary>
        /// Without a type, StringBuilder.Append turns a null value into an empty string and
        /// otherwise uses the value's ToString; with a type, its ValueToString is used and a null
        /// result becomes String.Empty.
        /// </summary>
        public override string ToString()
        {
            if (type == null)
            {
                StringBuilder sB = new StringBuilder();
                sB.Append(value);
                return sB.ToString();
            }
            else
                return type.ValueToString(value) ?? String.Empty;
        }
    }
    
    [System.Runtime.InteropServices.ComVisible(false)]
    public abstract class ITypeChangedEventArgs : EventArgs
    {
        protected ITypeChangedEventArgs() {}
    }
}
