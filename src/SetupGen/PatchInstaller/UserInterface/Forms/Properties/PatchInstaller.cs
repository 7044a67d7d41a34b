using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.Serialization;
using System.Text;

namespace torneTec.SetupGen.PatchInstaller.UserInterface.Forms.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("torneTec.SetupGen.PatchInstaller.UserInterface.Forms.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static Icon _RC_Tool_B20BX
        {
            get
            {
                object obj = ResourceManager.GetObject("_RC_Tool_B20BX", resourceCulture);
                return (Icon)obj;
            }
        }

        internal static string AplyPatchToProductError_Text
        {
            get
            {
                return ResourceManager.GetString("AplyPatchToProductError_Text", resourceCulture);
            }
        }

        internal static string AskUserForReboot_Caption
        {
            get
            {
                return ResourceManager.GetString("AskUserForReboot_Caption", resourceCulture);
            }
        }

        internal static string AskUserForReboot_Install_Text
        {
            get
            {
                return ResourceManager.GetString("AskUserForReboot_Install_Text", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_CheckRunningProgs
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_CheckRunningProgs", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_CollectingUserInput
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_CollectingUserInput", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_Finishing
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_Finishing", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_InitializingPatch
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_InitializingPatch", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_InstallingPatch
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_InstallingPatch", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_PostMsiActions
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_PostMsiActions", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_RegFreeApplicationManifestCollector
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_RegFreeApplicationManifestCollector", resourceCulture);
            }
        }

        internal static string BackGroundWindow_Activity_SetFirewallRules
        {
            get
            {
                return ResourceManager.GetString("BackGroundWindow_Activity_SetFirewallRules", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_Uninstalling
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_Uninstalling", resourceCulture);
            }
        }

        internal static string BackgroundWindow_Activity_WaitMSI
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_Activity_WaitMSI", resourceCulture);
            }
        }

        internal static string Boottrapper_Uninstall_ConfirmUninstallPatch_Text
        {
            get
            {
                return ResourceManager.GetString("Boottrapper_Uninstall_ConfirmUninstallPatch_Text", resourceCulture);
            }
        }

        internal static string CheckPreconditions_NotAdminErrorBoxMessage_Caption
        {
            get
            {
                return ResourceManager.GetString("CheckPreconditions_NotAdminErrorBoxMessage_Caption", resourceCulture);
            }
        }

        internal static string CheckPreconditions_NotMsi45ErrorBoxMessage_Caption
        {
            get
            {
                return ResourceManager.GetString("CheckPreconditions_NotMsi45ErrorBoxMessage_Caption", resourceCulture);
            }
        }

        internal static string CheckPreconditionsPatch_NotAdminErrorBoxMessage_Text
        {
            get
            {
                return ResourceManager.GetString("CheckPreconditionsPatch_NotAdminErrorBoxMessage_Text", resourceCulture);
            }
        }

        internal static string CheckPreconditionsPatch_NotMsi45ErrorBoxMessage_Text
        {
            get
            {
                return ResourceManager.GetString("CheckPreconditionsPatch_NotMsi45ErrorBoxMessage_Text", resourceCulture);
            }
        }

        internal static string ConfirmInstallCancel_Caption
        {
            get
            {
                return ResourceManager.GetString("ConfirmInstallCancel_Caption", resourceCulture);
            }
        }

        internal static string ConfirmInstallCancelPatch_Text
        {
            get
            {
                return ResourceManager.GetString("ConfirmInstallCancelPatch_Text", resourceCulture);
            }
        }

        internal static string ConfirmUninstallCancel_Text
        {
            get
            {
                return ResourceManager.GetString("ConfirmUninstallCancel_Text", resourceCulture);
            }
        }

        internal static string CopyRight_String
        {
            get
            {
                return ResourceManager.GetString("CopyRight_String", resourceCulture);
            }
        }

        internal static Bitmap torneTec_figurativemark_without_slogan_coloured_CMYK_110107
        {
            get
            {
                object obj = ResourceManager.GetObject("torneTec_figurativemark_without_slogan_coloured_CMYK_110107", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static string Error_Cannot_install_update
        {
            get
            {
                return ResourceManager.GetString("Error_Cannot_install_update", resourceCulture);
            }
        }

        internal static string Error_conditions_not_met
        {
            get
            {
                return ResourceManager.GetString("Error_conditions_not_met", resourceCulture);
            }
        }

        internal static string Error_Preconditions_Not_Met
        {
            get
            {
                return ResourceManager.GetString("Error_Preconditions_Not_Met", resourceCulture);
            }
        }

        internal static string Finished_Note_Caption
        {
            get
            {
                return ResourceManager.GetString("Finished_Note_Caption", resourceCulture);
            }
        }

        internal static string FinishedPatch_Note_Text
        {
            get
            {
                return ResourceManager.GetString("FinishedPatch_Note_Text", resourceCulture);
            }
        }

        internal static string HelpText
        {
            get
            {
                return ResourceManager.GetString("HelpText", resourceCulture);
            }
        }

        internal static Bitmap imgdSPACELogo
        {
            get
            {
                object obj = ResourceManager.GetObject("imgdSPACELogo", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static string Msg_Abort
        {
            get
            {
                return ResourceManager.GetString("Msg_Abort", resourceCulture);
            }
        }

        internal static string Msg_CloseRunningPrograms
        {
            get
            {
                return ResourceManager.GetString("Msg_CloseRunningPrograms", resourceCulture);
            }
        }

        internal static string Msg_Error_GlobalErrors
        {
            get
            {
                return ResourceManager.GetString("Msg_Error_GlobalErrors", resourceCulture);
            }
        }

        internal static string Msg_Error_PreviousRebootRequired
        {
            get
            {
                return ResourceManager.GetString("Msg_Error_PreviousRebootRequired", resourceCulture);
            }
        }

        internal static string Msg_Error_RunningMsiOperations
        {
            get
            {
                return ResourceManager.GetString("Msg_Error_RunningMsiOperations", resourceCulture);
            }
        }

        internal static string Msg_NoCompatLayerPatch
        {
            get
            {
                return ResourceManager.GetString("Msg_NoCompatLayerPatch", resourceCulture);
            }
        }

        internal static string Msg_Patch_Set_Not_Active
        {
            get
            {
                return ResourceManager.GetString("Msg_Patch_Set_Not_Active", resourceCulture);
            }
        }

        internal static string Msg_PendingRebootNotIgnored
        {
            get
            {
                return ResourceManager.GetString("Msg_PendingRebootNotIgnored", resourceCulture);
            }
        }

        internal static string Msg_UninstallNotSupported
        {
            get
            {
                return ResourceManager.GetString("Msg_UninstallNotSupported", resourceCulture);
            }
        }

        internal static string NoActiveProductInstalledError_Text
        {
            get
            {
                return ResourceManager.GetString("NoActiveProductInstalledError_Text", resourceCulture);
            }
        }

        internal static string NoPatchableProductInstalledError_Caption
        {
            get
            {
                return ResourceManager.GetString("NoPatchableProductInstalledError_Caption", resourceCulture);
            }
        }

        internal static string NoPatchableProductInstalledError_Text
        {
            get
            {
                return ResourceManager.GetString("NoPatchableProductInstalledError_Text", resourceCulture);
            }
        }

        internal static string NoProductSelected_Text
        {
            get
            {
                return ResourceManager.GetString("NoProductSelected_Text", resourceCulture);
            }
        }

        internal static string PatchDataExtractionError_Text
        {
            get
            {
                return ResourceManager.GetString("PatchDataExtractionError_Text", resourceCulture);
            }
        }

        internal static string PatchDescription
        {
            get
            {
                return ResourceManager.GetString("PatchDescription", resourceCulture);
            }
        }

        internal static string PatchInstaller_Main_UnhandledErrorLongMsg
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_Main_UnhandledErrorLongMsg", resourceCulture);
            }
        }

        internal static string PatchInstaller_Main_UnhandledErrorShortMsg
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_Main_UnhandledErrorShortMsg", resourceCulture);
            }
        }

        internal static string PatchInstaller_Main_UnhandledExceptionShortMsg
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_Main_UnhandledExceptionShortMsg", resourceCulture);
            }
        }

        internal static string ProductIncompatibelWithPatchError_Caption
        {
            get
            {
                return ResourceManager.GetString("ProductIncompatibelWithPatchError_Caption", resourceCulture);
            }
        }

        internal static string ProductIncompatibelWithPatchError_Text
        {
            get
            {
                return ResourceManager.GetString("ProductIncompatibelWithPatchError_Text", resourceCulture);
            }
        }

        internal static string ProductNotInstalledError_Caption
        {
            get
            {
                return ResourceManager.GetString("ProductNotInstalledError_Caption", resourceCulture);
            }
        }

        internal static string ProductNotInstalledError_Text
        {
            get
            {
                return ResourceManager.GetString("ProductNotInstalledError_Text", resourceCulture);
            }
        }

        internal static string ShowTornetecWelcomeDialog_lblWelcomeInstallText
        {
            get
            {
                return ResourceManager.GetString("ShowTornetecWelcomeDialog_lblWelcomeInstallText", resourceCulture);
            }
        }

        internal static string ShowTornetecWelcomeDialog_lblWelcomeRemoveText
        {
            get
            {
                return ResourceManager.GetString("ShowTornetecWelcomeDialog_lblWelcomeRemoveText", resourceCulture);
            }
        }

        internal static string String1BackgroundWindow_Activity_ExtraxtPatchData
        {
            get
            {
                return ResourceManager.GetString("String1BackgroundWindow_Activity_ExtraxtPatchData", resourceCulture);
            }
        }

        internal static string TempDirectoryCreateError_Text
        {
            get
            {
                return ResourceManager.GetString("TempDirectoryCreateError_Text", resourceCulture);
            }
        }

        internal static string Title_TornetecPatch
        {
            get
            {
                return ResourceManager.GetString("Title_TornetecPatch", resourceCulture);
            }
        }

        internal static string Title_NoCompatLayer
        {
            get
            {
                return ResourceManager.GetString("Title_NoCompatLayer", resourceCulture);
            }
        }

        internal static string Title_RunningPrograms
        {
            get
            {
                return ResourceManager.GetString("Title_RunningPrograms", resourceCulture);
            }
        }

        internal static string UIAction_ShowUIDialogWithStdSize_ConfirmInstallCancel_Caption
        {
            get
            {
                return ResourceManager.GetString("UIAction_ShowUIDialogWithStdSize_ConfirmInstallCancel_Caption", resourceCulture);
            }
        }

        internal static string UIAction_ShowUIDialogWithStdSize_ConfirmInstallCancel_Text
        {
            get
            {
                return ResourceManager.GetString("UIAction_ShowUIDialogWithStdSize_ConfirmInstallCancel_Text", resourceCulture);
            }
        }

        internal static string Uninstall_ConfirmUninstall_Caption
        {
            get
            {
                return ResourceManager.GetString("Uninstall_ConfirmUninstall_Caption", resourceCulture);
            }
        }

        internal static string UninstallPatchFromProductError_Caption
        {
            get
            {
                return ResourceManager.GetString("UninstallPatchFromProductError_Caption", resourceCulture);
            }
        }

        internal static string UninstallPatchFromProductError_Text
        {
            get
            {
                return ResourceManager.GetString("UninstallPatchFromProductError_Text", resourceCulture);
            }
        }
    }
}

namespace torneTec.SetupGen.PatchInstaller.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resource
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resource()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("torneTec.SetupGen.PatchInstaller.Properties.Resource", typeof(Resource).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string BackgroundWindow_BackgroundWindow_A_torneTec_update_setup_is_running
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_BackgroundWindow_A_torneTec_update_setup_is_running", resourceCulture);
            }
        }

        internal static string BackgroundWindow_VisibleForm_torneTec_Setup
        {
            get
            {
                return ResourceManager.GetString("BackgroundWindow_VisibleForm_torneTec_Setup", resourceCulture);
            }
        }

        internal static string torneTec_Setup_will_be_closed_
        {
            get
            {
                return ResourceManager.GetString("torneTec_Setup_will_be_closed_", resourceCulture);
            }
        }

        internal static string Install_use_downloaded_patch_to_install_update
        {
            get
            {
                return ResourceManager.GetString("Install_use_downloaded_patch_to_install_update", resourceCulture);
            }
        }

        internal static string Instance_is_ambiguous
        {
            get
            {
                return ResourceManager.GetString("Instance_is_ambiguous", resourceCulture);
            }
        }

        internal static string MsCmdLineArgs_ParseCommandLine_Message___0_
        {
            get
            {
                return ResourceManager.GetString("MsCmdLineArgs_ParseCommandLine_Message___0_", resourceCulture);
            }
        }

        internal static string MsCmdLineArgs_ParseCommandLine_Trace___0_
        {
            get
            {
                return ResourceManager.GetString("MsCmdLineArgs_ParseCommandLine_Trace___0_", resourceCulture);
            }
        }

        internal static string PatchInstaller_DifferentCreationTimeStamp1
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_DifferentCreationTimeStamp1", resourceCulture);
            }
        }

        internal static string PatchInstaller_DifferentCreationTimeStamp2
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_DifferentCreationTimeStamp2", resourceCulture);
            }
        }

        internal static string PatchInstaller_DifferentCreationTimeStamp3
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_DifferentCreationTimeStamp3", resourceCulture);
            }
        }

        internal static string PatchInstaller_Install_Installing_update___
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_Install_Installing_update___", resourceCulture);
            }
        }

        internal static string PatchInstaller_Main_Starting_torneTec_Setup
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_Main_Starting_torneTec_Setup", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageInstall_
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageInstall_", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageInstall_Analyzing_Target_Installations___
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageInstall_Analyzing_Target_Installations___", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageInstall_Installing_Global_Resources___
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageInstall_Installing_Global_Resources___", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageInstall_PreRelease1
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageInstall_PreRelease1", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageInstall_PreReleaseInstallation2
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageInstall_PreReleaseInstallation2", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageInstall_PreReleaseInstallation3
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageInstall_PreReleaseInstallation3", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageInstall_PreReleasePatch2
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageInstall_PreReleasePatch2", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageInstall_PreReleasePatch3
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageInstall_PreReleasePatch3", resourceCulture);
            }
        }

        internal static string PatchInstaller_ManageUninstall_NoUpdateInstalled_ForProduct
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ManageUninstall_NoUpdateInstalled_ForProduct", resourceCulture);
            }
        }

        internal static string PatchInstaller_PatchInstallerMain_Cannot_not_find_PatchDescription
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_PatchInstallerMain_Cannot_not_find_PatchDescription", resourceCulture);
            }
        }

        internal static string PatchInstaller_ProcessTargetInstallationSupportMessages_inactive_Plural
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ProcessTargetInstallationSupportMessages_inactive_Plural", resourceCulture);
            }
        }

        internal static string PatchInstaller_ProcessTargetInstallationSupportMessages_inactive_Singular
        {
            get
            {
                return ResourceManager.GetString("PatchInstaller_ProcessTargetInstallationSupportMessages_inactive_Singular", resourceCulture);
            }
        }

        internal static string Uninstall_use_local_PatchInstaller_to_uninstall_update
        {
            get
            {
                return ResourceManager.GetString("Uninstall_use_local_PatchInstaller_to_uninstall_update", resourceCulture);
            }
        }

        internal static string Use_the_DownloadedPatch_exe_file
        {
            get
            {
                return ResourceManager.GetString("Use_the_DownloadedPatch_exe_file", resourceCulture);
            }
        }

        internal static string Use_the_MergedPatchInstaller_exe_file_on_the_local_drive
        {
            get
            {
                return ResourceManager.GetString("Use_the_MergedPatchInstaller_exe_file_on_the_local_drive", resourceCulture);
            }
        }
    }
}

namespace torneTec.SetupGen.PatchInstaller.Instance
{
    public class InstanceCheckItem
    {
        public InstanceCheckItem()
        {
        }

        public InstanceCheckItem(string location)
        {
            Location = location;
        }

        public string Location { get; set; }
    }
}

namespace torneTec.SetupGen.PatchInstaller.Exceptions
{
    [Serializable]
    public class PatchDescriptionInitializationException : Exception
    {
        public PatchDescriptionInitializationException()
        {
        }

        public PatchDescriptionInitializationException(string message) : base(message)
        {
        }

        public PatchDescriptionInitializationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PatchDescriptionInitializationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    public class PatchInstallerInitializationException : Exception
    {
        public PatchInstallerInitializationException()
        {
        }

        public PatchInstallerInitializationException(string message) : base(message)
        {
        }

        public PatchInstallerInitializationException(string message, Exception inner) : base(message, inner)
        {
        }

        protected PatchInstallerInitializationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

namespace torneTec.SetupGen.PatchInstaller.Exceptions
{
    public static class UnhandledExceptions
    {
        public static void HandleUnknownException(object sender, UnhandledExceptionEventArgs args)
        {
            var exception = (Exception)args.ExceptionObject;

            var logFile = Path.Combine(Path.GetTempPath(), "torneTecInstallerUpdate", "torneTecInstaller.log");

            var text = DateTime.Now.ToString(CultureInfo.InvariantCulture) + " ERROR torneTec.SetupGen.PatchInstaller: Execution ended with error";

            using (TextWriter writer = new StreamWriter(logFile, true, Encoding.UTF8))
            {
                writer.WriteLine(text);

                while (exception != null)
                {
                    writer.Write("Error message : ");
                    writer.WriteLine(exception.Message);

                    writer.Write("Error source  : ");
                    writer.WriteLine(exception.Source);

                    writer.Write("Stack trace   : ");
                    writer.WriteLine(exception.StackTrace);

                    exception = exception.InnerException;
                }

                writer.WriteLine();

                writer.Close();
            }

            Console.Error.WriteLine(text);
            Console.Error.WriteLine("See log file \"" + logFile + "\" for details");
        }
    }
}

namespace torneTec.SetupGen.PatchInstaller.torneTecPatch
{
    public static class DataStorePatch
    {
        /// <summary>
        /// This list stores the details if the target directroy is having pre-release
        /// exists for a product
        /// </summary>
        public static IList<string> PreReleasesMisMatchList = new List<string>();

        /// <summary>
        /// This list stores the details if the target directroy is having different creationtimestamp as in the patch description
        /// </summary>
        public static IList<string> CreationTimeStampMisMatchList = new List<string>();
    }
}
