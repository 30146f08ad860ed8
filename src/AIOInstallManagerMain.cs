/*
 * Progress window that starts the install on a BackgroundWorker once it is shown: first
 * PreInstall, then ProcessInstall, whose status goes to LunchFinishWindow after the window hides.
 * SetInstallationProgress, ShowWindow and HideWindow go through Invoke, so they can be called from
 * any thread.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Ixtelin.AIOInstallManager
{
    public partial class AIOInstallManagerMain : Form
    {
        readonly InstallManager installManager;

        public AIOInstallManagerMain(InstallManager installManager)
        {
            this.installManager = installManager;
            InitializeComponent();
        }

        // The install runs off the UI thread, so the window keeps drawing its progress.
        private void AIOInstallManagerMain_Shown(object sender, EventArgs e)
        {
            backgroundWorker.RunWorkerAsync();
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // If PreInstall fails, ProcessInstall is skipped and Error is reported.
            if (!installManager.PreInstall())
            {
                e.Result = AIOInstallCompeletionStatus.Error;
                return;
            }
            // Controls may only be changed on the UI thread, so the title is set through Invoke.
            Invoke((MethodInvoker)delegate
            {
                Text = string.Format(Resources.Cultures.Resources.IxtelinInstallManager, string.Join(", ", installManager.DeviceNames));
            });
            e.Result = installManager.ProcessInstall();
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Hide();
            // Reading e.Result after DoWork threw would throw again, so e.Error is checked first
            // and mapped to Error.
            installManager.LunchFinishWindow((e.Error == null) ? (AIOInstallCompeletionStatus)e.Result : AIOInstallCompeletionStatus.Error);
        }

        // Called from the install's worker thread.
        public void SetInstallationProgress(int percentage)
        {
            Invoke((MethodInvoker)delegate
            {
                // The bar keeps its default range of 0 to 100, and values outside it throw.
                progressBar.Value = percentage;
            });
        }

        public void ShowWindow()
        {
            Invoke((MethodInvoker)Show);
        }

        public void HideWindow()
        {
            Invoke((MethodInvoker)Hide);
        }
    }
}
