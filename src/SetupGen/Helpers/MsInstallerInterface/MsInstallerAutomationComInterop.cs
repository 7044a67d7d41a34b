using Microsoft.VisualBasic;
using WindowsInstaller;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// The Windows Installer automation object (ProgID "WindowsInstaller.Installer"). Created by
    /// ProgID, so the COM server answers on Windows and a class carrying that ProgId elsewhere.
    /// </summary>
    public class MsInstallerAutomationComInterop : Installer
    {
        /// <summary>
        /// The created automation object.
        /// </summary>
        private readonly Installer installer = (Installer)Interaction.CreateObject("WindowsInstaller.Installer");

        public MsiUILevel UILevel
        {
            get { return installer.UILevel; }
            set { installer.UILevel = value; }
        }

        public Record CreateRecord(int Count)
        {
            return installer.CreateRecord(Count);
        }

        public Database OpenDatabase(string DatabasePath, object OpenMode)
        {
            return installer.OpenDatabase(DatabasePath, OpenMode);
        }
    }
}
