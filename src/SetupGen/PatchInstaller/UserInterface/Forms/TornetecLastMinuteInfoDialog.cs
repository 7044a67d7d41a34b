using System;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// Information page of the setup: shows a text (readme, error summary, command line help) in a
    /// rich text box. Next closes with OK, Back with Retry and Cancel with Cancel.
    /// </summary>
    public partial class TornetecLastMinuteInfoDialog : Form
    {
        public TornetecLastMinuteInfoDialog()
        {
            InitializeComponent();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Retry;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }
    }
}
