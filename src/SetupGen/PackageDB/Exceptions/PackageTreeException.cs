using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.PackageDB.Exceptions
{
    /// <summary>
    /// This exception is thrown, if a package tree cannot be written or read (io or xml serialization issue).
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class PackageTreeException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PackageTreeException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public PackageTreeException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageTreeException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="ex">The inner exception.</param>
        public PackageTreeException(string message, Exception ex) : base(message, ex)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageTreeException"/> class.
        /// </summary>
        /// <param name="info">The serialized object data about the exception being thrown.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected PackageTreeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
