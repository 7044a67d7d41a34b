/*
 * Shows the allowed target installations by install location, lets the user tick which to patch,
 * and writes the choice back into each installation's SelectedToUpdate flag. Load fills the list
 * from the shared AllowedTargetInstallationSets in order, pre-ticks items already selected, and
 * enables Next only if something is ticked. Clicks and key presses re-run that check after a short
 * delay on the UI thread. Next maps ticked positions back to the same collection by index and
 * returns OK, while Back returns Retry and Cancel returns Cancel for the caller to act on.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using torneTec.SetupGen.Logging;
using System.Windows.Input;
using torneTec.SetupGen.PatchInstaller.torneTecPatch;

namespace torneTec.SetupGen.PatchInstaller.UserInterface.Forms
{
    public partial class SelectProductInstancesToPatchDialog : Form
    {
        public SelectProductInstancesToPatchDialog()
        {
            InitializeComponent();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            // Every flag is cleared first, so installations left unticked in this pass end up
            // false instead of keeping an earlier value.
            foreach (TargetInstallation lTargetInstallations in torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets)
            {
                lTargetInstallations.SelectedToUpdate = false;
            }
            
            // List positions match positions in AllowedTargetInstallationSets because Load adds
            // items in that order from zero; for example, ticked index 2 marks the third
            // installation.
            foreach (int index in dxtclbInstanceList.CheckedIndices) {
                torneTecPatch.TargetInstallationsSets.AllowedTargetInstallationSets[index].SelectedToUpdate = true;
            }
            // Setting DialogResult on a modally shown form closes it and hands OK back to the
            // caller.
            DialogResult = DialogResult.OK;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            // Retry lets the caller tell Back apart from Cancel.
            DialogResult = DialogResult.Retry;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
        
        private void SelectProductInstancesToPatchDialog_Load(object sender, EventArgs e)
        {
            // Set while the list is rebuilt, so the click and key handlers ignore events raised
            // during filling.
            IsInitializing = true;
            dxtclbInstanceList.BeginUpdate();
            dxtclbInstanceList.Items.Clear();
            dxtclbInstanceList.CheckOnClick = true;
            
            btnBack.Visible = true;
            btnBack.Enabled = true;
            btnNext.Enabled = (dxtclbInstanceList.CheckedIndices.Count > 0);
                        
            int j = 0;            
            foreach (TargetInstallation t in TargetInstallationsSets.AllowedTargetInstallationSets) {
                // j is counted before the test, so items 1 to 32 are added and the 33rd stops the
                // loop; with 40 installations only the first 32 appear.
                j++;
                if (j >= 33)
                {
                    // Upper limit is a maximum of 32 possible checkboxes withind the box
                    break;                  
                }
                // The initial tick comes from SelectedToUpdate, so choices made earlier are shown
                // again when the dialog reopens.
                dxtclbInstanceList.Items.Add(t.TargetArpEntry.InstallLocation,t.SelectedToUpdate);
                
            }
            dxtclbInstanceList.CheckOnClick = true;
            
            
            bool aChecked = false;
            // An empty list or one with no ticks leaves Next disabled.
            for (int i = 0; i < dxtclbInstanceList.Items.Count; i++)
            {
                if (dxtclbInstanceList.GetItemChecked(i))
                {
                    aChecked = true;
                }
            }
            
            btnNext.Enabled = aChecked;

            dxtclbInstanceList.EndUpdate();

            IsInitializing = false;
        }

        private bool IsCheckedGlobal { get; set; }

        private bool IsInitializing { get; set; }

        /// <summary>
        /// Enables Next only if at least one item is ticked; the timers run it on the UI thread
        /// through BeginInvoke.
        /// </summary>
        private void evalList()
        {
            IsCheckedGlobal = false;
            for (int i = 0; i < dxtclbInstanceList.Items.Count; i++)
            {
                if (dxtclbInstanceList.GetItemChecked(i))
                {
                    IsCheckedGlobal = true;
                }
            }

            btnNext.Enabled = IsCheckedGlobal;
            Logger.Instance.LogInfoMessage("You checked/unchecked an item.");
        }

        private void dxtclbInstanceList_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (IsInitializing) { return; }

            System.Threading.Timer lTimer = null;
            // This is a one-shot timer, because its period is Infinite. After 500 ms it has the list
            // read on the dialog's own thread, so it sees the check state after this click, and then
            // disposes itself.
            lTimer = new System.Threading.Timer((obj) =>
            {
                try
                {
                    BeginInvoke((MethodInvoker)evalList);
                }
                catch (InvalidOperationException)
                {
                    // The dialog has closed and its handle is gone: there is no list left to evaluate.
                }
                lTimer?.Dispose();
            }, null, 500, Timeout.Infinite);
        }

        private void dxtclbInstanceList_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (IsInitializing) { return; }

            System.Threading.Timer lTimer = null;
            // Same delayed evaluation as the mouse handler, so a keyboard toggle reaches Next only
            // after the list has applied it.
            lTimer = new System.Threading.Timer((obj) =>
            {
                try
                {
                    BeginInvoke((MethodInvoker)evalList);
                }
                catch (InvalidOperationException)
                {
                    // The dialog has closed and its handle is gone: there is no list left to evaluate.
                }
                lTimer?.Dispose();
            }, null, 500, Timeout.Infinite);
        }
    }
}
