/*
 * Error dialog that shows fixed resource texts; Close, which is also the Enter key default, exits
 * the whole application.
 */
using System;
using System.Windows.Forms;

namespace Ixtelin.AIOInstallManager
{
    public partial class AIOInstallManagerError : Form
    {
        public AIOInstallManagerError(InstallManager installManager)
        {
            InitializeComponent();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
    }
}
