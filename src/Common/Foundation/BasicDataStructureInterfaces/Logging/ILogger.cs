/*
 * Logging abstraction: an ILogManager hands out named ILogger instances by name or by type. Each
 * logger offers six levels, and each level has an enabled flag and three write forms: a plain
 * message, a message with an exception, and a format string with arguments.
 */
using System;

namespace torneTec.Common.Foundation.BasicDataStructureInterfaces.Logging
{
    /// <summary>
    /// A named logger with the usual six levels; callers test Is*Enabled before building messages.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ILogger
    {
        string Name { get; }
        bool IsTraceEnabled { get; }
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        void Fatal(string message);
        void Error(string message);
        void Warn(string message);
        void Info(string message);
        void Debug(string message);
        void Trace(string message);
        /// <summary>
        /// These overloads pass an Exception alongside the message at the same level.
        /// </summary>
        void Fatal(string message, Exception exception);
        void Error(string message, Exception exception);
        void Warn(string message, Exception exception);
        void Info(string message, Exception exception);
        void Debug(string message, Exception exception);
        void Trace(string message, Exception exception);
        /// <summary>
        /// The params object[] args let callers supply the values for the format string without
        /// building the text themselves.
        /// </summary>
        void FatalFormat(string message, params object[] args);
        void ErrorFormat(string message, params object[] args);
        void WarnFormat(string message, params object[] args);
        void InfoFormat(string message, params object[] args);
        void DebugFormat(string message, params object[] args);
        void TraceFormat(string message, params object[] args);
    }

    /// <summary>
    /// Hands out loggers by name or by type.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface ILogManager
    {
        ILogger GetLogger(string name);
        /// <summary>
        /// Second lookup path, for callers that hold a Type rather than a name.
        /// </summary>
        ILogger GetLogger(Type type);
    }
}
