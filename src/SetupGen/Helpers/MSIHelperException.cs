using torneTec.SetupGen.Logging;

// ReSharper disable once CheckNamespace
namespace torneTec.SetupGen.Helpers
{
    using System;

    /// <summary>
    /// Exception import
    /// </summary>
    public class MSIHelperException : Exception
    {
        /// <summary>
        /// Exception default
        /// </summary>
        public MSIHelperException()
        {
        }

        /// <summary>
        /// Exception with message
        /// </summary>
        /// <param name="msg">The exception message</param>
        public MSIHelperException(string msg)
            : base(msg)
        {
        }
    }
}
