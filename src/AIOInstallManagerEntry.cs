/*
 * First dialog of the install: Install hides it and hands control to the install manager's
 * ProceedInstall, while Later ends the application without installing.
 */
using System;
using System.Windows.Forms;

namespace Ixtelin.AIOInstallManager
{
    public partial class AIOInstallManagerEntry : Form
    {
        readonly InstallManager installManager;

        public AIOInstallManagerEntry(InstallManager installManager)
        {
            this.installManager = installManager;
            InitializeComponent();
        }

        private void buttonInstall_Click(object sender, EventArgs e)
        {
            Hide();
            installManager.ProceedInstall();
        }

        private void buttonLater_Click(object sender, EventArgs e)
        {
            // Application.Exit closes every open form and ends the message loop.
            Application.Exit();
        }
    }
}
