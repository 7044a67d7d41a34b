using System;
using System.Windows.Forms;

namespace torneTec.SetupGen.PatchInstaller.UserInterface.Forms
{
    /// <summary>
    /// This class provides a main empty background form with a main NotifyIcon. It eases yielding from other
    /// threads into the WinForms dispatching mechanic.
    /// </summary>
    public partial class MainBackgroundForm : Form
    {
        /// <summary>
        /// This class provides a main empty form.
        /// </summary>
        /// <remarks>Do not show the form during the complete runtime of the setup. A lot of prerequisits would need
        /// a main form to come up (like finding the right dotnet framework build). Therefor the form is not shown,
        /// but only exsists completly virtually in the windows form queue.</remarks>
        public MainBackgroundForm()
        {
            // The designer code never creates notifyIcon, so it must exist here before anything
            // uses the public field.
            notifyIcon = new NotifyIcon();
            InitializeComponent();
            Visible = false;

            ShowInTaskbar = false; // <-- Hiding from Taskbar does not sound nice in task manager! Otherwise it does not appear in the NotifyIcon's queue
        }

        private void MainBackgroundForm_Load(object sender, EventArgs e)
        {
        }

        private void MainBackgroundForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Close requests coming from an owner or MDI parent are refused, so the hidden form, its tray icon
            // and its progress controls stay alive for the whole setup.
            e.Cancel = e.CloseReason == CloseReason.FormOwnerClosing || e.CloseReason == CloseReason.MdiFormClosing;
        }
    }
}
