using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torneTec.Common.Foundation.BasicDataStructures.Function;
using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using System.Runtime.InteropServices;

namespace torneTec.Common.Foundation.BasicDataStructures.Property
{
    /// <summary>
    /// Creates slim property objects
    /// </summary>
    [ComVisible(false)]
    public static class SlimProperty
    {
        /// <summary>
        /// Creates a property that returns a fixed value (no matter whom it is asked for).
        /// It supports additional information.
        /// </summary>
        /// <typeparam name="T">Type of the tag (ignored most times)</typeparam>
        /// <typeparam name="R">type of the value</typeparam>
        /// <param name="theValue">value to be returned by the property</param>
        /// <returns>the slim property object</returns>
        public static IProperty<T, R> CreatePropertyThatReturnsOneValue<T, R>(R theValue)
        {
            // The value is captured once; later changes to a reference type's contents are
            // visible, but the reference itself never changes.
            return new PropertyThatReturnsOneValue<T, R>(theValue);
        }

        /// <summary>
        /// Creates a property that has only the additional information like name, unit, .. (no values)
        /// It supports additional information, forwarding get/set to an IDictionary
        /// </summary>
        /// <typeparam name="T">Type of the tag (ignored most times)</typeparam>
        /// <typeparam name="R">type of the value</typeparam>
        /// <returns>the slim property object</returns>
        public static IProperty<T, R> CreatePropertyWithAdditionalInformationDictionary<T, R>()
        {
            return new PropertyWithAdditionalInformationDictionary<T, R>();
        }

        /// <summary>
        /// Creates a property that has only the additional information like name, unit, .. (no values)
        /// It supports additional information, forwarding get/set to an IDictionary
        /// Constructor is private so this object needs to be created by an factory.
        /// </summary>
        /// <typeparam name="T">Type of the tag (ignored most times)</typeparam>
        /// <typeparam name="R">type of the value</typeparam>
        private sealed class PropertyWithAdditionalInformationDictionary<T, R> : PropertyBase<T, R>
        {
            private readonly IDictionary<string, object> additionalInformation;

            /// <summary>
            /// Constructor is private so this object needs to be created by an factory.
            /// </summary>
            internal PropertyWithAdditionalInformationDictionary()
            {
                additionalInformation = new Dictionary<string, object>();
            }
            /// <summary>
            /// Unknown names return null, the same as a name explicitly set to null.
            /// </summary>
            public override object AdditionalInformation(string name)
            {
                object value;
                additionalInformation.TryGetValue(name, out value);
                return value;
            }

            public override bool SetAdditionalInformation(string name, object v)
            {
                // Always succeeds; an existing name is overwritten and a null value is stored as
                // an entry.
                additionalInformation[name] = v;
                return true;
            }

            public override string ToString()
            {
                StringBuilder result = new StringBuilder();
                result.Append("PropertyWithAdditionalInformationDictionary(");
                DebugHelper.AppendDebugInfo(this, result, true);
                result.Append(")");
                return result.ToString();
            }
        }

        /// <summary>
        /// Creates a property that returns a fixed value (no matter whom it is asked for).
        /// It supports additional information.
        /// Constructor is private so this object needs to be created by an factory.
        /// </summary>
        /// <typeparam name="T">Type of the tag (ignored most times)</typeparam>
        /// <typeparam name="R">type of the value</typeparam>
        private sealed class PropertyThatReturnsOneValue<T, R> : PropertyBase<T, R>
        {
            private readonly GetterFunctionImpl getterFunction;
            /// <summary>
            /// Constructor is private so this object needs to be created by an factory.
            /// </summary>
            /// <param name="theValue">value to be returned by the property</param>
            internal PropertyThatReturnsOneValue(R theValue)
            {
                getterFunction = new GetterFunctionImpl(theValue);
            }
            public override IFunction<T, R> GetterFunction
            {
                get { return getterFunction; }
            }

            public override string ToString()
            {
                StringBuilder result = new StringBuilder();
                result.Append("PropertyThatReturnsOneValue(");
                DebugHelper.AppendDebugInfo(this, result, true);
                result.Append(")");
                return result.ToString();
            }

            private sealed class GetterFunctionImpl : FunctionBase<T, R>
            {
                private readonly R theValue;
                internal GetterFunctionImpl(R theValue)
                {
                    this.theValue = theValue;
                }

                /// <summary>
                /// The key is ignored, so every key, including null or unknown ones, maps to the
                /// same value.
                /// </summary>
                public override R Apply(T t)
                {
                    return theValue;
                }
            }
        }
    }
}
