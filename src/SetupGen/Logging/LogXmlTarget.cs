using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.LayoutRenderers;
using NLog.Targets;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// Logging section
/// </summary>
namespace torneTec.SetupGen.Logging
{
    /// <summary>
    /// Logging target to log into a xml log file
    /// </summary>
    /// <seealso cref="NLog.Targets.TargetWithLayout" />
    [ComVisible(false)]
    [Target("LogXmlTarget")]
    public sealed class LogXmlTarget : TargetWithLayout
    {
        /// <summary>
        /// The document
        /// </summary>
        private XmlDocument document;
        /// <summary>
        /// The root node
        /// </summary>
        private XmlNode rootNode;

        /// <summary>
        /// The XML attribute name ds category
        /// </summary>
        private const string XmlAttributeNameDsCategory = "DsCategory";
        /// <summary>
        /// The XML attribute name category
        /// </summary>
        private const string XmlAttributeNameCategory = "Category";
        /// <summary>
        /// The XML tag name log
        /// </summary>
        private const string XmlTagNameLog = "Log";
        /// <summary>
        /// The XML tag name stacktrace
        /// </summary>
        private const string XmlTagNameStacktrace = "Stacktrage";

        /// <summary>
        /// Initializes a new instance of the <see cref="LogXmlTarget"/> class.
        /// </summary>
        public LogXmlTarget()
        {
        }
        /// <summary>
        /// Gets or sets the name of the file.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public string FileName { get; set; }

        /// <summary>
        /// Writes the specified log event.
        /// </summary>
        /// <param name="logEvent">The log event.</param>
        protected override void Write(LogEventInfo logEvent)
        {
            // Rendered before the file is touched, so a layout error leaves the file unchanged.
            var msg = Layout.Render(logEvent);
            // When the file exists it is re-read into the document on every event, so each write
            // starts from what is on disk.
            CreateLogFile();

            XmlNode levelInfo = null;
            if (logEvent.Level == LogLevel.Info)
                levelInfo = document.CreateElement("Info");

            if (logEvent.Level == LogLevel.Error)
                levelInfo = document.CreateElement("Error");

            if (logEvent.Level == LogLevel.Trace)
                levelInfo = document.CreateElement("Trace");

            if (logEvent.Level == LogLevel.Fatal)
                levelInfo = document.CreateElement("Fatal");

            if (logEvent.Level == LogLevel.Debug)
                levelInfo = document.CreateElement("Debug");

            if (logEvent.Level == LogLevel.Warn)
                levelInfo = document.CreateElement("Warn");

            XmlNode timeInfo = document.CreateElement("Time");
            // "g" with de-DE gives day.month.year and hours:minutes with no seconds, so events
            // within one minute share the same Time text.
            timeInfo.InnerText = logEvent.TimeStamp.ToString(
                "g", CultureInfo.CreateSpecificCulture("de-DE"));

            XmlNode messageInfo = document.CreateElement("Message");
            messageInfo.InnerText = msg;

            // Any level other than the six above (for example LogLevel.Off) writes nothing; the
            // Time and Message nodes built above are then never attached.
            if (levelInfo == null)
                return;

            levelInfo.AppendChild(timeInfo);
            levelInfo.AppendChild(messageInfo);

            // The event property key is DsCategory but the XML attribute is named Category.
            if (logEvent.Properties != null &&
                logEvent.Properties.ContainsKey(XmlAttributeNameDsCategory))
            {
                var xmlAttribute = document.CreateAttribute(XmlAttributeNameCategory);
                xmlAttribute.Value = logEvent.Properties[XmlAttributeNameDsCategory].ToString();
                levelInfo.Attributes?.Append(xmlAttribute);
            }

            // Only present when NLog captured a stack trace for the event, which depends on the
            // configured layouts.
            if (logEvent.HasStackTrace)
            {
                XmlNode stacktraceInfo = document.CreateElement(XmlTagNameStacktrace);
                stacktraceInfo.InnerText = logEvent.StackTrace.ToString();
                levelInfo.AppendChild(stacktraceInfo);
            }

            // The new entry always goes last under the Log root, so the file keeps events in write
            // order.
            rootNode.AppendChild(levelInfo);

            // The whole document is written out again on every event, so the cost of a write grows
            // with the size of the file.
            using (var writer = new XmlTextWriter(FileName, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                document.Save(writer);
            }
        }

        /// <summary>
        /// Creates the log file.
        /// </summary>
        /// <exception cref="NLogConfigurationException">Wrong xml file read for logging.</exception>
        private void CreateLogFile()
        {
            var logFileInfo = new FileInfo(FileName);
            if (document == null) document = new XmlDocument();

            if (!logFileInfo.Exists)
            {
                // Directory is null when FileName names a root path, so nothing is created then.
                if (logFileInfo.Directory != null &&
                    !logFileInfo.Directory.Exists)
                    logFileInfo.Directory.Create();

                // A fresh document replaces any in-memory one, so entries from an earlier file do
                // not reappear if the file was deleted between writes.
                document = new XmlDocument();
                var declaration = document.CreateXmlDeclaration("1.0", Encoding.UTF8.ToString(), null);
                document.AppendChild(declaration);

                rootNode = document.CreateElement(XmlTagNameLog);
                document.AppendChild(rootNode);
            }
            else // Arbeit an bereits vorhandenem Log-File
            {
                using (var reader = new StreamReader(FileName))
                {
                    var freader = new XmlTextReader(reader);
                    // With no resolver, external resources named in the file are not fetched while
                    // loading.
                    freader.XmlResolver = null;
                    document.Load(freader);

                    rootNode = document.DocumentElement;

                    // Only a file whose root element is Log is accepted; any other XML at FileName
                    // raises an exception instead of being overwritten.
                    if (rootNode == null || !rootNode.Name.Equals(XmlTagNameLog))
                        throw new NLogConfigurationException("Wrong xml file read for logging.");
                }
            }
        }
    }
}

/// <summary>
/// Logging section
/// </summary>
namespace torneTec.SetupGen.Logging
{
    /// <summary>
    /// Layout for Log4J in Xml format. Own implementation for SetupGen logging.
    /// </summary>
    /// <seealso cref="NLog.Layouts.Log4JXmlEventLayout" />
    [ThreadAgnostic]
    [ComVisible(false)]
    [Layout("DSLog4JXmlEventLayout")]
    public class SetupGenLog4JXmlEventLayout : Log4JXmlEventLayout
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SetupGenLog4JXmlEventLayout"/> class.
        /// </summary>
        public SetupGenLog4JXmlEventLayout()
        {
            // Indentation is off, so each event renders without line breaks between its child
            // elements.
            Renderer = new SetupGenLog4JXmlEventLayoutRenderer {IndentXml = false};
        }

        /// <summary>
        /// Gets the renderer.
        /// </summary>
        /// <value>
        /// The renderer.
        /// </value>
        public SetupGenLog4JXmlEventLayoutRenderer Renderer { get; private set; }

        /// <summary>
        /// Registers this layout.
        /// </summary>
        public static void Register()
        {
            // Makes the layout usable under this name in NLog configuration;
            // ReconfigExistingLoggers re-applies the current configuration to loggers already
            // created.
            LogManager.Setup().SetupExtensions(ext => ext.RegisterLayout<SetupGenLog4JXmlEventLayout>("DSLog4JXmlEventLayout"));
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Gets the formatted message.
        /// </summary>
        /// <param name="logEvent">The log event.</param>
        /// <returns></returns>
        protected override string GetFormattedMessage(LogEventInfo logEvent) => Renderer.Render(logEvent);
    }
}

/// <summary>
/// Logging section
/// </summary>
namespace torneTec.SetupGen.Logging
{
    /// <summary>
    /// Own implementation of xml-Renderer for Log4J version. Prepared for SetupGen logging purpose
    /// (see <see cref="NLog.Layouts.Log4JXmlEventLayout"/>)
    /// </summary>
    /// <seealso cref="NLog.LayoutRenderers.Log4JXmlEventLayoutRenderer" />
    [ThreadAgnostic]
    [System.Runtime.InteropServices.ComVisible(false)]
    [LayoutRenderer("dslog4jxmlevent")]
    public sealed class SetupGenLog4JXmlEventLayoutRenderer : Log4JXmlEventLayoutRenderer
    {
        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>
        /// The parameters.
        /// </value>
        internal IList<NLogViewerParameterInfo> Parameters { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupGenLog4JXmlEventLayoutRenderer"/> class.
        /// </summary>
        public SetupGenLog4JXmlEventLayoutRenderer()
            : this(AppDomain.CurrentDomain.FriendlyName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetupGenLog4JXmlEventLayoutRenderer"/> class.
        /// </summary>
        /// <param name="friendlyName">Name of the friendly.</param>
        public SetupGenLog4JXmlEventLayoutRenderer(string friendlyName)
            : base()
        {
            // AppInfo is "name(process id)", for example "Setup.exe(4312)".
            AppInfo = string.Format(CultureInfo.InvariantCulture, "{0}({1})", friendlyName, Process.GetCurrentProcess().Id);
            // Starts empty, so the parameter loop in Append writes nothing unless code in this
            // assembly fills the list.
            Parameters = new List<NLogViewerParameterInfo>();
        }

        /// <summary>
        /// Indicates whether to ident the xml nodes.
        /// </summary>
        /// <value>
        /// <c>true</c> if the xml nodes are indented; otherwise, <c>false</c>.
        /// </value>
        public new bool IndentXml
        {
            get { return base.IndentXml; }
            set { base.IndentXml = value; }
        }

        /// <summary>
        /// Registers this instance.
        /// </summary>
        public static void Register()
        {
            // Registers the renderer under the name used in layout strings, then re-applies
            // configuration to existing loggers.
            LogManager.Setup().SetupExtensions(ext => ext.RegisterLayoutRenderer<SetupGenLog4JXmlEventLayoutRenderer>("dslog4jxmlevent"));
            LogManager.ReconfigExistingLoggers();
        }

        /// <summary>
        /// Appends the output of the log event to the target StringBuilder.
        /// </summary>
        /// <param name="builder">The target StringBuilder.</param>
        /// <param name="logEvent">The log event.</param>
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // Fragment conformance lets the writer emit one element with no XML declaration, which
            // fits a layout that yields one event per call.
            var settings = new XmlWriterSettings()
            {
                Indent = IndentXml,
                ConformanceLevel = ConformanceLevel.Fragment,
                IndentChars = " ",
            };

            var originalBuilder = new StringBuilder();
            using (var xtw = XmlWriter.Create(originalBuilder, settings))
            {
                // Each dummy namespace ends in a GUID chosen per process, so the xmlns
                // declarations it causes are unique strings that the Replace calls below can
                // remove without touching message text.
                xtw.WriteStartElement("log4j", "event", DummyNamespace);
                xtw.WriteAttributeString("xmlns", "nlog", null, DummyNLogNamespace);
                xtw.WriteAttributeString("logger", logEvent.LoggerName);
                xtw.WriteAttributeString("level", logEvent.Level.Name.ToUpper(CultureInfo.InvariantCulture));
                // Milliseconds since 1970-01-01 in UTC; the fraction is cut off by the cast, so
                // 1.5 seconds after the base gives "1500".
                xtw.WriteAttributeString("timestamp", Convert.ToString((long)(logEvent.TimeStamp.ToUniversalTime() - Log4JDateBase).TotalMilliseconds, CultureInfo.InvariantCulture));
                xtw.WriteAttributeString("thread", Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture));

                xtw.WriteElementString("log4j", "message", DummyNamespace, logEvent.FormattedMessage);
                if (logEvent.Exception != null)
                {
                    xtw.WriteStartElement("log4j", "throwable", DummyNamespace);
                    xtw.WriteCData(logEvent.Exception.ToString());
                    xtw.WriteEndElement();
                }

                if (IncludeCallSite || IncludeSourceInfo)
                {
                    // With log4view 1.7.1 we can't simply write element without Class and Method
                    // It requires that we write an element, even though the attribute might not exist
                    xtw.WriteStartElement("log4j", "locationInfo", DummyNamespace);
                    // Placeholders keep both attributes present when NLog did not capture caller
                    // details.
                    xtw.WriteAttributeString("class", logEvent.CallerClassName ?? "UnknownClass");
                    xtw.WriteAttributeString("method", logEvent.CallerMemberName ?? "UnknownMethod");
                    if (IncludeSourceInfo)
                    {
                        xtw.WriteAttributeString("file", logEvent.CallerFilePath ?? "UnknownFile");
                        xtw.WriteAttributeString("line", logEvent.CallerLineNumber.ToString(CultureInfo.InvariantCulture));
                    }

                    xtw.WriteEndElement();
                }

                xtw.WriteStartElement("log4j", "properties", DummyNamespace);

                // Every event gets a MessageId entry; events without that property get the fixed
                // text instead.
                if (logEvent.Properties.ContainsKey("MessageId"))
                {
                    xtw.WriteStartElement("log4j", "data", DummyNamespace);
                    xtw.WriteAttributeString("name", "MessageId");
                    xtw.WriteAttributeString("value", logEvent.Properties["MessageId"].ToString());
                    xtw.WriteEndElement();
                }
                else
                {
                    xtw.WriteStartElement("log4j", "data", DummyNamespace);
                    xtw.WriteAttributeString("name", "MessageId");
                    xtw.WriteAttributeString("value", "No message id available for this event.");
                    xtw.WriteEndElement();
                }

                // Include User configured fields in log output
                foreach (var parameter in Parameters)
                {
                    xtw.WriteStartElement("log4j", "data", DummyNamespace);
                    xtw.WriteAttributeString("name", parameter.Name);
                    xtw.WriteAttributeString("value", parameter.Layout.Render(logEvent));
                    xtw.WriteEndElement();
                }

                // The application and machine entries are written for every event, after any
                // configured parameters.
                xtw.WriteStartElement("log4j", "data", DummyNamespace);
                xtw.WriteAttributeString("name", "log4japp");
                xtw.WriteAttributeString("value", AppInfo.ToString());
                xtw.WriteEndElement();

                xtw.WriteStartElement("log4j", "data", DummyNamespace);
                xtw.WriteAttributeString("name", "log4jmachinename");
                xtw.WriteAttributeString("value", Environment.MachineName);
                xtw.WriteEndElement();

                // The first call closes properties, the second closes event.
                xtw.WriteEndElement();
                xtw.WriteEndElement();
                // Flushed before originalBuilder is edited, since the writer buffers output.
                xtw.Flush();

                // hack to remove unnecessary namespace attribs
                originalBuilder.Replace(" xmlns:log4j=\"" + DummyNamespace + "\"", string.Empty);
                originalBuilder.Replace(" xmlns:nlog=\"" + DummyNLogNamespace + "\"", string.Empty);

                builder.Append(originalBuilder);
            }
        }

        /// <summary>
        /// The log4 j date base
        /// </summary>
        private static readonly DateTime Log4JDateBase = new DateTime(1970, 1, 1);

        /// <summary>
        /// The dummy namespace
        /// </summary>
        private static readonly string DummyNamespace = "http://nlog-project.org/dummynamespace/" + Guid.NewGuid();

        /// <summary>
        /// The dummy n log namespace
        /// </summary>
        private static readonly string DummyNLogNamespace = "http://nlog-project.org/dummynamespace/" + Guid.NewGuid();
    }
}
