using System;
using System.IO;

namespace torneTec.SetupGen.Helpers.Logging
{
    /// <summary>
    /// A class containing constants for the logging infrastructure.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Includes the log output layout of the console window.
        /// </summary>
        public const string LogToConsoleConfigLayout =
            @"${date:format=HH\:mm\:ss} ${level:uppercase=true:padding=-5:fixedLength=true} ${callsite}: ${message}";

        /// <summary>
        /// The log output layout of the log file.
        /// </summary>
        public const string LogToFileConfigLayout =
            @"${counter:sequence=LogToFile:padding=5:fixedLength=true} ${longdate} ${level:uppercase=true:padding=-5:fixedLength=true} ${callsite}:" +
            "${literal:text=\t} ${message}";

        /// <summary>
        /// The log encoding layout of the log file.
        /// </summary>
        public const string LogToFileConfigEncoding = @"utf-8";

        /// <summary>
        /// The registry key name for the temporary log directory. You can use it for logging debug infrastructure.
        /// </summary>
        public const string InstallToolPathExtensionRegKeyName = @"SOFTWARE\torneTec\Tools\Install";

        /// <summary>
        /// The name of the log output target for the console.
        /// </summary>
        public const string LogToConsoleConfigTargetName = "Console";

        /// <summary>
        /// The name of the log output target for the log file.
        /// </summary>
        public const string LogToFileConfigTargetName = "LogToFile";

        /// <summary>
        /// The log file name of the log file.
        /// </summary>
        public static string LogToFileConfigFileName
        {
            get
            {
                // This is worked out on every access from the current user's temp path, so the
                // value differs between users and between processes with a different TEMP.
                return Path.Combine(Path.GetTempPath(), "torneTecInstaller", "torneTecInstaller.log");
            }
        }      
    }
}
