namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.CodeGen
{
    using System;

    /// <summary>
    /// Class to hold information about a single attribute,
    /// which contains the information about the attribute type
    /// and optionally the values for the constructor arguments
    /// of the attribute type in case the attribute type has no default constructor.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class AttributeInfo
    {
        /// <summary>
        /// Constructs an AttributeInfo object.
        /// </summary>
        /// <param name="attrType">.NET type of the attribute</param>
        /// <param name="ctorArgs">
        /// For attribute types that have custom constructors,
        /// constructor argument values of the constructor to examine
        /// when utilizing the attribute type in generated custom container code.
        /// If not null, the number and data types of the arguments
        /// must match one of the constructors of attribute type.
        /// </param>
        public AttributeInfo(Type attrType, params object[] ctorArgs)
        {
            this.attrType = attrType;
            this.ctorArgs = ctorArgs;
        }

        /// <summary>
        /// Attribute type
        /// </summary>
        public Type AttributeType
        {
            get
            {
                return attrType;
            }
        }

        /// <summary>
        /// Constructor argument values for attributes with custom constructors:
        /// The number and types of the arguments must match a constructor of the
        /// attribute type.
        /// Is null, if the attribute has no custom constructor.
        /// </summary>
        public object[] CtorArgs
        {
            get
            {
                return ctorArgs;
            }
        }

        /// <summary>
        /// ctorArgs holds whatever array the caller passed; with no extra arguments that is an
        /// empty array, not null.
        /// </summary>
        private Type attrType;
        private object[] ctorArgs;
    }
}
