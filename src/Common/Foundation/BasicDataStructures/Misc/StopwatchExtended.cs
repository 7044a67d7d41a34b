/*
 * Measures code sections, possibly repeatedly. Besides wall-clock time it records the process's
 * user and privileged CPU time and the largest growth of virtual and peak virtual memory seen in
 * any one measurement. Start snapshots the process counters and Stop adds the differences, so the
 * calls must alternate, beginning with Start, and the totals build up over all pairs. The static
 * WriteInformation overloads emit the figures in a fixed order to callbacks, an XmlWriter, a
 * TextWriter or an appended file, and a default file target can be configured. The CPU and memory
 * figures are process-wide, so work on other threads during a measurement is counted too.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

#endregion

namespace torneTec.Common.Foundation.BasicDataStructures.Misc
{
    [ComVisible(false)]
    public class StopwatchExtended
    {
        #region Static Methods
        /// <summary>
        /// Calls the start callback with the identifier, then the value callback once per figure in
        /// a fixed order, then the end callback with the identifier and whatever the start callback
        /// returned, so state can be carried from start to end.
        /// </summary>
        public static void WriteInformation (StopwatchExtended sW, Functor<object, object> startInfoFunctor,
            VoidFunctor<object, object> endInfoFunctor, VoidFunctor<string, object> valueFunctor)
        {
            var info = startInfoFunctor.Invoke(sW.Identifier);
            valueFunctor.Invoke("NumberOfMeasurements", sW.NumberOfMeasurements);
            valueFunctor.Invoke("ElapsedTicks", sW.ElapsedTicks);
            valueFunctor.Invoke("ElapsedRealTime", sW.Elapsed);
            valueFunctor.Invoke("ElapsedUserTime", sW.ElapsedUserTime);
            valueFunctor.Invoke("ElapsedPriviledgedTime", sW.ElapsedPriviledgedTime);
            valueFunctor.Invoke("MaxVirtualMemoryChange", sW.MaxVirtualMemorySizeChange);
            valueFunctor.Invoke("MaxPeakVirtualMemoryChange", sW.MaxPeakVirtualMemorySizeChange);
            // Before the first Start or Stop, these two hold the default DateTime value.
            valueFunctor.Invoke("FirstStartTime", sW.firstStart);
            valueFunctor.Invoke("LastEndTime", sW.lastStop);
            endInfoFunctor.Invoke(sW.Identifier, info);
        }

        public static void WriteInformation (XmlWriter writer, StopwatchExtended sW)
        {
            WriteInformation(sW,
                identifier =>
                {
                    writer.WriteStartElement("StopwachExtended");
                    writer.WriteAttributeString("Name", identifier.ToString());
                    return null;
                },
                (identifier, info) => { writer.WriteEndElement(); },
                (name, value) => writer.WriteAttributeString(name, value.ToString()));
        }

        public static void WriteInformation (TextWriter writer, StopwatchExtended sW)
        {
            WriteInformation(sW,
                identifier =>
                {
                    writer.Write("==== StopwatchExtended: ");
                    writer.WriteLine(identifier);
                    return null;
                },
                (identifier, info) => { writer.WriteLine("======="); }, (name, value) =>
                {
                    writer.Write(name);
                    writer.Write(": ");
                    writer.WriteLine(value);
                });
        }

        /// <summary>
        /// AppendText opens the file for appending and creates it if missing, so repeated calls add
        /// their blocks one after another.
        /// </summary>
        public static void WriteInformation (FileInfo fI, StopwatchExtended sW)
        {
            var sw = fI.AppendText();
            WriteInformation(sw, sW);
            sw.Close();
        }

        private static Functor<FileInfo> s_DefaultFileFunctor;

        public static void SetDefaultFileFunctor (Functor<FileInfo> f)
        {
            s_DefaultFileFunctor = f;
        }

        /// <summary>
        /// Does nothing when no default file functor has been set or when it returns null.
        /// </summary>
        public static void WriteInformationDefault(StopwatchExtended sW)
        {
            var functor = s_DefaultFileFunctor;
            if (functor==null)
                return;
            var fI = functor.Invoke();
            if (fI== null)
                return;
            WriteInformation(fI, sW); 
        }
        #endregion

        #region Private Fields

        private object identifier;

        private Process process;

        private Stopwatch stopwatch;
        #endregion

        #region Construcotrs

        public StopwatchExtended (object Identifier)
        {
            // A null identifier becomes "Unnamed", so the writers can call ToString on it.
            if (Identifier == null)
                Identifier = "Unnamed";
            identifier = Identifier;
            process = Process.GetCurrentProcess();
            stopwatch = new Stopwatch();
            userTime = new TimeSpan(0);
            startUserTime = new TimeSpan();
            priviledgedTime = new TimeSpan(0);
            startPriviledgedTime = new TimeSpan();
            // The change maxima start at Int64.MinValue, so the first Stop's difference becomes
            // the maximum even when it is negative. Before any Stop they read as Int64.MinValue.
            peakVirtualMemorySizeChange = Int64.MinValue;
            startPeakVirtualMemorySize = 0;
            virtualMemorySizeChange = Int64.MinValue;
            startVirtualMemorySize = 0;
            numberOfMeasurements = 0;
            isMeasuring = false;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Starts measureing
        /// </summary>
        public void Start ()
        {
            if (isMeasuring)
                throw new Exception("Measuring time already started");
            isMeasuring = true;
            // firstStart is set only on the first measurement.
            if (numberOfMeasurements == 0)
                firstStart = DateTime.Now;
            ++numberOfMeasurements;
            // Refresh discards cached process values, so the snapshot reflects the current
            // counters.
            process.Refresh();
            startPeakVirtualMemorySize = process.PeakVirtualMemorySize64;
            startVirtualMemorySize = process.VirtualMemorySize64;
            startUserTime = process.UserProcessorTime;
            startPriviledgedTime = process.PrivilegedProcessorTime;
            // The timer starts after the snapshots, so reading the counters is not part of the
            // measured time.
            stopwatch.Start();
        }

        /// <summary>
        /// Stop measuring
        /// </summary>
        public void Stop ()
        {
            if (!isMeasuring)
                throw new Exception("Currently not measuring");
            // The timer stops before the counters are read. It is never reset, so elapsed time
            // builds up across all Start/Stop pairs.
            stopwatch.Stop();
            lastStop = DateTime.Now;
            process.Refresh();
            var userT = process.UserProcessorTime;
            var priviledgedT = process.PrivilegedProcessorTime;
            // CPU times add up over pairs: for example, 30 ms of user time in the first pair and
            // 20 ms in the second give 50 ms.
            userTime += (userT - startUserTime);
            priviledgedTime += (priviledgedT - startPriviledgedTime);
            // Memory figures keep the largest growth of any single pair rather than a sum: growths
            // of 4 MB and then 1 MB leave 4 MB.
            peakVirtualMemorySizeChange = Math.Max(peakVirtualMemorySizeChange,
                process.PeakVirtualMemorySize64 - startPeakVirtualMemorySize);
            virtualMemorySizeChange = Math.Max(virtualMemorySizeChange,
                process.VirtualMemorySize64 - startVirtualMemorySize);

            isMeasuring = false;
        }

        /// <summary>
        /// measures function
        /// </summary>
        public void Measure (VoidFunctor f)
        {
            Start();
            f.Invoke();
            Stop();
        }
        #endregion

        #region Private(private) Fields

        private DateTime firstStart;
        private DateTime lastStop;

        private TimeSpan userTime;
        private TimeSpan startUserTime;

        private TimeSpan priviledgedTime;
        private TimeSpan startPriviledgedTime;

        private Int64 peakVirtualMemorySizeChange;
        private Int64 startPeakVirtualMemorySize;

        private Int64 virtualMemorySizeChange;
        private Int64 startVirtualMemorySize;
        #endregion

        #region Public Properties

        public object Identifier
        {
            get => identifier;
        }

        private int numberOfMeasurements;

        public int NumberOfMeasurements
        {
            get => numberOfMeasurements;
        }

        /// <summary>
        /// These are Stopwatch timer ticks, whose length depends on Stopwatch.Frequency, not
        /// TimeSpan ticks.
        /// </summary>
        public Int64 ElapsedTicks
        {
            get => stopwatch.ElapsedTicks;
        }

        public TimeSpan Elapsed
        {
            get => stopwatch.Elapsed;
        }

        public TimeSpan ElapsedUserTime
        {
            get => userTime;
        }

        public TimeSpan ElapsedPriviledgedTime
        {
            get => priviledgedTime;
        }

        public Int64 MaxPeakVirtualMemorySizeChange
        {
            get => peakVirtualMemorySizeChange;
        }

        public Int64 MaxVirtualMemorySizeChange
        {
            get => virtualMemorySizeChange;
        }
        #endregion

        #region String conversion

        /// <summary>
        /// Gives, for example, StopwatchExtended(Build, 00:00:01.5000000, 3).
        /// </summary>
        public override string ToString ()
        {
            var buffer = new StringBuilder();
            buffer.Append("StopwatchExtended(");
            buffer.Append(Identifier);
            buffer.Append(", ");
            buffer.Append(Elapsed);
            buffer.Append(", ");
            buffer.Append(NumberOfMeasurements);
            buffer.Append(")");
            return buffer.ToString();
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Enforces the Start/Stop alternation; both methods throw when called out of turn.
        /// </summary>
        private bool isMeasuring;
        #endregion

        #region Public Properties

        /// <summary>
        /// user defined value 
        /// </summary>
        public object Tag
        {
            // The class never reads this value; it holds whatever the caller attaches.
            get;
            set;
        }
        #endregion
    }
}
