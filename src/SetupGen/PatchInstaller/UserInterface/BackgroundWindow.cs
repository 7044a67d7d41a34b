using System;
using System.Windows.Forms;
using torneTec.SetupGen.PatchInstaller.Properties;
using torneTec.SetupGen.PatchInstaller.UserInterface.Forms;

namespace torneTec.SetupGen.PatchInstaller.UserInterface
{
    /// <summary>
    /// Drives the hidden <see cref="MainBackgroundForm"/>: the owner of all dialogs and the holder of the setup's
    /// progress bar and labels. Its members may be called from worker threads.
    /// </summary>
    public class BackgroundWindow
    {
        private readonly MainBackgroundForm visibleForm;

        public BackgroundWindow()
        {
            this.visibleForm = new MainBackgroundForm();
            this.visibleForm.Text = Resource.BackgroundWindow_VisibleForm_torneTec_Setup;
            this.visibleForm.notifyIcon.Text = Resource.BackgroundWindow_BackgroundWindow_A_torneTec_update_setup_is_running;
            // The handle is created without showing the form, so that calls from other threads can be marshalled to it.
            _ = this.visibleForm.Handle;
        }

        /// <summary>
        /// Gets the owner window of the setup's dialogs.
        /// </summary>
        public IWin32Window BackgroundForm => this.visibleForm;

        /// <summary>
        /// Gets the name of the setup shown by the background window.
        /// </summary>
        public string BackgroundLblText => this.visibleForm.lblDisplaynameSetupInfo.Text;

        public void SetBackgroundLblText(string text)
        {
            this.InvokeOnForm(() => this.visibleForm.lblDisplaynameSetupInfo.Text = text);
        }

        public void SetActivityText(string text)
        {
            this.InvokeOnForm(() => this.visibleForm.lblActivity.Text = text);
        }

        public void ProgressBarIncrement(int step)
        {
            this.InvokeOnForm(() => this.visibleForm.pbarProgress.Increment(step));
        }

        private void InvokeOnForm(Action action)
        {
            if (this.visibleForm.InvokeRequired)
            {
                this.visibleForm.Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
