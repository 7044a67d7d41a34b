/*
 * Parses the patch installer's command line into a table of option values, logs what it found and
 * shows a usage dialog on errors or help requests. ParseCommandLine may run once: it checks the
 * syntax of the raw args, trims quotes, then calls ParseArguments, which fills CmdParams.
 * MsCmdLineStates holds typed flags with matching defaults and checks which commands may be
 * combined; each failure in either class logs an error and shows the same usage text from
 * WriteUsageInfoToDialog.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using torneTec.SetupGen.Logging;
using torneTec.SetupGen.PatchInstaller.torneTecPatch;
using Filesystem = torneTec.SetupGen.Helpers.Filesystem;

namespace torneTec.SetupGen.PatchInstaller.CommandLine
{
    public static class MsCmdLineArgs
    {
        public const string CmdInstall = "--install";
        public const string CmdUnInstall = "--uninstall";
        public const string CmdHelp = "--help";
        public const string CmdHelpShort1 = "-h";
        public const string CmdHelpShort2 = "-?";
		public const string CmdVerbose = "--verbose";
		public const string CmdVersion = "--version";
        public const string CmdNoReboot = "--noreboot";
        public const string CmdNoGui = "--nogui";
        public const string CmdIgnorePendingReboot = "--ignorependingreboot";

		/// <summary>
		/// The marker for an unset flag; the help checks compare against this exact string.
		/// </summary>
		public const string DefaultFalseString = "false";

		/// <summary>
        /// Gets or sets commandline param: values list.
        /// The param name is the key and the param value is the value.
        /// Can not be null.
        /// </summary>
        public static Dictionary<string, string> CmdParams
        {
            get; 
            
            internal set;
        }

        /// <summary>
        /// Registers every known option as a dictionary key; ParseArguments rejects any argument
        /// not found here, and the lookup is case-sensitive.
        /// </summary>
        static MsCmdLineArgs()
		{
			IsInitialized = false;
			HideDialogForNunit = false;

			CmdParams = new Dictionary<string, string>();
			// Null means the command was not given; ParseArguments stores an empty string when it
			// is given without a value.
			CmdParams[CmdInstall] = null;
			CmdParams[CmdUnInstall] = null;
			CmdParams[CmdHelp] = DefaultFalseString;
			CmdParams[CmdHelpShort1] = DefaultFalseString;
			CmdParams[CmdHelpShort2] = DefaultFalseString;
			CmdParams[CmdVerbose] = DefaultFalseString;
			// Empty until a value is parsed; ParseArguments refuses --version without one.
			CmdParams[CmdVersion] = string.Empty;
            CmdParams[CmdNoReboot] = DefaultFalseString;
            CmdParams[CmdNoGui] = DefaultFalseString;
            CmdParams[CmdIgnorePendingReboot] = DefaultFalseString;
		}

		/// <summary>
		/// Returns false on any syntax or parse error after showing usage, and true otherwise,
		/// including when help was requested. containsExecutable is not read; arguments are skipped
		/// instead by matching the AppDomain friendly name.
		/// </summary>
		public static bool ParseCommandLine(string[] args, bool containsExecutable)
		{
			if (IsInitialized)
				throw new InvalidOperationException("The ParseCommandLine method can not be called twice.");

			// log terminal log window!
			Logging.Logger.Instance.LogTraceMessage("Commandline argument string is            : <" + string.Join(" ", args) + ">");

			// Transform argument
			string[] transformArgs = new string[args.Length];
			int count = 0;
			bool bErrorTheSyntax = false;
			// Arguments containing the executable's friendly name are skipped here and again in
			// ParseArguments, so the program path is never treated as an option.
			string appDomainFriendlyName = AppDomain.CurrentDomain.FriendlyName;
			foreach (string argument in args)
			{
				if (argument.Contains(appDomainFriendlyName))
				{
					continue;
				}

				// Rejects single-dash options except -h and -?, so "-v" is an error while
				// "--verbose" and "-?" pass.
				if ((!argument.StartsWith("--")) &&
				    (argument.StartsWith("-")) &&
				    (!argument.StartsWith(CmdHelpShort1)) &&
				    (!argument.StartsWith(CmdHelpShort2)))
				{
					Logging.Logger.Instance.LogErrorMessage("An error occurred while parsing the commandline. Syntax error: " + argument);
					bErrorTheSyntax = true;
				}

				// Slash-style options such as "/help" are also rejected. All arguments are checked
				// and logged before returning, not just the first bad one.
				if (argument.StartsWith("/"))
				{
					Logging.Logger.Instance.LogErrorMessage("An error occurred while parsing the commandline. Syntax error: " + argument);
					bErrorTheSyntax = true;
				}
			}

			if (bErrorTheSyntax)
			{
				WriteUsageInfoToDialog();
				return false;
			}

			foreach (String argument in args)
			{
				// Strips surrounding quotes and spaces. A bare drive spec is then given a trailing
				// backslash: "C:" becomes "C:\".
				string resultArgument = argument.Trim('\"',' ');
				if ((resultArgument.Length == 2) && (resultArgument.EndsWith(":")))
				{
					resultArgument = string.Format(resultArgument + "\\");
				}
				transformArgs[count] = resultArgument;
				count++;
			}

			// log terminal log window!
			Logging.Logger.Instance.LogTraceMessage("Transformed commandline argument string is: <" + string.Join(" ", transformArgs) + ">");
			
			// Set before parsing, so any further call throws, even when this parse fails.
			IsInitialized = true;
			try
			{
				if (!ParseArguments(transformArgs))
				{
					Logging.Logger.Instance.LogErrorMessage("An error occurred while parsing the commandline.");
                    WriteUsageInfoToDialog();
					return false;
				}
			}
			catch (Exception ex)
			{
				// Logs the message, inner exception and stack trace, then shows usage and returns
				// false.
				Logger.Instance.LogErrorMessage("Could not parse the commandline parameters: \"" + ex.Message + "\"");

			    if (ex.InnerException != null)
			    {
                    Logger.Instance.LogErrorMessage(string.Format("Could not parse the commandline parameters: \"{0}\"", ex.InnerException));
			    }

                Logger.Instance.LogErrorMessage(string.Format(Properties.Resource.MsCmdLineArgs_ParseCommandLine_Trace___0_, ex.StackTrace));

                if (ex.InnerException != null)
                {
                    Logger.Instance.LogErrorMessage(Properties.Resource.MsCmdLineArgs_ParseCommandLine_Message___0_, ex.InnerException);
                }

                Logger.Instance.LogErrorMessage(Properties.Resource.MsCmdLineArgs_ParseCommandLine_Trace___0_, ex.StackTrace);

			    WriteUsageInfoToDialog();
				return false;
			}

			Logging.Logger.Instance.LogTraceMessage("ParseCommandLine:");

			if (null == CmdParams[CmdInstall])
			{
				Logging.Logger.Instance.LogTraceMessage("--install              <false>");
			}
			else if (CmdParams[CmdInstall] == string.Empty)
			{
				Logging.Logger.Instance.LogTraceMessage("--install              <true>");
			}
			else
			{
				Logging.Logger.Instance.LogTraceMessage("--install              <" + CmdParams[CmdInstall] + ">");
			}

			if (null == CmdParams[CmdUnInstall])
			{
				Logging.Logger.Instance.LogTraceMessage("--uninstall            <false>");
			}
			else if (CmdParams[CmdUnInstall] == string.Empty)
			{
				Logging.Logger.Instance.LogTraceMessage("--uninstall            <true>");
			}
			else
			{
				Logging.Logger.Instance.LogTraceMessage("--uninstall            <" + CmdParams[CmdUnInstall] + ">");
			}
			
			Logging.Logger.Instance.LogTraceMessage("--version              <" + CmdParams[CmdVersion] + ">");
            Logging.Logger.Instance.LogTraceMessage("--nogui                <" + CmdParams[CmdNoGui] + ">");
            Logging.Logger.Instance.LogTraceMessage("--noreboot             <" + CmdParams[CmdNoReboot] + ">");
			Logging.Logger.Instance.LogTraceMessage("--ignorependingreboot  <" + CmdParams[CmdIgnorePendingReboot] + ">");
			Logging.Logger.Instance.LogTraceMessage("--verbose              <" + CmdParams[CmdVerbose] + ">");
			// Help counts as requested if any of --help, -h or -? differs from "false"; the three
			// keys are shown as one line.
			Logging.Logger.Instance.LogTraceMessage(string.Format("{0}                 <{1}>", CmdHelp, CmdParams[CmdHelp] != DefaultFalseString || CmdParams[CmdHelpShort1] != DefaultFalseString || CmdParams[CmdHelpShort2] != DefaultFalseString));

            if ((CmdParams[CmdHelp] != DefaultFalseString) || (CmdParams[CmdHelpShort1] != DefaultFalseString) || (CmdParams[CmdHelpShort2] != DefaultFalseString))
			{
				WriteUsageInfoToDialog();
				return true;
			}
			return true;
		}

		/// <summary>
		/// Walks the arguments once, pairing each known option with the next argument as its value
		/// unless that argument starts with "--". Example: "--install D:\Patch --nogui" stores
		/// "D:\Patch" for --install and "true" for --nogui.
		/// </summary>
		internal static bool ParseArguments(string[] args)
		{
			bool parsingSuccess = true;

			string appDomainFriendlyName = AppDomain.CurrentDomain.FriendlyName;

			// A null array counts as success and leaves every default in place.
			if (null == args)
			{
				return true;
			}

			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].Contains(appDomainFriendlyName))
				{
					continue;
				}
				string parameter = args[i];
				if (string.IsNullOrWhiteSpace(args[i]))
				{
					continue;
				}
				// Unknown options are logged and parsing continues, so all of them are reported;
				// the false result comes at the end.
				if (!CmdParams.ContainsKey(args[i]))
				{
					Logging.Logger.Instance.LogErrorMessage("Commandline error. Unknown parameter: " + parameter);
					parsingSuccess = false;
					continue;
				}

				string argument = null;

				// Consumes the next argument as this option's value; "--install --noreboot" gives
				// --install no value because the next one starts with "--".
				if ((i < args.Length - 1) && (!args[i + 1].StartsWith("--")))
				{
					i++;

					argument = args[i];
				}

				// --version requires a value; without one parsing stops at once with false.
				if (parameter.Equals(CmdVersion))
				{
					if (string.IsNullOrEmpty(argument))
					{
						Logging.Logger.Instance.LogErrorMessage("Commandline error. Missing value for parameter: " + parameter);
						return false;
					}

					CmdParams[parameter] = argument; // saved Version as string

					continue;
				}

				// Commands with an optional value: none stores "", which the summary logs as true,
				// otherwise the value is stored.
				if (parameter.Equals(CmdInstall) || parameter.Equals(CmdUnInstall))
				{
					if (string.IsNullOrEmpty(argument))
					{
						CmdParams[parameter] = string.Empty;
					}
					else
					{
						CmdParams[parameter] = argument;
					}

					continue;
				}

				// some parameters have no value.
				if (!string.IsNullOrEmpty(argument))
				{
					// A plain flag followed by a value is rejected at once; "--verbose yes" fails
					// here.
					Logging.Logger.Instance.LogErrorMessage("Commandline error. Forbidden value for parameter: " + parameter);
					return false;
				}

				// Flags are stored as the string "true"; anything other than "false" is treated as
				// set by the help checks.
				CmdParams[parameter] = "true";
			}
			return parsingSuccess;
		}

		public static bool IsInitialized { get; private set; }
		/// <summary>
		/// When true, WriteUsageInfoToDialog returns without showing anything, so parsing can run
		/// without a modal dialog.
		/// </summary>
		public static bool HideDialogForNunit { get; set; }

		public static void WriteUsageInfoToDialog()
		{
            if (HideDialogForNunit)
            {
                return;
            }

			// The log path is built from the internal name as it stands, while the installer path
			// below uses an uppercased, brace-wrapped form.
			var commonAppData = Filesystem.EndWithPathSeperator(Environment.GetFolderPath((Environment.SpecialFolder.CommonApplicationData)));
			var fileName = AppDomain.CurrentDomain.FriendlyName;
			var patchInstallerFileVersion = PatchInstallerInformation.PatchInstallerFileVersion;
			var patchInstallerCopyRightText = PatchInstallerInformation.PatchInstallerCopyRightString;
		    var patchInstallerInternalName = PatchInstallerInformation.CleanPatchInstallerInternalName;
			var logFile = "\"" + commonAppData + "torneTec\\" + patchInstallerInternalName + "\\torneTecInstaller\"";

			char[] charsToTrim = { '{', '}' };
			// Uppercases and strips any braces, then re-adds exactly one pair, so "{abc}" and
			// "abc" both give "{ABC}" as a folder name.
			string guidWithoutBrackets = patchInstallerInternalName.ToUpper().Trim(charsToTrim);
			string mergedPatchInfo = "{" + guidWithoutBrackets + "}";
			
			// Builds
			// CommonProgramFiles\torneTec\Setup\{NAME}\PatchInstaller\MergedPatchInstaller.exe;
			// EndWithPathSeperator adds the separator between the pieces.
			string merged = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles) +
					Filesystem.EndWithPathSeperator(@"\torneTec\Setup\") + Filesystem.EndWithPathSeperator(mergedPatchInfo) + Filesystem.EndWithPathSeperator("PatchInstaller") + "MergedPatchInstaller.exe";

			var localPatchKitInstaller = "\"" + merged + "\"";
			var programInfo = new StringBuilder();
			programInfo.Append(UserInterface.Forms.Properties.Resources.Title_TornetecPatch);
			programInfo.Append(" Product Version: " + Application.ProductVersion);
			programInfo.AppendLine();
			programInfo.Append("Update Installer Version: " + patchInstallerFileVersion);
            programInfo.AppendLine();
			programInfo.Append(patchInstallerCopyRightText);

			//Information about error log file
			var errorMsg = new StringBuilder();
		    // The message lists program information, log folders, the installed-copy location, a
		    // usage line and the help text, in that order.
		    errorMsg.AppendLine(programInfo.ToString());
            errorMsg.AppendLine();
            errorMsg.AppendLine("At the end of the installation the setup logs are stored in the folder:");
		    errorMsg.AppendLine(logFile);
		    errorMsg.AppendLine();
		    errorMsg.AppendLine("Until then the setup logs are written in:");
		    errorMsg.AppendLine("\"%TEMP%\\torneTecInstallerUpdate\"");

		    errorMsg.AppendLine();
			errorMsg.AppendLine("If this update is removable, you can find the local installed\n\"MergedPatchInstaller.exe\" here:");
			errorMsg.AppendLine(localPatchKitInstaller);
            errorMsg.AppendLine();
		    errorMsg.AppendLine("Usage: " + fileName + " <Command> <Option>");
            errorMsg.AppendLine();
            errorMsg.AppendLine(UserInterface.Forms.Properties.Resources.HelpText);

			// Ensure message box to prevent silent exit (when the log view has been closed)
			PatchInstaller.ShowHelpDialog(UserInterface.Forms.Properties.Resources.Title_TornetecPatch, errorMsg.ToString());
		}
    }

    /// <summary>
    /// Typed command-line state whose defaults match CmdParams: null for absent commands, empty for
    /// the version, false for flags.
    /// </summary>
    public static class MsCmdLineStates
    {
        /// <summary>
        /// Gets the install state flag. Might be null if no info is given.
        /// </summary>
        public static string Install { get; set; }

        /// <summary>
        /// Gets the uninstall state flag. Might be null if no info is given.
        /// </summary>
        public static string Uninstall { get; set; }

        /// <summary>
        /// Gets the Version state flag. Might be empty string if no info is given.
        /// </summary>
        public static string Version { get; set; }

        /// <summary>
        /// Gets the IgnorePendingReboot state flag.
        /// </summary>
        public static bool IgnorePendingReboot { get; set; }

        /// <summary>
        /// Gets the NoGui state flag.
        /// </summary>
        public static bool NoGui { get; set; }

        /// <summary>
        /// Gets the NoReboot state flag.
        /// </summary>
        public static bool NoReboot { get; set; }

        /// <summary>
        /// Gets the Verbose state flag.
        /// </summary>
        public static bool Verbose { get; set; }

        /// <summary>
        /// Gets the Help state flag.
        /// </summary>
        public static bool Help { get; set; }

        static MsCmdLineStates()
        {
            Install = null;
            Uninstall = null;
            Version = string.Empty;
            Help = false;
            Verbose = false;
            NoReboot = false;
            NoGui = false;
            IgnorePendingReboot = false;
        }

        /// <summary>
        /// Verification checks if the command line include to valid commands that
        /// does' not work together.
        /// </summary>
        /// <returns>Success: True; Failure: False.</returns>
        public static bool VerifyCmdLine()
        {
            // Install and uninstall exclude each other.
            if (Install != null && Uninstall != null)
            {
                Logger.Instance.LogErrorMessage("Commandline error: The --install and --uninstall command can not be used at the same time.");
                MsCmdLineArgs.WriteUsageInfoToDialog();
                return false;
            }
		
			// NoReboot and NoGui only make sense with a command; a null Install and Uninstall
			// means neither was given. The checks run in order, and the first failure shows usage
			// and returns false.
			if (NoReboot && (Install == null && Uninstall == null))
			{
			    Logger.Instance.LogErrorMessage(
			        "Commandline error: The --noreboot option has to be combined with the --install or --uninstall command.");
                MsCmdLineArgs.WriteUsageInfoToDialog();
			    return false;
			}

            if (NoGui && (Install == null && Uninstall == null))
            {
                Logger.Instance.LogErrorMessage(
                    "Commandline error: The --nogui option has to be combined with the --install or --uninstall command.");
                MsCmdLineArgs.WriteUsageInfoToDialog();
                return false;
            }

            return true;
        }
    }
}
