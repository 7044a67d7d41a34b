/*
 * Logger that discards everything: every level reports itself disabled, and every write method has
 * an empty body, whether it takes a plain message, an exception or a format with arguments.
 */
using Microsoft.CodeAnalysis;
using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.Logging
{
    internal class NoOpLogger : ILogger
    {
        public string Name => "NoOpLogger";
        /// <summary>
        /// All Is...Enabled flags return false, so callers that test them before building a message
        /// skip that work entirely.
        /// </summary>
        public bool IsTraceEnabled => false;
        public bool IsDebugEnabled => false;
        public bool IsInfoEnabled => false;
        public bool IsWarnEnabled => false;
        public bool IsErrorEnabled => false;
        public bool IsFatalEnabled => false;
        public void Fatal(string message)
        { }
        public void Error(string message)
        { }
        public void Warn(string message)
        { }
        public void Info(string message)
        { }
        public void Debug(string message)
        { }
        public void Trace(string message)
        { }
        /// <summary>
        /// The exception overloads ignore the exception as well, so nothing is rethrown or
        /// recorded.
        /// </summary>
        public void Fatal(string message, Exception exception)
        { }
        public void Error(string message, Exception exception)
        { }
        public void Warn(string message, Exception exception)
        { }
        public void Info(string message, Exception exception)
        { }
        public void Debug(string message, Exception exception)
        { }
        public void Trace(string message, Exception exception)
        { }
        /// <summary>
        /// The Format variants neither format the message nor read args, so a format string that
        /// does not match its arguments raises nothing here.
        /// </summary>
        public void FatalFormat(string message, params object[] args)
        { }
        public void ErrorFormat(string message, params object[] args)
        { }
        public void WarnFormat(string message, params object[] args)
        { }
        public void InfoFormat(string message, params object[] args)
        { }
        public void DebugFormat(string message, params object[] args)
        { }
        public void TraceFormat(string message, params object[] args)
        { }
    }
}
