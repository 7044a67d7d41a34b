/*
 * Writes log entries to one file through NLog: the constructor builds a file target, a rule and a
 * tab-separated layout, then installs them as the process-wide NLog configuration. Each
 * Log...Message method drops empty input, wraps the text in an event at a fixed level and passes
 * it to the single logger named by className. The ...WithCategory methods also attach a property
 * under DsCategoryName, which fills the layout's second column. The file is archived weekly on
 * Sunday with rolling numbering under the caller's pattern. GetFullStackTrace only builds a
 * string, and Dispose releases the file target.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;

namespace torneTec.SetupGen.Logging
{
    /// <summary>
    /// Every instance writes through the global configuration that the most recently constructed
    /// instance installed, because each constructor assigns LogManager.Configuration.
    /// </summary>
    [ComVisible(false)]
    public class ArchiveLogger : IDisposable
    {
        /// <summary>
        /// Uses Trace as the minimum level, so events of every level reach the file; fileName and
        /// className are required, while archivePattern is passed to NLog unchecked.
        /// </summary>
        public ArchiveLogger(string fileName, string archivePattern, string className)
        {
            //
            // check the parameters
            //
            if (string.IsNullOrEmpty(fileName))
            {
                // Thrown before any folder is created or any NLog state is changed.
                throw new ArgumentException("The parameter fileName must not be null or empty.");
            }

            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentException("The parameter className must not be null or empty.");
            }

            //
            // create a base filename depending on what we get and
            // what is preferable here
            //
            FileInfo fileInfo = new FileInfo(fileName);
            // A bare name such as "setup.log" has no folder part in fileName itself, so this
            // branch runs for it and the log goes to the temp folder.
            if (string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
            {
                //
                // determine a default file location if we don't get one
                //
                LogFileName = Path.Combine(Path.GetTempPath(), fileName);
            }
            else
            {
                //
                // use the given folder. If the folder does not exist, create it.
                //

                if (fileInfo.Directory != null)
                {
                    // A relative path with a folder, such as "logs/setup.log", reaches this branch
                    // because GetDirectoryName returns "logs".
                    if (!fileInfo.Directory.Exists)
                    {
                        // DirectoryInfo.Create also creates any missing parent folders.
                        fileInfo.Directory.Create();
                    }
                }

                // FullName resolves a relative path against the current working directory, so
                // "logs/setup.log" becomes that directory plus "logs/setup.log".
                LogFileName = fileInfo.FullName;
            }


            targetFile = new FileTarget(LogFileName);

            logConfig = new LoggingConfiguration();
            // Trace is NLog's lowest level, so the rule below lets Debug, Info, Warn, Error and
            // Fatal through as well.
            MinimumLevel = LogLevel.Trace;

            // The "*" pattern matches every logger name, so any NLog logger in the process, not
            // only the one named by className, is written to this file.
            logRuleFile = new LoggingRule("*", MinimumLevel, targetFile);
            logConfig.LoggingRules.Add(logRuleFile);
            logConfig.AddTarget(targetFile);
            // With rolling numbering, the archive written on each Sunday takes the lowest number
            // and older archives move up one number.
            targetFile.ArchiveEvery = FileArchivePeriod.Sunday;
            targetFile.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            targetFile.ArchiveFileName = archivePattern;
            targetFile.FileName = LogFileName;

            // Each event becomes one row holding the five columns in the order they are added
            // below, separated by tabs, with no header row at the top of the file.
            CsvLayout csvLayout = new CsvLayout { Delimiter = CsvColumnDelimiterMode.Tab, WithHeader = false };
            CsvColumn column1 = new CsvColumn("Date", new SimpleLayout("${longdate}"));
            // The doubled braces are literal braces, so with DsCategoryName equal to "DsCategory"
            // this becomes "${event-context:item=DsCategory}", which reads the property the
            // ...WithCategory methods attach; events without that property leave the column empty.
            CsvColumn column2 = new CsvColumn("Category", new SimpleLayout($"${{event-context:item={DsCategoryName}}}"));
            CsvColumn column3 = new CsvColumn("Level", new SimpleLayout("${level:uppercase=true}"));
            CsvColumn column4 = new CsvColumn("Message", new SimpleLayout("${message}"));
            // Filled only when the event carries an Exception object, which among these methods
            // only LogErrorException supplies.
            CsvColumn column5 = new CsvColumn("Exception", new SimpleLayout("${exception:format=ToString}"));
            csvLayout.Columns.Add(column1);
            csvLayout.Columns.Add(column2);
            csvLayout.Columns.Add(column3);
            csvLayout.Columns.Add(column4);
            csvLayout.Columns.Add(column5);

            targetFile.Layout = csvLayout;
            // Replaces the whole process-wide configuration, so targets installed by an earlier
            // instance stop receiving events.
            LogManager.Configuration = logConfig;
            // The logger's name is className and is passed as the logger name of every event built
            // by the methods below.
            logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Same setup as the first constructor except that the rule's minimum level comes from
        /// minimumLevel; only fileName is checked here.
        /// </summary>
        public ArchiveLogger(LogLevel minimumLevel, string fileName, string archivePattern, string className)
        {
            //
            // check the parameters
            //
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException("The parameter fileName must not be null or empty.");
            }

            //
            // create a base filename depending on what we get and
            // what is prefrable here
            //
            FileInfo fileInfo = new FileInfo(fileName);
            if (string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
            {
                //
                // determine a default file location if we don't get one
                //
                LogFileName = Path.Combine(Path.GetTempPath(), fileName);
            }
            else
            {
                //
                // use the given folder. If the folder does not exist, create it.
                //

                if (fileInfo.Directory != null && !fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }

                LogFileName = fileInfo.FullName;
            }


            targetFile = new FileTarget(LogFileName);

            logConfig = new LoggingConfiguration();
            // For example, Warn makes the rule drop Trace, Debug and Info events, so the matching
            // methods write nothing.
            MinimumLevel = minimumLevel;

            logRuleFile = new LoggingRule("*", MinimumLevel, targetFile);
            logConfig.LoggingRules.Add(logRuleFile);
            logConfig.AddTarget(targetFile);
            targetFile.ArchiveEvery = FileArchivePeriod.Sunday;
            targetFile.ArchiveNumbering = ArchiveNumberingMode.Rolling;
            targetFile.ArchiveFileName = archivePattern;
            targetFile.FileName = LogFileName;

            CsvLayout csvLayout = new CsvLayout { Delimiter = CsvColumnDelimiterMode.Tab, WithHeader = false };
            CsvColumn column1 = new CsvColumn("Date", new SimpleLayout("${longdate}"));
            CsvColumn column2 = new CsvColumn("Category", new SimpleLayout($"${{event-context:item={DsCategoryName}}}"));
            CsvColumn column3 = new CsvColumn("Level", new SimpleLayout("${level:uppercase=true}"));
            CsvColumn column4 = new CsvColumn("Message", new SimpleLayout("${message}"));
            CsvColumn column5 = new CsvColumn("Exception", new SimpleLayout("${exception:format=ToString}"));
            csvLayout.Columns.Add(column1);
            csvLayout.Columns.Add(column2);
            csvLayout.Columns.Add(column3);
            csvLayout.Columns.Add(column4);
            csvLayout.Columns.Add(column5);

            targetFile.Layout = csvLayout;
            LogManager.Configuration = logConfig;
            logger = LogManager.GetLogger(className);
        }

        /// <summary>
        /// Full path of the active log file, either under the temp folder or resolved from
        /// fileName.
        /// </summary>
        private string LogFileName { get; set; }

        #region IDisposable Member

        /// <summary>
        /// Disposes the file target and clears the field; the logger and the installed
        /// configuration are left unchanged.
        /// </summary>
        public void Dispose()
        {
            targetFile.Dispose();
            targetFile = null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read only while building the rule, so setting it after construction would not change
        /// which levels are written.
        /// </summary>
        private LogLevel MinimumLevel { get; set; }

        #endregion

        #region overrloaded class methods

        /// <summary>
        /// Null or empty text is dropped silently, and no category property is set, so the category
        /// column stays empty.
        /// </summary>
        public void LogInfoMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            logger.Log(le);
        }

        /// <summary>
        /// Unlike the other ...WithCategory methods, the category is added without a check, so a
        /// null or empty category is stored as the property value.
        /// </summary>
        public void LogInfoMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Info, logger.Name, mytext);
            le.Properties.Add(DsCategoryName, category);
            logger.Log(le);
        }

        /// <summary>
        /// A call with exactly one argument after the format binds here rather than to the params
        /// overload; a null argument drops the message.
        /// </summary>
        public void LogInfoMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            // For example, format "Copied {0} files" with 3 gives "Copied 3 files"; a placeholder
            // such as "{1}" throws FormatException from string.Format.
            string myText = string.Format(format, arg0);
            LogEventInfo le = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            logger.Log(le);
        }
        /// <summary>
        /// Takes two or more arguments or an explicit array; a null array drops the message, while
        /// an empty array reaches string.Format, which throws if the format holds any placeholder.
        /// </summary>
        public void LogInfoMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string myText = string.Format(format, args);
            LogEventInfo le = new LogEventInfo(LogLevel.Info, logger.Name, myText);
            logger.Log(le);
        }

        /// <summary>
        /// Same checks as the Info version, written at Error level.
        /// </summary>
        public void LogErrorMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            logger.Log(le);
        }

        public void LogErrorMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string myText = string.Format(format, arg0);
            LogEventInfo le = new LogEventInfo(LogLevel.Error, logger.Name, myText);
            logger.Log(le);
        }
        public void LogErrorMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string myText = string.Format(format, args);
            LogEventInfo le = new LogEventInfo(LogLevel.Error, logger.Name, myText);
            logger.Log(le);
        }

        public void LogErrorMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Error, logger.Name, mytext);
            // A null or empty category is skipped, leaving the category column of this row empty.
            if (!string.IsNullOrEmpty(category))
            {
                le.Properties.Add(DsCategoryName, category);
            }

            logger.Log(le);
        }

        /// <summary>
        /// Same checks as the Info version, written at Warn level.
        /// </summary>
        public void LogWarningMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            logger.Log(le);
        }

        public void LogWarnMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Warn, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                le.Properties.Add(DsCategoryName, category);
            }

            logger.Log(le);
        }

        public void LogWarningMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string myText = string.Format(format, arg0);
            LogEventInfo le = new LogEventInfo(LogLevel.Warn, logger.Name, myText);
            logger.Log(le);
        }
        public void LogWarningMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string myText = string.Format(format, args);
            LogEventInfo le = new LogEventInfo(LogLevel.Warn, logger.Name, myText);
            logger.Log(le);
        }

        /// <summary>
        /// Trace rows appear only when the minimum level is Trace, which is always the case for the
        /// first constructor.
        /// </summary>
        public void LogTraceMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }
            LogEventInfo le = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            logger.Log(le);
        }

        public void LogTraceMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string myText = string.Format(format, arg0);
            LogEventInfo le = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            logger.Log(le);
        }
        public void LogTraceMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string myText = string.Format(format, args);
            LogEventInfo le = new LogEventInfo(LogLevel.Trace, logger.Name, myText);
            logger.Log(le);
        }

        public void LogTraceMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Trace, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                le.Properties.Add(DsCategoryName, category);
            }

            logger.Log(le);
        }

        /// <summary>
        /// Skips the empty-text check used elsewhere, so the row still has the date and INFO
        /// columns with an empty message.
        /// </summary>
        public void LogEmptyLine()
        {
            logger.Info(string.Empty);
        }

        /// <summary>
        /// Same checks as the Info version, written at Debug level.
        /// </summary>
        public void LogDebugMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            logger.Log(le);
        }

        public void LogDebugMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string myText = string.Format(format, arg0);
            LogEventInfo le = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            logger.Log(le);
        }
        public void LogDebugMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string myText = string.Format(format, args);
            LogEventInfo le = new LogEventInfo(LogLevel.Debug, logger.Name, myText);
            logger.Log(le);
        }

        public void LogDebugMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Debug, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                le.Properties.Add(DsCategoryName, category);
            }

            logger.Log(le);
        }

        /// <summary>
        /// Same checks as the Info version, written at Fatal level.
        /// </summary>
        public void LogFatalMessage(string mytext)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            logger.Log(le);
        }

        public void LogFatalMessage(string format, object arg0)
        {
            if (string.IsNullOrEmpty(format) || arg0 == null)
            {
                return;
            }

            string myText = string.Format(format, arg0);
            LogEventInfo le = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            logger.Log(le);
        }
        public void LogFatalMessage(string format, params object[] args)
        {
            if (string.IsNullOrEmpty(format) || args == null)
            {
                return;
            }

            string myText = string.Format(format, args);
            LogEventInfo le = new LogEventInfo(LogLevel.Fatal, logger.Name, myText);
            logger.Log(le);
        }

        public void LogFatalMessageWithCategory(string mytext, string category)
        {
            if (string.IsNullOrEmpty(mytext))
            {
                return;
            }

            LogEventInfo le = new LogEventInfo(LogLevel.Fatal, logger.Name, mytext);
            if (!string.IsNullOrEmpty(category))
            {
                le.Properties.Add(DsCategoryName, category);
            }

            logger.Log(le);
        }

        /// <summary>
        /// Returns the stack traces of ex and its inner exceptions as one string, innermost first,
        /// without writing anything to the log.
        /// </summary>
        public string GetFullStackTrace(Exception ex)
        {
            if (ex == null)
            {
                // Returns a message instead of throwing, so callers always get a string back.
                return "Error calling FullStackTrace: parameter must not be null.";
            }

            int nCount = 0;
            Exception exception = ex.InnerException;
            // The outer exception's own message is not included; if its StackTrace is null, as for
            // an exception that was never thrown, the builder starts empty.
            StringBuilder result = new StringBuilder(ex.StackTrace);

            // The lock is static, so concurrent calls from all instances run this loop one at a
            // time.
            lock (ArchiveLogger.LockObject)
            {
                // At most 50 inner exceptions are added, so a longer chain is cut off after the
                // fiftieth.
                while (exception != null && 50 > nCount)
                {
                    // The six inserts at position 0 run in reverse, so each inner exception adds a
                    // block that reads newline, " [message]", newline, stack trace; for ex with
                    // inner A holding inner B, the result is B's block, then A's block, then ex's
                    // trace.
                    result.Insert(0, exception.StackTrace);
                    result.Insert(0, Environment.NewLine);
                    result.Insert(0, "]");
                    result.Insert(0, exception.Message);
                    result.Insert(0, " [");
                    result.Insert(0, Environment.NewLine);
                    exception = exception.InnerException;
                    nCount++;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// ex must not be null, because its Message is read to form the log text.
        /// </summary>
        public void LogErrorException(Exception ex)
        {
            // The only method that passes an Exception object, so its rows are the only ones with
            // the fifth column filled by the exception's ToString output.
            logger.Log(LogLevel.Error, ex, ex.Message);
        }

        /// <summary>
        /// Built in the constructor and installed globally; this field keeps a reference to it.
        /// </summary>
        private readonly NLog.Config.LoggingConfiguration logConfig;
        /// <summary>
        /// Set to null by Dispose, after which the instance no longer refers to a target.
        /// </summary>
        private FileTarget targetFile;
        /// <summary>
        /// The single rule linking all logger names at MinimumLevel or above to the file target.
        /// </summary>
        private LoggingRule logRuleFile;
        private NLog.Logger logger;
        /// <summary>
        /// Shared by all instances and used only by GetFullStackTrace.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// Both the layout's category column and the ...WithCategory methods use this key, so they
        /// only match while both read this one constant.
        /// </summary>
        private const string DsCategoryName = "DsCategory";

        #endregion
    }
}
