using System;
using System.Runtime.InteropServices;

/// <summary>
/// Logging section
/// </summary>
namespace torneTec.SetupGen.Logging
{
    /// <summary>
    /// Exception thrown by the logging section
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class LoggingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingException"/> class.
        /// </summary>
        /// <param name="msg">The message.</param>
        public LoggingException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingException"/> class.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <param name="inner">The inner exception.</param>
        public LoggingException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
