using System;

namespace torneTec.SetupGen.Helpers.Logging
{
    /// <summary>
    /// This class represents an exception thrown in the context of the logging features.
    /// </summary>
    public class LoggingException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingException"/> class.
        /// </summary>
        public LoggingException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public LoggingException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public LoggingException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
