using System;
using System.Runtime.InteropServices;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using System.Text;

namespace torneTec.SetupGen.Logging
{
	/// <summary>
	/// The logger class for all SetupGen clients. Supports logging to console, file and xml file.
	/// Use the Init...() method to initialize the logger and to enable log-targets.
	/// </summary>
	[ComVisible(false)]
	public class Logger : IDisposable
    {
        private const string ParameterFilename = "filename";
        private const string ParameterXmlFilename = "xmlfilename";
        private const string MessageId = "MessageId";
        private static Logger instance;
        private static readonly object LockObject = new object();
        private LoggingConfiguration logConfig;
        private ColoredConsoleTarget targetConsole;
        private FileTarget targetFile;
        private ColoredConsoleTarget targetStdErr;
        private FileTarget targetXmlFile;
        private LoggingRule logRuleConsole;
        private LoggingRule logRuleFile;
        private LoggingRule logRuleStdErr;
        private LoggingRule logRuleXml;
        private NLog.Logger logger;

        /// <summary>
        /// The log targets; flags, so they can be combined.
        /// </summary>
        [Flags]
        public enum Modes
        {
            Console = 1,
            File = 2,
            XmlFile = 4,
            All = Console | File | XmlFile
        }

        /// <summary>
        /// The constructor only prepares an empty configuration and an Info minimum level. Nothing
        /// is logged until one of the Init methods runs, and log calls made before that throw
        /// because logger is null.
        /// </summary>
        private Logger()
        {
            this.logConfig = new LoggingConfiguration();

            this.MinimumLevel = LogLevel.Info;
        }

        /// <summary>
        /// Gets an instance of the <see cref="Logger"/>.
        /// </summary>
        /// <value>The <see cref="Logger"/>.</value>
        public static Logger Instance
        {
            get
            {
                // The lock makes first-time creation safe when several threads call this at once,
                // so only one instance is ever made.
                lock (LockObject)
                {
                    if (instance == null)
                    {
                        instance = new Logger();
                    }

                    return instance;
                }
            }

        }

        #region Properties
        /// <summary>
        /// Gets or sets the log file.
        /// </summary>
        /// <value>The log file.</value>
        public string LogFile { get; set; }

        /// <summary>
        /// Gets or sets the log file xml.
        /// </summary>
        /// <value>The log file xml.</value>
        public string LogFileXml { get; set; }

        /// <summary>
        /// Only read when rules are built. Changing it later does not affect rules that already
        /// exist.
        /// </summary>
        private LogLevel MinimumLevel { get; set; }
        #endregion

        #region IDispose...
        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Only the stdOut console target is released here. The file, XML and stdErr targets
            // and the NLog configuration are left as they are.
            if (targetConsole != null)
            {
                this.targetConsole.Dispose();
                this.targetConsole = null;
            }
        }
        #endregion

        #region Init
        /// <summary>
        /// Initialize the Logger for use by the tools. If you want a personal initialization for
        /// your client use the Init - Method.
        /// </summary>
        /// <param name="logMode">Enable the one <see cref="Logger.Modes"/>.</param>
        /// <param name="fileName">Filename of the log file.</param>
        /// <param name="className">Client caller of the logger.</param>
        /// <param name="xmlFileName">Filename of the xml log file.</param>
        /// <param name="encoding">Encoding of the target file</param>
        /// <param name="fileLayout">Layout of the file target</param>
        /// <param name="consoleLayout">Layout of the console target</param>
        public void InitWithLayout(Modes logMode, string fileName, string className, string xmlFileName, System.Text.Encoding encoding, string fileLayout = "", string consoleLayout = "")
        {
            // Init replaces logConfig and assigns it, so the layout and encoding set below change
            // targets that are already active.
            this.Init(logMode, fileName, className, xmlFileName);

            // targetFile is only set when File or All was requested, so this check keeps it from
            // being null here.
            if ((logMode & Modes.File) == Modes.File)
            {
                if (!string.IsNullOrEmpty(fileLayout))
                {
                    this.targetFile.Layout = fileLayout;
                }
                if (encoding != null)
                {
                    this.targetFile.Encoding = encoding;
                    // The reload makes the already-running configuration pick up the new encoding.
                    LogManager.Configuration.Reload();
                }
            }

            if ((logMode & Modes.Console) == Modes.Console)
            {
                if (!string.IsNullOrEmpty(consoleLayout))
                {
                    this.targetConsole.Layout = consoleLayout;
                    LogManager.Configuration.Reload();
                }
            }

            // Reassigning the same config object makes NLog apply the layout changes above.
            LogManager.Configuration = this.logConfig;
            this.logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Initializes the logger for use by an agent, with its own target names.
        /// </summary>
        /// <param name="logMode">Enable the one <see cref="Logger.Modes"/>.</param>
        /// <param name="fileName">Filename of the log file.</param>
        /// <param name="className">Client caller of the logger</param>
        /// <param name="xmlFileName">Filename of the xml log file.</param>
        public void InitForAgent(Modes logMode, string fileName, string className,
            string xmlFileName)
        {
            // Same validation as Init, but it builds targets with the agent target names, keeps
            // the current MinimumLevel and keeps adding to the existing logConfig.
            if ((logMode & Modes.All) == Modes.All)
            {
                this.EnableConsoleLoggingForAgent();

                if (fileName == null)
                {
                    throw new ArgumentNullException(Logger.ParameterFilename, "The parameter fileName must not be null.");
                }

                if (xmlFileName == null)
                {
                    throw new ArgumentNullException(Logger.ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                }

                if (string.Empty == fileName)
                {
                    throw new ArgumentException("The parameter fileName must not be empty.", Logger.ParameterFilename);
                }

                if (string.Empty == xmlFileName)
                {
                    throw new ArgumentException("The parameter xmlFileName must not be empty.", Logger.ParameterXmlFilename);
                }

                this.EnableFileLoggingForAgent(fileName, false);
                this.EnableXmlLoggingForAgent2(xmlFileName);
            }
            else
            {
                if ((logMode & Modes.Console) == Modes.Console)
                {
                    this.EnableConsoleLoggingForAgent();
                }

                if ((logMode & Modes.File) == Modes.File)
                {
                    if (fileName == null)
                    {
                        throw new ArgumentNullException(Logger.ParameterFilename, "The parameter fileName must not be null.");
                    }

                    if (string.Empty == fileName)
                    {
                        throw new ArgumentException("The parameter fileName must not be empty.", Logger.ParameterFilename);
                    }

                    // The file rule is final only when no XML rule follows it; see
                    // EnableFileLoggingForAgent.
                    bool stop = (logMode & Modes.XmlFile) != Modes.XmlFile;
                    this.EnableFileLoggingForAgent(fileName, stop);
                }

                if ((logMode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException(Logger.ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                    }

                    if (string.Empty == xmlFileName)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", Logger.ParameterXmlFilename);
                    }

                    this.EnableXmlLoggingForAgent2(xmlFileName);
                }
            }

            // logConfig is not recreated here, so calling this after Init adds agent targets next
            // to the existing ones.
            LogManager.Configuration = this.logConfig;

            //init the logger, do not conflict with tools
            this.logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Initialize the Logger. Call this routine right at the beginning.
        /// </summary>
        /// <param name="logMode">Enable the one <see cref="Logger.Modes"/>.</param>
        /// <param name="fileName">Filename of the log file.</param>
        /// <param name="className">Client caller of the logger.</param>
        /// <param name="xmlFileName">Filename of the xml log file.</param>
        /// <param name="level">Logging level for console, file output</param>
        /// <exception cref="System.ArgumentNullException">If parameter fileName is null.</exception>
        /// <exception cref="System.ArgumentException">If parameter fileName is empty.</exception>
        public void Init(Modes logMode, string fileName = "", string className = "", string xmlFileName = "", LoggingLevel level = LoggingLevel.Trace)
        {
            // Each call starts from a fresh configuration, so targets and rules from an earlier
            // Init are dropped when it is assigned to LogManager below.
            this.logConfig = new LoggingConfiguration();

            //set the minimum level
            this.MinimumLevel = this.GetNlogLevel(level);

            // All must contain every flag, so this branch runs only when all of them are set. It
            // checks both file names up front, but the console target is created before the checks
            // and is left on the unassigned config if one throws.
            if ((logMode & Modes.All) == Modes.All)
            {
                this.EnableConsoleLogging();

                if (fileName == null)
                {
                    throw new ArgumentNullException(Logger.ParameterFilename, "The parameter fileName must not be null.");
                }

                if (xmlFileName == null)
                {
                    throw new ArgumentNullException(Logger.ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                }

                if (string.Empty == fileName)
                {
                    throw new ArgumentException("The parameter fileName must not be empty.", Logger.ParameterFilename);
                }

                if (string.Empty == xmlFileName)
                {
                    throw new ArgumentException("The parameter xmlFileName must not be empty.", Logger.ParameterXmlFilename);
                }

                // False: the file rule is not final here, so events still reach the XML rule added
                // next.
                this.EnableFileLogging(fileName, false);
                this.EnableXmlLogging(xmlFileName);
            }
            else
            {
                if ((logMode & Modes.Console) == Modes.Console)
                {
                    this.EnableConsoleLogging();
                }

                if ((logMode & Modes.File) == Modes.File)
                {
                    if (fileName == null)
                    {
                        throw new ArgumentNullException(Logger.ParameterFilename, "The parameter fileName must not be null.");
                    }

                    if (string.Empty == fileName)
                    {
                        throw new ArgumentException("The parameter fileName must not be empty.", Logger.ParameterFilename);
                    }

                    // The file rule is final only when no XML rule follows it; see
                    // EnableFileLogging.
                    bool stop = (logMode & Modes.XmlFile) != Modes.XmlFile;
                    this.EnableFileLogging(fileName, stop);
                }

                if ((logMode & Modes.XmlFile) == Modes.XmlFile)
                {
                    if (xmlFileName == null)
                    {
                        throw new ArgumentNullException(Logger.ParameterXmlFilename, "The parameter xmlFileName must not be null.");
                    }

                    if (string.Empty == xmlFileName)
                    {
                        throw new ArgumentException("The parameter xmlFileName must not be empty.", Logger.ParameterXmlFilename);
                    }

                    this.EnableXmlLogging(xmlFileName);
                }
            }

            // Assigning the configuration is what makes NLog build the targets. Until this point
            // the rules exist only on logConfig.
            LogManager.Configuration = this.logConfig;

            //init the logger
            this.logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Initialize the XML Logger. Call this routine right at the beginning.
        /// </summary>
        /// <param name="filename">Filename of the log file.</param>
        /// <param name="className">Client caller of the logger.</param>
        public void InitXml(string filename, string className)
        {
            // Console logging is always turned on here. An empty filename skips the XML target
            // without any error.
            this.EnableConsoleLogging();
            this.EnableXmlLogging(filename);
            LogManager.Configuration = this.logConfig;

            //init the logger
            this.logger = LogManager.GetLogger(className);
        }
        #endregion

        #region ChangeFiles
        /// <summary>
        /// Sets a new file for the file-logging.
        /// </summary>
        /// <param name="fileName">Name of the new logging file.</param>
        public void SetNewLoggingFile(string fileName)
        {
            string oldFileName = null;
            bool successful;
            // Shares the lock with Instance and GetFullStackTrace. The file target is changed
            // under the lock, but the trace message is written outside it.
            lock (LockObject)
            {
                try
                {
                    oldFileName = this.LogFile;
                    // Throws NullReferenceException, which the catch handles, when no file target
                    // was set up by an Init.
                    this.targetFile.FileName = fileName;
                    this.LogFile = fileName;
                    successful = true;
                }
                catch (Exception ex)
                {
                    // The failure is logged through the same logger, which still writes to the
                    // previous file.
                    this.LogErrorMessage("Redirecting the log file location to <{0}> failed. Exception: {1}.", fileName, ex.Message);
                    var stackTrace = new System.Diagnostics.StackTrace();
                    this.LogErrorMessage(stackTrace.ToString());
                    successful = false;
                }
            }

            // Reports the redirect only after the lock is released, at Trace level, so it is
            // filtered out when the minimum level is above Trace.
            if (successful)
            {
                this.LogTraceMessage("Logging was redirected from file <{0}> to <{1}>.", oldFileName, fileName);
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// change the target for Console logging.
        /// </summary>
        /// <param name="logMode">Two logging modes can be changed: <see cref="Modes.Console"/> and <see cref="Modes.File"/></param>
        /// <param name="redirectStdErr"> true redirect stdErr to console</param>
        public void SetConsoleStdErr(Modes logMode, bool redirectStdErr)
        {
            // Only the Console flag has an effect. With this flag set, targetConsole must already
            // exist or a NullReferenceException follows.
            if ((logMode & Modes.Console) == Modes.Console)
            {
                this.targetConsole.StdErr = redirectStdErr;
                LogManager.Configuration = this.logConfig;
                LogManager.Configuration.Reload();
            }
        }

        /// <summary>
        /// Changes the log level for all open targets.
        /// </summary>
        /// <param name="logMode">Two logging modes can be changed: <see cref="Modes.Console"/> and <see cref="Modes.File"/></param>
        /// <param name="level">New log level</param>
        public void SetLogLevel(Modes logMode, LoggingLevel level)
        {
            LogLevel newNLogLevel = this.GetNlogLevel(level);

            if ((logMode & Modes.Console) == Modes.Console)
            {
                // NLog rules cannot change their level in place here, so a new rule with the same
                // target replaces the old one at its position, ahead of the final XML rule. The new
                // rule is not marked Final, even if the old one was.
                int index = this.logConfig.LoggingRules.IndexOf(this.logRuleConsole);
                this.logConfig.LoggingRules.Remove(this.logRuleConsole);
                this.logRuleConsole = new LoggingRule("*", newNLogLevel, this.targetConsole);
                this.logConfig.LoggingRules.Insert(index < 0 ? this.logConfig.LoggingRules.Count : index, this.logRuleConsole);
                LogManager.Configuration = this.logConfig;
                LogManager.Configuration.Reload();
            }

            if ((logMode & Modes.File) == Modes.File)
            {
                int index = this.logConfig.LoggingRules.IndexOf(this.logRuleFile);
                this.logConfig.LoggingRules.Remove(this.logRuleFile);
                // This rebuilds the file rule without Final at its old position, ahead of the XML
                // rule.
                this.logRuleFile = new LoggingRule("*", newNLogLevel, this.targetFile);
                this.logConfig.LoggingRules.Insert(index < 0 ? this.logConfig.LoggingRules.Count : index, this.logRuleFile);
                LogManager.Configuration = this.logConfig;
                LogManager.Configuration.Reload();
            }

            if ((logMode & Modes.XmlFile) == Modes.XmlFile)
            {
                this.logConfig.LoggingRules.Remove(this.logRuleXml);
                // The XML rule is re-added without Final.
                this.logRuleXml = new LoggingRule("*", newNLogLevel, this.targetXmlFile);
                this.logConfig.LoggingRules.Add(this.logRuleXml);
                LogManager.Configuration = this.logConfig;
                LogManager.Configuration.Reload();
            }
        }
        #endregion

        #region Logging
        /// <summary>
        /// Log an info message to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="mytext">The message.</param>
        public void LogInfoMessage(string mytext)
        {
            // Empty or null text is dropped without any output. Every log method below follows
            // this rule.
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an info message to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        public void LogInfoMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            // Here the id is stored as an int, while the other overloads store it as a
            // "G"-formatted string.
            logEvnt.Properties.Add(MessageId, id);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an info message to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogInfoMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            // The category is added even when it is null or empty, which differs from the other
            // category overloads.
            logEvnt.Properties.Add("DsCategory", category);

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an info message to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogInfoMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an info message to the log file and to the console if neccessary. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Argument for the string format.</param>
        public void LogInfoMessage(string format, object arg0)
        {
            // A null single argument drops the whole message instead of formatting it as empty.
            // With the params overloads a null array is dropped too, but null elements inside it
            // are formatted.
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            // A format that refers to a placeholder index above 0 throws FormatException to the
            // caller.
            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an info message to the log file and to the console if neccessary. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message format.</param>
        /// <param name="arg0">Argument for the string format.</param>
        public void LogInfoMessage(int id, string format, object arg0)
        {

            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an info message to the log file and to the console if neccessary. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="args">Arguments for the string format.</param>
        public void LogInfoMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an info message to the log file and to the console if neccessary. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message format.</param>
        /// <param name="args">Argumens for the string format.</param>
        public void LogInfoMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Info, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an error message to the log file adn to the console if neccessary.
        /// </summary>
        /// <param name="mytext">The message.</param>
        public void LogErrorMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an error message to the log file adn to the console if neccessary.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        public void LogErrorMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an error message to the log file and to the console if neccessary. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Argument for string format.</param>
        public void LogErrorMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);
            var logEvnt = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an error message to the log file and to the console if neccessary. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message format.</param>
        /// <param name="arg0">Argument for string format.</param>
        public void LogErrorMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);
            var logEvnt = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an error message to the log file and to the console if neccessary. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of arguments for string format.</param>
        public void LogErrorMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an error message to the log file and to the console if neccessary. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message format.</param>
        /// <param name="args">Array of arguments for string format.</param>
        public void LogErrorMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an error message to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogErrorMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an error message to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogErrorMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Error, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a warning message to the log file
        /// </summary>
        /// <param name="mytext">The message.</param>
        public void LogWarningMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a warning message to the log file
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        public void LogWarningMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a warn message to the log with a category
        /// </summary>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogWarnMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a warn message to the log with a category
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogWarnMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a warning message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Argument for string format.</param>
        public void LogWarningMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a warning message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of arguments for string format.</param>
        public void LogWarningMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            // "D" and "G" give the same text for an int, for example 42 becomes "42".
            logEvnt.Properties.Add(MessageId, id.ToString("D"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a warning message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of arguments for string format.</param>
        public void LogWarningMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Warn, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a trace message to the log file.
        /// </summary>
        /// <param name="mytext">The message.</param>
        public void LogTraceMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a trace message to the log file.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        public void LogTraceMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a trace message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Object as argument of the string format.</param>
        public void LogTraceMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a trace message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Object as argument of the string format.</param>
        public void LogTraceMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a trace message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of objects for the string format.</param>
        public void LogTraceMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a trace message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of objects for the string format.</param>
        public void LogTraceMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a trace message to the log file.
        /// </summary>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogTraceMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a trace message to the log file.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogTraceMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Trace, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log an empty line to the log file.
        /// </summary>
        public void LogEmptyLine()
        {
            // Bypasses the empty-text check used elsewhere, so an Info event with an empty message
            // is written.
            this.logger.Info(string.Empty);

        }

        /// <summary>
        /// Log a call stack to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="mytext">The message.</param>
        public void LogDebugMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a debug message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Object as argument of the string format.</param>
        public void LogDebugMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a debug message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of objects for the string format.</param>
        public void LogDebugMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a call stack to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        public void LogDebugMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a debug message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Object as argument of the string format.</param>
        public void LogDebugMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a debug message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of objects for the string format.</param>
        public void LogDebugMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        ///  Log a call stack to the log file and to the console if neccessary
        /// </summary>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogDebugMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        ///  Log a call stack to the log file and to the console if neccessary
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogDebugMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Debug, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a message to the log file and to the console if neccessary
        /// </summary>
        /// <param name="mytext">The message.</param>
        public void LogFatalMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a message to the log file and to the console if neccessary
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        public void LogFatalMessage(int id, string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a fatal message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Object as argument of the string format.</param>
        public void LogFatalMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a fatal message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message.</param>
        /// <param name="arg0">Object as argument of the string format.</param>
        public void LogFatalMessage(int id, string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string mytext = string.Format(format, arg0);

            var logEvnt = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a fatal message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of objects for the string format.</param>
        public void LogFatalMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a fatal message to the log file. Using the StringFormat is possible.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="format">The message.</param>
        /// <param name="args">Array of objects for the string format.</param>
        public void LogFatalMessage(int id, string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string mytext = string.Format(format, args);

            var logEvnt = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a fatal message to the log file.
        /// </summary>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogFatalMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Log a fatal message to the log file.
        /// </summary>
        /// <param name="id">Unique Id of the message.</param>
        /// <param name="mytext">The message.</param>
        /// <param name="category">The category.</param>
        public void LogFatalMessageWithCategory(int id, string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            var logEvnt = new LogEventInfo(LogLevel.Fatal, this.logger.Name, mytext);
            logEvnt.Properties.Add(MessageId, id.ToString("G"));
            if (!string.IsNullOrEmpty(category))
            {
                logEvnt.Properties.Add("DsCategory", category);
            }

            this.logger.Log(typeof(Logger), logEvnt);
        }

        /// <summary>
        /// Get a full stack trace with indentation for a better supervision of the exception trace.
        /// </summary>
        /// <param name="ex">Incoming exception.</param>
        /// <returns>The readable exception trace</returns>
        public string GetFullStackTrace(Exception ex)
        {
            if (ex == null)
            {
                return "Error calling FullStackTrace: parameter must not be null.";
            }

            int n = 0;
            Exception _inner = ex.InnerException;

            // A null StackTrace, which an exception that was never thrown has, makes the builder
            // start out empty.
            var sb = new StringBuilder(ex.StackTrace);

            lock (LockObject)
            {
                // Walks at most 50 inner exceptions, so a very deep or cyclic InnerException chain
                // cannot loop forever. Each inner exception is prepended, so the innermost ends up
                // first and the outer exception's own trace stays last.
                for (; _inner != null && n < 50; _inner = _inner.InnerException, n++)
                {
                    // Each pass prepends its six pieces in reverse order, so the text reads:
                    // newline, " [", message, "]", newline, stack trace. For one inner exception
                    // "bad" the result is "\n [bad]\n<inner trace><outer trace>".
                    sb.Insert(0, _inner.StackTrace);
                    sb.Insert(0, System.Environment.NewLine);
                    sb.Insert(0, "]");
                    sb.Insert(0, _inner.Message);
                    sb.Insert(0, " [");
                    sb.Insert(0, System.Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Log an exception to the log file and to the console if neccessary.
        /// </summary>
        /// <param name="ex">Incoming exception.</param>
        public void LogErrorException(System.Exception ex)
        {
            // Throws NullReferenceException when ex is null, because ex.Message is read before the
            // call.
            this.logger.Log(LogLevel.Error, ex, ex.Message);
        }

        #endregion


        /// <summary>
        /// Creates two console targets: stdOut for every level from MinimumLevel up, and stdErr for
        /// Error and Fatal only.
        /// </summary>
        private void EnableConsoleLogging()
        {
            try
            {
                this.targetConsole = new ColoredConsoleTarget
                {
                    Name = "stdOut"
                };

                this.logConfig.AddTarget("stdOut", this.targetConsole);
                this.targetConsole.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
                // MinimumLevel must be set before this runs. Init sets it first, while InitXml and
                // InitForAgent use whatever level was last stored, which is Info until Init has
                // been called.
                this.logRuleConsole = new LoggingRule("*", this.MinimumLevel, this.targetConsole);
                this.logConfig.LoggingRules.Add(this.logRuleConsole);

                this.targetStdErr = new ColoredConsoleTarget
                {
                    Name = "stdErr",
                    StdErr = true
                };
                this.logConfig.AddTarget("stdErr", this.targetStdErr);
                this.targetStdErr.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
                // This rule sends Error and Fatal to standard error in addition to the stdOut
                // rule, so those events show twice on a console that merges both streams.
                this.logRuleStdErr = new LoggingRule("*", LogLevel.Error, LogLevel.Fatal, this.targetStdErr);
                this.logConfig.LoggingRules.Add(this.logRuleStdErr);
            }
            catch (System.TypeInitializationException ex)
            {
                Console.WriteLine(ex.Message);
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner exception:");
                    Console.WriteLine(ex.InnerException.Message);
                }

                // The message is written straight to the console because the logger itself failed
                // to start, then the exception is rethrown to the caller.
                throw;
            }

        }

        private void EnableConsoleLoggingForAgent()
        {
            try
            {
                this.targetConsole = new ColoredConsoleTarget();

                this.logConfig.AddTarget("consoleForAgent2", this.targetConsole);
                this.targetConsole.Layout = "${date:format=HH\\:mm\\:ss} ${logger} ${event-context:item=MessageId} ${message} ${exception}";
                // Uses the stored MinimumLevel, which InitForAgent never changes, so it stays Info
                // unless an earlier Init set it.
                this.logRuleConsole = new LoggingRule("*", this.MinimumLevel, this.targetConsole);
                this.logConfig.LoggingRules.Add(this.logRuleConsole);
            }
            catch (System.TypeInitializationException ex)
            {
                Console.WriteLine(ex.Message);
                if (ex.InnerException != null)
                {
                    Console.WriteLine("Inner exception:");
                    Console.WriteLine(ex.InnerException.Message);
                }

                throw;
            }

        }

        /// <summary>
        /// Replaces targetFile and LogFile. Calling this twice on one config adds a second target
        /// under the same name.
        /// </summary>
        private void EnableFileLogging(string fileName, bool stop)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Log file name must not be empty.");
            }

            try
            {
                this.LogFile = fileName;

                this.targetFile = new FileTarget
                {
                    Layout = "${date:format=HH\\:mm\\:ss}\t${event-context:item=MessageId}\t${level}\t${message}\t${exception}",
                    FileName = fileName,
                    ConcurrentWrites = true,
                    KeepFileOpen = false
                };

                this.logConfig.AddTarget("file", this.targetFile);
                this.logRuleFile = new LoggingRule("*", this.MinimumLevel, this.targetFile);

                if (stop)
                {
                    // Final stops NLog from passing the event to rules added after this one. In
                    // Init the XML rule is added after the file rule, so the file rule is final
                    // only when XmlFile is not requested.
                    this.logRuleFile.Final = true;
                }

                this.logConfig.LoggingRules.Add(this.logRuleFile);
            }
            catch (System.TypeInitializationException ex)
            {
                Console.WriteLine(ex);
                throw;
            }

        }

        private void EnableFileLoggingForAgent(string fileName, bool stop)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("Log file name must not be empty.");
            }

            try
            {
                this.LogFile = fileName;

                // Unlike EnableFileLogging, this does not set ConcurrentWrites or KeepFileOpen, so
                // NLog's defaults apply.
                this.targetFile = new FileTarget
                {
                    Layout = "${date:format=HH\\:mm\\:ss}\t${event-context:item=MessageId}\t${level}\t${message}\t${exception}",
                    FileName = fileName
                };

                // A separate target name keeps agent targets apart from the "file" target used by
                // Init.
                this.logConfig.AddTarget("fileForAgent2", this.targetFile);
                this.logRuleFile = new LoggingRule("*", this.MinimumLevel, this.targetFile);

                if (stop)
                {
                    this.logRuleFile.Final = true;
                }

                this.logConfig.LoggingRules.Add(this.logRuleFile);
            }
            catch (System.TypeInitializationException ex)
            {
                Console.WriteLine(ex);
                throw;
            }

        }

        /// <summary>
        /// Returns without doing anything for a null or empty name. When that happens,
        /// targetXmlFile and logRuleXml keep their earlier values.
        /// </summary>
        private void EnableXmlLogging(string filename)
        {
            // don't enable xml logging when the parameter filename is null or empty! (SEIP00015926)
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            // The custom layout and renderer must be registered before the layout is built on the
            // next lines.
            SetupGenLog4JXmlEventLayoutRenderer.Register();
            SetupGenLog4JXmlEventLayout.Register();

            this.targetXmlFile = new FileTarget
            {
                FileName = filename
            };

            this.logConfig.AddTarget("xml", this.targetXmlFile);

            this.targetXmlFile.Layout = new SetupGenLog4JXmlEventLayout();
            // Final on the XML rule only matters for rules added after it. In the Init paths the
            // XML rule is always added last.
            this.logRuleXml = new LoggingRule("*", this.MinimumLevel, this.targetXmlFile)
            {
                Final = true
            };

            this.logConfig.LoggingRules.Add(this.logRuleXml);
        }

        private void EnableXmlLoggingForAgent2(string filename)
        {
            // don't enable xml logging when the parameter filename is null or empty! (SEIP00015926)
            if (string.IsNullOrEmpty(filename))
            {
                return;
            }

            SetupGenLog4JXmlEventLayoutRenderer.Register();
            SetupGenLog4JXmlEventLayout.Register();

            this.targetXmlFile = new FileTarget
            {
                FileName = filename
            };

            this.logConfig.AddTarget("xmlForAgent2", this.targetXmlFile);

            this.targetXmlFile.Layout = new SetupGenLog4JXmlEventLayout();
            this.logRuleXml = new LoggingRule("*", this.MinimumLevel, this.targetXmlFile)
            {
                Final = true
            };

            this.logConfig.LoggingRules.Add(this.logRuleXml);
        }

        /// <summary>
        /// Get from the loggingLevel to the NLog logging level.
        /// </summary>
        /// <param name="level">Incoming logging level.</param>
        /// <returns>The NLog logging level.</returns>
        private LogLevel GetNlogLevel(LoggingLevel level)
        {
            // The initial Info value is always overwritten: each case sets the level, and any
            // value outside the enum throws.
            var newNLogLevel = LogLevel.Info;
            switch (level)
            {
                case LoggingLevel.Off:
                    newNLogLevel = LogLevel.Off;
                    break;
                case LoggingLevel.Trace:
                    newNLogLevel = LogLevel.Trace;
                    break;
                case LoggingLevel.Debug:
                    newNLogLevel = LogLevel.Debug;
                    break;
                case LoggingLevel.Info:
                    newNLogLevel = LogLevel.Info;
                    break;
                case LoggingLevel.Warning:
                    newNLogLevel = LogLevel.Warn;
                    break;
                case LoggingLevel.Error:
                    newNLogLevel = LogLevel.Error;
                    break;
                case LoggingLevel.Fatal:
                    newNLogLevel = LogLevel.Fatal;
                    break;
                default:
                    // Thrown for any cast value outside LoggingLevel. Init and SetLogLevel then
                    // fail before they change the configuration.
                    throw new ArgumentOutOfRangeException("level");
            }

            return newNLogLevel;
        }

    }
}
