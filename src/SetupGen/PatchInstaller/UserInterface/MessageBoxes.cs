/*
 * Shows the setup's message boxes and returns the button the user pressed, owned by the background
 * window's form when one is set and unowned otherwise.
 */
using System.Windows.Forms;

namespace torneTec.SetupGen.PatchInstaller.UserInterface
{
    /// <summary>
    /// The setup's message boxes, owned by the background window when it exists.
    /// </summary>
    public static class MessageBoxes
    {
        public static DialogResult UniversalMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
        {
            // With no background window set, there is no owner to pass, so the box is shown
            // without one.
            if (PatchInstaller.BackgroundWindow == null)
            {
                return MessageBox.Show(text, caption, buttons, icon, defaultButton);
            }

            return MessageBox.Show(PatchInstaller.BackgroundWindow.BackgroundForm, text, caption, buttons, icon, defaultButton);
        }
    }
}
