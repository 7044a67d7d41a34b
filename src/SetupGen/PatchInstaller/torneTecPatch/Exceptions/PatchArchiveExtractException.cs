/*
 * Exception type that the patch archive extraction code raises for its own failures. The three
 * public constructors pass the message and inner exception on to Exception, and the protected one
 * restores state on deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch.Exceptions
{
    /// <summary>
    /// Exception for patch archive extracting
    /// </summary>
    [Serializable]
    public class PatchArchiveExtractException : Exception
    {
        // Required overloaded constructors
        public PatchArchiveExtractException() { }

        public PatchArchiveExtractException(string message) : base(message) { }

        public PatchArchiveExtractException(string message, Exception inner) : base(message, inner) { }

        protected PatchArchiveExtractException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
