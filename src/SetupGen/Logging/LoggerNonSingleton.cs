using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using NLog;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;
using System.ComponentModel;

namespace torneTec
{
    namespace SetupGen
    {      
        namespace Logging
        {          
            /// <summary>
            /// This class provides basic logging functionality to log to console and file. It is used by most classes of the SetupGen library.
            /// </summary>
            /// <remarks>
            /// It uses the NLog library to do this. However, when using the SetupGen library from outside the application we want to use a different
            /// (preferrably singleton) logger then used by the SetupGen library itself.
            /// </remarks>
            [ComVisible(false)]
            public class LoggerNonSingleton : IDisposable
            {
                #region EnumMode

                /// <summary>
                /// Definition of logging modes.
                /// </summary>
                /// <remarks>
                /// The following modes are defined:
                /// <para>
                ///		<list type="bullet">
                ///			<item><term>Console</term>
                ///				<description><see cref="torneTec.SetupGen.Logging.LoggerNonSingleton"/> logs to console only.</description></item>
                ///			<item><term>File</term>
                ///				<description><see cref="torneTec.SetupGen.Logging.LoggerNonSingleton"/> logs to an ASCII file only.</description></item>
                ///			<item><term>XmlFile</term>
                ///				<description><see cref="torneTec.SetupGen.Logging.LoggerNonSingleton"/> logs to an XML file only.</description></item>
                ///			<item><term>All</term>
                ///				<description><see cref="torneTec.SetupGen.Logging.LoggerNonSingleton"/> logs to console, text file and XML file.</description></item>
                ///			</list>
                /// </para>
                /// </remarks>
                [Flags]
                public enum Modes
                {
                    /// <summary>
                    /// Flag values are distinct bits so modes can be combined with |; All is 1 | 2
                    /// | 4 = 7.
                    /// </summary>
                    Console = 1,
                    File = 2,
                    XmlFile = 4,
                    All = Console | File | XmlFile
                };

                #endregion

                #region Constants

                /// <summary>
                /// Event property key for the message id. It must match the item name in the
                /// ${event-context:item=MessageId} layouts below, or ids will not appear in the
                /// output.
                /// </summary>
                private const string MessageId = "MessageId"; 

                /// <summary>
                /// Parameter names reported in the ArgumentException and ArgumentNullException
                /// thrown by the Init overloads.
                /// </summary>
                private const string ParameterFilename = "filename";
                private const string ParameterXmlFilename = "xmlFileName";

                #endregion

                #region Members

                /// <summary>
                /// The one configuration that every Enable* method adds targets and rules to. It
                /// only takes effect once an Init method assigns it to this instance's logFactory.
                /// </summary>
                private readonly NLog.Config.LoggingConfiguration logConfig;

                /// <summary>
                /// The log factory of this instance, so its configuration leaves the process-wide
                /// LogManager configuration and other instances alone.
                /// </summary>
                private readonly LogFactory logFactory = new LogFactory();

                private ConsoleTarget targetConsole;

                private ConsoleTarget targetStdErr;

                private FileTarget targetFile;

                private FileTarget targetXmlFile;

                private LoggingRule logRuleConsole;

                private LoggingRule logRuleFile;

                private LoggingRule logRuleStdErr;

                private LoggingRule logRuleXml;

                private NLog.Logger logger;

                #endregion

                /// <summary>
                /// Creates a new logger. Call one of the Init methods to configure the log targets.
                /// </summary>
                public LoggerNonSingleton()
                {
                    // The custom layout and renderer are registered before any configuration is
                    // built, so the XML target's layout can be resolved once Init assigns the
                    // configuration.
                    SetupGenLog4JXmlEventLayoutRenderer.Register();
                    SetupGenLog4JXmlEventLayout.Register();
                    this.logConfig = new NLog.Config.LoggingConfiguration();
                    // Default minimum level. Each rule copies this value when it is created, so a
                    // later change only affects rules created after it.
                    MinimumLevel = LogLevel.Info;
                }

                /// <summary>
                /// Returns the name of the log file. May be null, if file logging is not enabled.
                /// </summary>
                public string LogFile
                {
                    get;
                    set;
                }

                /// <summary>
                /// Returns the name of the XML log file. May be null, if file logging is not enabled.
                /// </summary>
                public string LogFileXml
                {
                    get;
                    set;
                }
        
                /// <summary>
                /// Returns/Sets the <see cref="LogLevel">minimum level</see> of the log entries.
                /// </summary>
                private LogLevel MinimumLevel
                {
                    get;
                    set;
                }

                # region IDisposable Members

                /// <summary>
                /// Releases all resources of this object.
                /// </summary>
                public void Dispose()
                {
                    // The console target is released here, and the other targets with this
                    // instance's log factory.
                    if (null != this.targetConsole)
                    {
                        this.targetConsole.Dispose();
                        this.targetConsole = null;
                    }
                    this.logFactory.Dispose();
                }              

                #endregion

                #region Public methods

                /// <summary>
                /// Initializes the logging of the class with mode console, file and/or XML.
                /// </summary>
                /// <param name="logMode">Mode of logging: console, file and/or XML file.</param>
                /// <param name="fileName">Name of the log file.</param>
                /// <param name="className">Name of the Logger class.</param>
                /// <param name="xmlFileName">Name of the XML log file.</param>
                /// <param name="fileLayout">Layout as string.</param>
                /// <param name="encoding">file encoding</param>
                public void Init(Modes logMode, string fileName, string className, string xmlFileName, string fileLayout, Encoding encoding)
                {              
                    // The base Init creates targetFile whenever the File bit is set. The layout
                    // and encoding overrides must therefore come after it, or targetFile would
                    // still be null.
                    Init(logMode, fileName, className, xmlFileName);
                    // Only the File bit is tested. With XmlFile or Console alone, fileLayout and
                    // encoding are ignored.
                    if ((logMode & Modes.File) == Modes.File)
                    {
                        // A null or empty layout keeps the tab separated default set in
                        // EnableFileLogging.
                        if (!String.IsNullOrEmpty(fileLayout))
                        {
                            this.targetFile.Layout = fileLayout; ;
                        }

                        if (encoding != null)
                        {
                            this.targetFile.Encoding = encoding;
                        }
                    }                    
                }                

                /// <summary>
                /// Initializes the logging of the class with mode console, file and/or XML.
                /// </summary>
                /// <param name="logMode">Mode of logging: console, file and/or XML file.</param>
                /// <param name="fileName">Name of the log file.</param>
                /// <param name="className">Name of the Logger class.</param>
                /// <param name="xmlFileName">Name of the XML log file.</param>
                public void Init(Modes logMode, string fileName, string className, string xmlFileName)
                {
                    // This branch is taken only when all three bits are set; partial combinations
                    // go to the else branch. Here the file rule is never Final, so every rule sees
                    // each event.
                    if (Modes.All == (logMode & Modes.All))
                    {
                        EnableConsoleLogging();

                        // Console logging is already enabled before these checks. If a check
                        // throws, logConfig keeps the console rules, but logFactory.Configuration
                        // is not assigned.
                        if (fileName == null)
                        {
                            throw new ArgumentNullException(ParameterFilename, "The parameter fileName must not be null.");
                        }

                        if (xmlFileName == null)
                        {
                            throw new ArgumentNullException(ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                        }

                        if (String.Empty == fileName)
                        {
                            throw new ArgumentException("The parameter fileName must not be empty.", ParameterFilename);
                        }

                        if (String.Empty == xmlFileName)
                        {
                            throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                        }                       

                        EnableFileLogging(fileName);
                        EnableXmlLogging(xmlFileName);
                    }
                    else
                    {
                        if (Modes.Console == (logMode & Modes.Console))
                        {
                            EnableConsoleLogging();
                        }

                        if (Modes.File == (logMode & Modes.File))
                        {
                            if (fileName == null)
                            {
                                throw new ArgumentNullException(ParameterFilename, "The parameter fileName must not be null.");
                            }

                            if (String.Empty == fileName)
                            {
                                throw new ArgumentException("The parameter fileName must not be empty.", ParameterFilename);
                            }
                    
                            // The file rule is marked Final only when no XML rule follows it. With
                            // File | XmlFile it is not Final, so the XML rule added afterwards
                            // still receives events.
                            var stop = (Modes.XmlFile != (logMode & Modes.XmlFile));

                            EnableFileLogging(fileName, stop);
                        }

                        if (Modes.XmlFile == (logMode & Modes.XmlFile))
                        {
                            if (xmlFileName == null)
                            {
                                throw new ArgumentNullException(ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                            }

                            if (String.Empty == xmlFileName)
                            {
                                throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                            }

                            // This repeats what EnableXmlLogging sets. LogFileXml therefore holds
                            // the name even before the target is created.
                            this.LogFileXml = xmlFileName;

                            EnableXmlLogging(xmlFileName);
                        }
                    }

                    // This assignment configures only this instance's log factory. Any other
                    // LoggerNonSingleton, or other code that configured NLog, keeps its targets.
                    this.logFactory.Configuration = this.logConfig;

                    // The logger name shown in the ${logger} console column comes from className.
                    // A null className is passed straight to NLog.
                    this.logger = this.logFactory.GetLogger(className);
                }

                /// <summary>
                /// Initializes the logging of the class with mode console, file and/or XML and the given minimum level for log messages.
                /// </summary>
                /// <param name="logMode">Mode of logging: console, file and/or XML file.</param>
                /// <param name="fileName">Name of the log file.</param>
                /// <param name="className">Name of the Logger class.</param>
                /// <param name="xmlFileName">Name of the XML log file.</param>
                /// <param name="level">Minimum log level.</param>
                public void Init(Modes logMode, string fileName, string className, string xmlFileName, LogLevel level)
                {
                    // This must run before any Enable* call, because each LoggingRule copies
                    // MinimumLevel when it is constructed.
                    MinimumLevel = level;

                    if (Modes.All == (logMode & Modes.All))
                    {
                        EnableConsoleLogging();

                        if (fileName == null)
                        {
                            throw new ArgumentNullException(ParameterFilename, "The parameter fileName must not be null.");
                        }

                        if (xmlFileName == null)
                        {
                            throw new ArgumentNullException(ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                        }

                        if (String.Empty == fileName)
                        {
                            throw new ArgumentException("The parameter fileName must not be empty.", ParameterFilename);
                        }

                        if (String.Empty == xmlFileName)
                        {
                            throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                        }                       

                        // Unlike the other overload, this one never marks the file rule Final.
                        // Events logged in File mode alone therefore still reach later rules.
                        EnableFileLogging(fileName);
                        EnableXmlLogging(xmlFileName);
                    }
                    else
                    {
                        if (Modes.Console == (logMode & Modes.Console))
                        {
                            EnableConsoleLogging();
                        }

                        if (Modes.File == (logMode & Modes.File))
                        {
                            if (fileName == null)
                            {
                                throw new ArgumentNullException(ParameterFilename, "The parameter fileName must not be null.");
                            }

                            if (String.Empty == fileName)
                            {
                                throw new ArgumentException("The parameter fileName must not be empty.", ParameterFilename);
                            }

                            // The file rule is not Final here, even when XmlFile is not set.
                            EnableFileLogging(fileName);
                        }

                        if (Modes.XmlFile == (logMode & Modes.XmlFile))
                        {
                            if (xmlFileName == null)
                            {
                                throw new ArgumentNullException(ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                            }

                            if (String.Empty == xmlFileName)
                            {
                                throw new ArgumentException("The parameter xmlFileName must not be empty.", ParameterXmlFilename);
                            }                            

                            EnableXmlLogging(xmlFileName);
                        }
                    }

                    this.logFactory.Configuration = this.logConfig;

                    this.logger = this.logFactory.GetLogger(className);
                }                

                /// <summary>
                /// Initializes the logger according to the given parameters.
                /// </summary>
                /// <param name="filename">Name of attached Xml file</param>
                /// <param name="className">Name of the Logger class.</param>
                public void InitXml(string filename, string className)
                {
                    // The console rules are added unconditionally. An empty filename leaves
                    // console-only logging, because EnableXmlLogging returns silently on empty
                    // input.
                    EnableConsoleLogging();
                    EnableXmlLogging(filename);
                    
                    this.logFactory.Configuration = this.logConfig;

                    this.logger = this.logFactory.GetLogger(className);
                }
        
                /// <summary>
                /// Logs an information message.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                public void LogInfoMessage(string myText)
                {
                    // Null or empty text is dropped without any output. This holds for every text
                    // overload in this class.
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    // If no Init method has run yet, a logger named after this class is used. It
                    // writes to whatever configuration LogManager currently holds, possibly none.
                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    // This is a fallback to plain stdout for the case where NLog returns no
                    // logger.
                    if (this.logger == null)
                    {
                        Console.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an information message.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                public void LogInfoMessage(int id, string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, myText);
                    // The id is stored as a boxed int here, while most other overloads store the
                    // string from id.ToString("G"). Either form renders as the same decimal digits
                    // in the layouts.
                    theEvent.Properties.Add(MessageId, id);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an information message with a category.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogInfoMessageWithCategory(string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, myText);
                    // The category is added even when it is null or empty, unlike in the id
                    // variant below. "DsCategory" appears in no layout in this file.
                    theEvent.Properties.Add("DsCategory", category);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an information message.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogInfoMessageWithCategory(int id, string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, myText);
                    // For an int, "G" gives plain decimal digits with a minus sign if negative: 42
                    // becomes "42", -7 becomes "-7".
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }
                    
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an information message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogInfoMessage(string format, object arg0)
                {
                    // A null arg0 drops the whole message instead of formatting "{0}" as empty.
                    // Example: LogInfoMessage("x={0}", null) logs nothing.
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    // String.Format throws FormatException if the format references an index
                    // beyond the supplied arguments. Example: "{1}" with one argument throws.
                    string myText = String.Format(format, arg0);

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an information message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogInfoMessage(int id, string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    string myText = String.Format(format, arg0);

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an information message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogInfoMessage(string format, params object[] args)
                {
                    // A null args array drops the message. An empty array still formats, as long
                    // as the format has no placeholders.
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    string myText = String.Format(format, args);

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an information message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogInfoMessage(int id, string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    string myText = String.Format(format, args);

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Info, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an error message.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                public void LogErrorMessage(string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    // Error events match two rules when console logging is enabled: the stdout
                    // rule, if Error is at or above MinimumLevel, and the stderr rule. The same
                    // line then appears on both streams.
                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an error message with message id.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                public void LogErrorMessage(int id, string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    var theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, myText);

                    if (this.logger == null)
                    {
                        // The event is still passed on after this stderr write. It is not a return
                        // path.
                        Console.Error.WriteLine(myText);
                    }

                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }                

                /// <summary>
                /// Logs an error message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogErrorMessage(string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    string myText = String.Format(format, arg0);
                    
                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.Error.WriteLine(myText);
                        return;
                    }

                    // By this point logger is known to be non-null, so the null-conditional always
                    // yields the name.
                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger?.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an error message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogErrorMessage(int id, string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    string myText = String.Format(format, arg0);

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        // Without a return, the message goes to stderr and the event is then
                        // skipped by the null-conditional Log call below.
                        Console.Error.WriteLine(myText);
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger?.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger?.Log(theEvent);
                }

                /// <summary>
                /// Logs an error message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogErrorMessage(string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    string myText = String.Format(format, args);
                    
                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        // Same pattern: write to stderr, then fall through to a null-conditional
                        // log call.
                        Console.Error.WriteLine(myText);
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger?.Name, myText);
                    this.logger?.Log(theEvent);
                }

                /// <summary>
                /// Logs an error message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogErrorMessage(int id, string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    string myText = String.Format(format, args);

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an error message with a category.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogErrorMessageWithCategory(string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    if (this.logger == null)
                    {
                        Console.Error.WriteLine(myText);
                        return;
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger?.Name, myText);

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an error message with a category.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogErrorMessageWithCategory(int id, string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Error, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an Warning message.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                public void LogWarningMessage(string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    // With a null logger, the null-conditionals build the event with a null name
                    // and skip the log call.
                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger?.Name, myText);
                    this.logger?.Log(theEvent);
                }

                /// <summary>
                /// Logs an Warning message with message id.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                public void LogWarningMessage(int id, string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an Warning message with a category.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogWarnMessageWithCategory(string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, myText);

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an Warning message with a category.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogWarnMessageWithCategory(int id, string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an Warning message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogWarningMessage(string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, arg0);
                    
                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an Warning message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogWarningMessage(int id, string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, args);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, myText);
                    // "D" and "G" produce the same decimal digits for an int, so ids from this
                    // overload look like those from the others.
                    theEvent.Properties.Add(MessageId, id.ToString("D"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an Warning message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogWarningMessage(string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, args);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Warn, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }
        
                /// <summary>
                /// Logs a trace message.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                public void LogTraceMessage(string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a trace message.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                public void LogTraceMessage(int id, string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a trace message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogTraceMessage(string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, arg0);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a trace message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogTraceMessage(int id, string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, arg0);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a trace message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogTraceMessage(string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, args);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a trace message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogTraceMessage(int id, string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, args);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a trace message with a category.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogTraceMessageWithCategory(string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, myText);

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a trace message with a category.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogTraceMessageWithCategory(int id, string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Trace, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));
                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs an empty line.
                /// </summary>
                public void LogEmptyLine()
                {
                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    // Logged at Info, so the empty line appears only when MinimumLevel is Info or
                    // lower. The text checks in the other methods are bypassed on purpose to allow
                    // an empty message.
                    this.logger.Info(String.Empty);
                }

                /// <summary>
                /// Logs a debug message.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                public void LogDebugMessage(string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a debug message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogDebugMessage(string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, arg0);
                    
                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a debug message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogDebugMessage(string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, args);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a debug message with message id.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                public void LogDebugMessage(int id, string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a debug message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogDebugMessage(int id, string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, arg0);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a debug message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogDebugMessage(int id, string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, args);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a debug message with a category.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogDebugMessageWithCategory(string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, myText);

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a debug message with a category.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogDebugMessageWithCategory(int id, string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Debug, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));
                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a fatal message.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                public void LogFatalMessage(string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }                

                /// <summary>
                /// Logs a fatal message.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                public void LogFatalMessage(int id, string myText)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a fatal message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogFatalMessage(string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }


                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, arg0);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a fatal message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="arg0">Argument to log according to format string.</param>
                public void LogFatalMessage(int id, string format, object arg0)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (arg0 == null))
                    {
                        return;
                    }


                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, arg0);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a fatal message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogFatalMessage(string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, args);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, myText);
                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a fatal message. The message text is build by <see name="String.Format"/>.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="format">Format string according to <see cref="string.Format">string.Format(format, args)</see>.</param>
                /// <param name="args">Argument to log according to format string.</param>
                public void LogFatalMessage(int id, string format, params object[] args)
                {
                    if ((String.IsNullOrEmpty(format))
                        || (args == null))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    string myText = String.Format(format, args);

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    this.logger.Log(theEvent);
                }
        
                /// <summary>
                /// Logs a fatal message with a category.
                /// </summary>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogFatalMessageWithCategory(string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, myText);

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }

                /// <summary>
                /// Logs a fatal message with a category.
                /// </summary>
                /// <param name="id">Enumeration torneTec.Log.MessageIds for message id.</param>
                /// <param name="myText">Message text to log</param>
                /// <param name="category">Category of message</param>
                public void LogFatalMessageWithCategory(int id, string myText, string category)
                {
                    if (String.IsNullOrEmpty(myText))
                    {
                        return;
                    }

                    if (this.logger == null)
                    {
                        this.logger = LogManager.GetCurrentClassLogger();
                    }

                    LogEventInfo theEvent = new LogEventInfo(LogLevel.Fatal, this.logger.Name, myText);
                    theEvent.Properties.Add(MessageId, id.ToString("G"));

                    if (!String.IsNullOrEmpty(category))
                    {
                        theEvent.Properties.Add("DsCategory", category);
                    }

                    this.logger.Log(theEvent);
                }
        
                /// <summary>
                /// Sets the name of the log file. 
                /// </summary>
                /// <param name="fileName">Name of the log file, may be empty.</param>
                public void SetNewLoggingFile(string fileName)
                {                            
                    string logFileOld = null;
                    bool hasReplacedLogFile = false;

                    // LockObject is static, so this lock is shared by every instance in the
                    // process.
                    lock (LockObject)
                    {
                        try
                        {
                            logFileOld = this.LogFile;

                            this.targetFile.FileName = fileName;
                            this.LogFile = fileName;
                            hasReplacedLogFile = true;
                        }
                        catch (Exception ex)
                        {
                            this.LogErrorMessage("Redirecting the log file location to <{0}> failed. Exception: {1}.", fileName, ex.Message);
                            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
                            this.LogErrorMessage(st.ToString());
                        }
                    }
            
                    // The trace message is written outside the lock. It appears only when
                    // MinimumLevel is Trace.
                    if (hasReplacedLogFile)
                    {
                        // logFileOld may be null when no file was set before. Because the format
                        // overload drops nothing for a non-null args array, the message still
                        // logs.
                        this.LogTraceMessage("Logging was redirected from file <{0}> to <{1}>.", logFileOld, fileName);
                    }
                }

                /// <summary>
                /// Returns the inner most exception and also all inner exceptions with <br />stack trace.
                /// </summary>
                /// <param name="ex">Observed exception.</param>
                /// <returns>The inner most exception including all inner exceptions incl. stack traces.</returns>
                public string GetFullStackTrace(Exception ex)
                {
                    // On null input, a fixed text is returned instead of throwing, so callers can
                    // pass the result straight to a log method.
                    if (ex == null)
                    {
                        return "Error calling FullStackTrace: parameter must not be null.";
                    }

                    int count = 0;
                    Exception tmpEx = ex.InnerException;
                    // The outermost exception's own stack trace forms the tail of the result. Its
                    // Message is not included, only the messages of the inner exceptions.
                    StringBuilder retStr = new StringBuilder(ex.StackTrace);

                    // The builder is local, so this lock guards nothing shared. It only serializes
                    // callers through the static LockObject.
                    lock (LockObject)
                    {				
                        // The walk stops after 50 inner exceptions, which bounds the work on very
                        // deep exception chains.
                        for (; (tmpEx != null) && (count < 50); tmpEx = tmpEx.InnerException)
                        {
                            // Each piece is inserted at index 0, in reverse, so each inner
                            // exception ends up before the one that wraps it, and the innermost
                            // comes first. For A wrapping B wrapping C, the result is NewLine, "
                            // [", C.Message, "]", NewLine, C stack, then the same block for B,
                            // then A's stack.
                            retStr.Insert(0, tmpEx.StackTrace);
                            retStr.Insert(0, Environment.NewLine);
                            retStr.Insert(0, "]");
                            retStr.Insert(0, tmpEx.Message);
                            retStr.Insert(0, " [");
                            retStr.Insert(0, Environment.NewLine);
                            count++;
                        }
                    }

                    return retStr.ToString();
                }

                public void LogErrorException(Exception ex)
                {
                    if (this.logger == null)
                    {
                        this.logger = NLog.LogManager.GetCurrentClassLogger();
                    }

                    // The exception is attached to the event, so the ${exception} layout slot
                    // renders it. A null ex throws a NullReferenceException when ex.Message is
                    // read.
                    this.logger.Log(LogLevel.Error, ex, ex.Message);
                }

                #endregion      

                #region Private methods

                /// <summary>
                /// Enables logging to console.
                /// </summary>
                private void EnableConsoleLogging()
                {
                    // Each call creates a new target and adds new rules. Calling an Init method
                    // twice on the same instance therefore adds duplicate rules, and lines are
                    // printed twice.
                    this.targetConsole = new ConsoleTarget();
                    this.logConfig.AddTarget("console", this.targetConsole);
                    // Backslash-escaped colons keep NLog from treating ":" as a layout option
                    // separator inside the date format.
                    this.targetConsole.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
                    // This rule applies to every logger name ("*") and every level from
                    // MinimumLevel up. It is never Final, so events continue to the rules added
                    // after it.
                    this.logRuleConsole = new LoggingRule("*", MinimumLevel, this.targetConsole);
                    this.logConfig.LoggingRules.Add(this.logRuleConsole);                    

                    // The second console target writes to stderr and is limited to Error through
                    // Fatal, whatever MinimumLevel is. Errors still reach stderr when MinimumLevel
                    // is set above Error.
                    this.targetStdErr = new ConsoleTarget() { Name = "stdErr", StdErr = true, };
                    this.logConfig.AddTarget("stdErr", this.targetStdErr);
                    this.targetStdErr.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
                    this.logRuleStdErr = new LoggingRule("*", LogLevel.Error, LogLevel.Fatal, this.targetStdErr);
                    this.logConfig.LoggingRules.Add(this.logRuleStdErr);
                }

                /// <summary>
                /// Enables logging to console.
                /// </summary>
                private void EnableConsoleLoggingForAgent()
                {
                    // This is the same setup as EnableConsoleLogging, except the stdout target is
                    // registered under the name "consoleForAgent".
                    this.targetConsole = new ConsoleTarget();
                    this.logConfig.AddTarget("consoleForAgent", this.targetConsole);
                    this.targetConsole.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
                    this.logRuleConsole = new LoggingRule("*", MinimumLevel, this.targetConsole);
                    this.logConfig.LoggingRules.Add(this.logRuleConsole);

                    this.targetStdErr = new ConsoleTarget() { Name = "stdErr", StdErr = true, };
                    this.logConfig.AddTarget("stdErr", this.targetStdErr);
                    this.targetStdErr.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
                    this.logRuleStdErr = new LoggingRule("*", LogLevel.Error, LogLevel.Fatal, this.targetStdErr);
                    this.logConfig.LoggingRules.Add(this.logRuleStdErr);
                }

                /// <summary>
                /// Enables logging to file.
                /// </summary>
                /// <param name="fileName">Name of log file.</param>
                /// <param name="stop">Causes this rule to stop executing
                /// when a match is found (<b>false</b> is the default)</param>
                private void EnableFileLogging(string fileName, bool stop = false)
                {
                    // Unlike EnableXmlLogging, which returns silently, an empty name throws here.
                    if (String.IsNullOrEmpty(fileName))
                    {
                        throw new ArgumentException("Log file name must not be empty.");
                    }

                    this.LogFile = fileName;

                    // The text file layout is tab separated: time, id, level, message, exception.
                    // An empty id still leaves its tab, so the columns stay aligned.
                    string cEventLayout = "${date:format=HH\\:mm\\:ss}\t${event-context:item=MessageId}\t${level}\t${message}\t${exception}";

                    // With KeepFileOpen false and ConcurrentWrites true, the file is opened for
                    // each write. Other processes can then share or rotate it, at the cost of an
                    // open per event.
                    this.targetFile = new FileTarget()
                    {                        
                        Layout = cEventLayout,
                        FileName = fileName,
                        ConcurrentWrites = true,                        
                        KeepFileOpen = false,
                    };

                    this.logConfig.AddTarget("file", this.targetFile);

                    this.logRuleFile = new LoggingRule("*", MinimumLevel, this.targetFile);
                    // A Final rule stops NLog from evaluating any rules added after it for
                    // matching events.
                    if (stop != false)
                    {
                        this.logRuleFile.Final = true;
                    }

                    this.logConfig.LoggingRules.Add(this.logRuleFile);
                }

                /// <summary>
                /// Enables loggig to XML file.
                /// </summary>
                /// <param name="filename">Name of loggig file.</param>
                private void EnableXmlLogging(string filename)
                {
                    // Empty or null input means no XML target and no change to LogFileXml.
                    if (String.IsNullOrEmpty(filename))
                    {
                        return;
                    }

                    this.LogFileXml = filename;

                    this.targetXmlFile = new FileTarget()
                    {
                        FileName = filename,
                    };

                    this.logConfig.AddTarget("xml", this.targetXmlFile);

                    // The custom layout is assigned after AddTarget, but before the configuration
                    // is handed to logFactory, so it is in place when the target initializes.
                    this.targetXmlFile.Layout = new SetupGenLog4JXmlEventLayout();

                    // The XML rule is always Final. It is added last by every Init path, so this
                    // only matters for rules added to logConfig later.
                    this.logRuleXml = new LoggingRule("*", MinimumLevel, this.targetXmlFile)
                    {
                        Final = true
                    };

                    this.logConfig.LoggingRules.Add(this.logRuleXml);
                }

                #endregion

                /// <summary>
                /// Lock object to allow thread safe impelmentation.
                /// </summary>
                private static readonly object LockObject = new Object();
            }
        }
    }
}
