/*
 * Restart prompt: Restart asks shutdown.exe for an immediate reboot and then exits, while Later
 * only exits.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using Ixtelin.Emily.Common;

namespace Ixtelin.AIOInstallManager
{
    public partial class AIOInstallManagerRestart : Form
    {
        static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public AIOInstallManagerRestart(InstallManager installManager)
        {
            InitializeComponent();
        }

        private void buttonRestart_Click(object sender, EventArgs e)
        {
            try
            {
                // The /r switch restarts the machine, and /t 0 sets a delay of zero seconds.
                Process.Start("shutdown.exe", "/r /t 0");
            }
            catch (Exception ex)
            {
                // A failed launch is only logged, and the application still exits, so the reboot
                // is left to the user.
                _logger.Debug("{0}: Could not restart the PC: {1}", MethodBase.GetCurrentMethod().Name, ex);
            }
            Application.Exit();
        }

        private void buttonLater_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
    }
}
