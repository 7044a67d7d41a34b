namespace torneTec.SetupGen.Helpers.Communication
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using torneTec.SetupGen.Helpers.Progress;
    using torneTec.SetupGen.Logging;

    /// <summary>
    /// This is the process's single link to the parent over two anonymous pipes, whose handles the
    /// parent passes as strings.
    /// </summary>
    public class PipeCommunication
    {
        private static PipeCommunication instance;

        /// <summary>
        /// Holds a reference to the StreamReader object used to read from the anonymous pipe in this context.
        /// </summary>
        private StreamReader sr;

        /// <summary>
        /// Holds a reference to the StreamWriter object used to write to the anonymous pipe in this context.
        /// </summary>
        private StreamWriter sw;

        /// <summary>
        /// Holds the inheritable write pipe handle passed from the master process to this context.
        /// </summary>
        private string pipeWriteHandle;

        /// <summary>
        /// Holds the inheritable read pipe handle passed from the master process to this context.
        /// </summary>
        private string pipeReadHandle;

        private bool pipesConnected;

        /// <summary>
        /// Prevents a default instance of the <see cref="PipeCommunication" /> class from being created.
        /// </summary>
        private PipeCommunication()
        {
            this.pipesConnected = false;
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static PipeCommunication Instance
        {
            get
            {
                // The instance is created on first use and reused afterwards.
                return instance = instance ?? new PipeCommunication();
            }
        }

        private AnonymousPipeClientStream PipeRead { get; set; }

        /// <summary>
        /// Gets or sets the pipe write.
        /// </summary>
        /// <value>The pipe write.</value>
        private AnonymousPipeClientStream PipeWrite { get; set; }

        /// <summary>
        /// Connect to the master process by creating client streams from inherited handles. This client stream
        /// is used for writing output to the master process. The second parameter is the inherited write pipe
        /// handle; the first parameter is the inherited read handle.
        /// </summary>
        /// <param name="pWrite">A write pipe.</param>
        /// <param name="pRead">A read pipe.</param>
        public void ConnectToPipes(string pWrite, string pRead)
        {
            // A second call after a successful connect does nothing. After a failure the flag
            // stays false, so the call can be repeated.
            if (this.pipesConnected)
            {
                return;
            }

            this.pipeWriteHandle = pWrite;
            this.pipeReadHandle = pRead;

            try
            {
                this.PipeRead = new AnonymousPipeClientStream(
                        PipeDirection.In, this.pipeReadHandle);
                this.PipeWrite = new AnonymousPipeClientStream(
                        PipeDirection.Out, this.pipeWriteHandle);

                // Feed the StreamReader, create new StreamWriter with our PipeWrite connection (pipe will block until server process is started)
                this.sr = new StreamReader(this.PipeRead);
                this.sw = new StreamWriter(this.PipeWrite);
                this.sw.AutoFlush = true;

                List<string> list = new List<string>();

                string s;
                // Lines before the first one starting with "SYNC" are discarded.
                while ((s = this.sr.ReadLine()) != null)
                {
                    if (s.StartsWith("SYNC"))
                    {
                        Console.WriteLine("SYNC from MS");
                        break;
                    }
                }

                // This reads until the parent closes its end of the pipe and blocks until then.
                while ((s = this.sr.ReadLine()) != null)
                {
                    list.Add(s);
                }

                Console.WriteLine("SYNC to MS");
                // The reply is sent only after the parent's stream has ended.
                this.sw.WriteLine("SYNCToMs");

                // This blocks until the parent has read the reply.
                this.PipeWrite.WaitForPipeDrain();

                Console.WriteLine("Synced to MS");
                // The flag is set only after the full handshake. Any exception leaves it false,
                // and SendMessage then drops every message.
                this.pipesConnected = true;
            }
            catch (Exception e)
            {
                // Failures are printed to the console only; the caller sees no exception.
                Console.WriteLine(e);
            }
        }

        public void SendMessage(string msg, bool noLog = false, bool postProcessing = false)
        {
            // Expected format is "progress#setupName#text". Progress is capped at 990, or 1000
            // during post-processing, so "1200#A#Copying" stores 990.
            int maximumOverAllProgress = 990;

            if (postProcessing)
            {
                maximumOverAllProgress = 1000;
            }

            if (this.pipesConnected)
            {
                try
                {
                    // Empty fields are dropped, so "500##Copying" yields two parts and "Copying"
                    // becomes both setup name and text.
                    string[] msgsplit = msg.Split(new[] { "#" }, StringSplitOptions.RemoveEmptyEntries);

                    if (msgsplit == null || msgsplit.Length > 0)
                    {
                        // A non-numeric first field throws FormatException, which is caught below,
                        // and nothing is sent.
                        int value = int.Parse(msgsplit[0]);
                        if (value > maximumOverAllProgress)
                        {
                            value = maximumOverAllProgress;
                        }

                        Progress.CurrentOverAllProgress = value;
                    }

                    string setupName = string.Empty;
                    if (msgsplit == null || msgsplit.Length > 1)
                    {
                        setupName = msgsplit[1];
                    }

                    string newMsg = msg;
                    // A non-blank Progress.ProgressSetupName replaces the name taken from the
                    // message.
                    if (!string.IsNullOrWhiteSpace(Progress.ProgressSetupName))
                    {
                        setupName = Progress.ProgressSetupName ?? "";
                    }

                    // The text is the last part, so "500" alone is sent as "500##500" when no name
                    // is set. An empty msg has no parts, Last() throws, and nothing is sent.
                    newMsg = string.Format("{0}{1}{2}{3}{4}", Progress.CurrentOverAllProgress, "#", setupName, "#", msgsplit.Last());

                    this.sw.WriteLine(newMsg ?? "");

                    this.sw.Flush();

                    if (!noLog)
                    {
                        // Trace logging happens only once the logger has a log file.
                        if (Logger.Instance.LogFile != null)
                        {
                            Logger.Instance.LogTraceMessage(newMsg);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors, including a broken pipe, go to the console only.
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
