/*
 * Runs a one-pass install driven by a manifest that sits in a download folder next to the running
 * executable. PreInstall must run first. It finds that folder from the executable path, loads the
 * manifest, records device names, device ids and a build time, may append an uninstall step,
 * builds installList, and kills the parent process unless it is explorer. ProcessInstall then
 * walks installList, starting an elevated copy of itself when needed, installs each item through
 * InstallComponent and LaunchApp, and feeds progress to the main window. LunchFinishWindow takes a
 * completion status, shows the matching window and, on success, writes registry values and
 * publishes a fresh update list built from the installed items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Ionic.Zip;
using System.Management;
using System.Globalization;
using Microsoft.Win32;
using Ixtelin.Storage;
using Ixtelin.Emily.Common;
using Ixtelin.RzCommon;

namespace Ixtelin.AIOInstallManager
{
    /// <summary>
    /// Keeps the windows, paths and install state that PreInstall fills in and that ProcessInstall
    /// and the finish step later read.
    /// </summary>
    public class InstallManager
    {
        static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Each window field stays null until its Launch method first creates it; later calls reuse
        /// the same window.
        /// </summary>
        AIOInstallManagerEntry entryUI;
        AIOInstallManagerMain mainUI;
        AIOInstallManagerRestart restartUI;
        AIOInstallManagerFinish finishUI;
        AIOInstallManagerError errorUI;
        /// <summary>
        /// Full path of the manifest, set by PreInstall; downloadFolder is the folder that holds it
        /// and the downloaded packages.
        /// </summary>
        string manifestName;
        string downloadFolder;
        /// <summary>
        /// manifestList is loaded from the manifest, possibly with the uninstall item appended;
        /// installList is the install work AIOUpdates builds from it.
        /// </summary>
        UpdaterWorkList manifestList;
        AIOUpdates installList;
        /// <summary>
        /// Set by launchAdminProcess inside ProcessInstall; when true, no item is installed.
        /// </summary>
        bool userDeclinedUAC;
        /// <summary>
        /// Elevated copy of this executable, started by launchAdminProcess and killed in
        /// ProcessInstall's finally block.
        /// </summary>
        Process adminSubProcess;
        /// <summary>
        /// Turns true once any successfully installed item needs a reboot, and then turns a Success
        /// result into SuccessRestart.
        /// </summary>
        bool restartRequired;
        /// <summary>
        /// Last-write time of the manifest as formatted by PreInstall; it is written to the
        /// registry on either success status.
        /// </summary>
        string creationDate;
        /// <summary>
        /// deviceNames holds the manifest item names other than the credential and setting items;
        /// devicePids holds the lines of the device file, joined with commas for the registry.
        /// </summary>
        List<string> deviceNames = new List<string>();
        List<string> devicePids = new List<string>();
        /// <summary>
        /// Last status passed to LunchFinishWindow, exposed through CompeletionStatus.
        /// </summary>
        AIOInstallCompeletionStatus compeletionStatus;

        public  InstallManager(bool createWindow)
        {
            Initialize(createWindow);
        }

        /// <summary>
        /// A failure to create the window is only logged, so entryUI stays null and EntryWindow
        /// returns null.
        /// </summary>
        private void Initialize(bool createWindow)
        {
            _logger.Debug("{0} : is starting; createWindow", MethodBase.GetCurrentMethod().Name);

            if (createWindow)
            {
                try	
                {
                    entryUI = new AIOInstallManagerEntry(this);
                }
	            catch (System.Exception ex)
                { 	        
                    _logger.Debug("{0}: Could not instantiate an InstallManager window: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                }
            }

        }

        public AIOInstallManagerEntry EntryWindow
        {
            get
            {
                return entryUI;
            }
        }

        public AIOInstallManagerMain MainWindow
        {
            get
            {
                return mainUI;
            }
        }

        public AIOInstallManagerRestart RestartWindow
        {
            get
            {
                return restartUI;
            }
        }

        public AIOInstallCompeletionStatus CompeletionStatus
        {
            get
            {
                return compeletionStatus;
            }
        }

        public string CreationDate
        {
            get
            {
                return creationDate;
            }
        }

        private void Form_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Checks the OS version first; on an older system the install form is never opened and the
        /// error window is shown with UnsupportedOS.
        /// </summary>
        public void ProceedInstall()
        {
            if (Is7OrGreater())
            {
                LaunchInstallForm();
            }
            else
            {
                LunchFinishWindow(AIOInstallCompeletionStatus.UnsupportedOS);
            }
        }

        public void LaunchInstallForm()
        {
            if (mainUI == null)
            {
                mainUI = new AIOInstallManagerMain(this);
            }
            mainUI.Show();
        }

        /// <summary>
        /// Stores the status, then picks the window. Error and UnsupportedOS share the error
        /// window. Both success cases write registry values before their window is shown and build
        /// the update list after it. declinedUAC ends the process with exit code 0, so the break
        /// after it is not reached. Any other value only updates compeletionStatus.
        /// </summary>
        public void LunchFinishWindow(AIOInstallCompeletionStatus installCompeletionStatus)
        {
            compeletionStatus = installCompeletionStatus;

            switch (installCompeletionStatus)
            {
                case AIOInstallCompeletionStatus.Error:
                case AIOInstallCompeletionStatus.UnsupportedOS:
                    LaunchErrorForm();
                    break;

                case AIOInstallCompeletionStatus.Success:
                    SetCreationDayInReg();
                    LaunchFinishForm();
                    CreateUpdateXMLFiles();
                    break;

                case AIOInstallCompeletionStatus.SuccessRestart:
                    SetCreationDayInReg();
                    LaunchRestartForm();
                    CreateUpdateXMLFiles();
                    break;

                case AIOInstallCompeletionStatus.declinedUAC:
                    _logger.Debug("{0}: Exiting application, user declined UAC", MethodBase.GetCurrentMethod().Name);
                    Application.Exit();
                    Environment.Exit(0);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Joins devicePids with commas, so lines "A" and "B" give "A,B", then writes that value
        /// and creationDate as strings under the local-machine key. Empty values are skipped. A
        /// failed write is logged and not rethrown, so the finish window still opens.
        /// </summary>
        private void SetCreationDayInReg()
        {
            string devicePidsValue = string.Empty;
            for (int i = 0; i < devicePids.Count; i++)
            {
                if (i > 0)
                {
                    devicePidsValue += ",";
                }
                devicePidsValue += devicePids[i];
            }
            try
            {
                // creationDate stays empty when PreInstall did not reach the point where it reads
                // the manifest time.
                if (!string.IsNullOrEmpty(creationDate))
                {
                    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Ixtelin\Synapse\TournamentInstaller", "CreationDay", CreationDate, RegistryValueKind.String);
                }

                if (!string.IsNullOrEmpty(devicePidsValue))
                {
                    Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Ixtelin\Synapse\TournamentInstaller", "DevicePids", devicePidsValue, RegistryValueKind.String);
                }
            }
            catch (System.Exception ex)
            {
                _logger.Debug("{0}: Could not set the creation day in registry. EX {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
        }

        public void LaunchRestartForm()
        {
            if (restartUI == null)
            {
                restartUI = new AIOInstallManagerRestart(this);
            }
            restartUI.Show();
        }

        public void LaunchFinishForm()
        {
            if (finishUI == null)
            {
                finishUI = new AIOInstallManagerFinish(this);
            }
            finishUI.Show();
        }

        public void LaunchErrorForm()
        {
            if (errorUI == null)
            {
                errorUI = new AIOInstallManagerError(this);
            }
            errorUI.Show();
        }

        /// <summary>
        /// These progress and visibility helpers do nothing until LaunchInstallForm has created
        /// mainUI, so calls made before that are dropped.
        /// </summary>
        public void SetInstallationProgress(int percentage)
        {
            if (mainUI != null)
            {
                mainUI.SetInstallationProgress(percentage);
            }
        }

        public void ShowMainWindow()
        {
            if (mainUI != null)
            {
                mainUI.ShowWindow();
            }
        }

        public void HideMainWindow()
        {
            if (mainUI != null)
            {
                mainUI.HideWindow();
            }
        }

        /// <summary>
        /// Returns false, without throwing, when the executable is not under the expected folder,
        /// the manifest is missing or cannot be loaded, or any step throws. When it returns true,
        /// downloadFolder, manifestList, installList and creationDate are all set for
        /// ProcessInstall.
        /// </summary>
        public bool PreInstall()
        {
            string exeName = Util.GetProcessExeName();
            int index = exeName.IndexOf(MainStorage.AIOExecuteFolderName);
            if (index == -1)
            {
                return false;
            }
            // Steps back over the separator in front of the folder name, so baseFolder ends at the
            // parent folder. For C:\base\exec\app.exe with folder name exec, IndexOf gives 8, this
            // makes 7, and Substring yields C:\base. If the name sits at index 0 the index becomes
            // -1 and Substring throws, which the outer catch turns into false.
            index--;

            try
            {
                var baseFolder = exeName.Substring(0, index);
                downloadFolder = Path.Combine(baseFolder, MainStorage.AIODownloadFolderName);
                manifestName = Path.Combine(baseFolder, MainStorage.AIODownloadFolderName, MainStorage.AIOManifestName);
                _logger.Debug("{0}: baseFolder = {1}", MethodBase.GetCurrentMethod().Name, baseFolder);

                if (!File.Exists(manifestName))
                {
                    _logger.Debug("{0}: Manifest file does not exist.", MethodBase.GetCurrentMethod().Name);
                    return false;
                }

                // The device file is optional; each line becomes one id, and blank or repeated
                // lines are kept as they are.
                var deviceFile = Path.Combine(baseFolder, MainStorage.AIODownloadFolderName, MainStorage.AIODeviceNames);
                if (File.Exists(deviceFile))
                {
                    devicePids.AddRange(File.ReadLines(deviceFile));
                }

                // Cast manifestList to its actual type to get its full information
                manifestList = UpdaterWorkList.LoadFromFile(typeof(UpdaterWorkList), manifestName) as UpdaterWorkList;
                if (manifestList == null)
                {
                    _logger.Debug("{0}: Load manifest failed.", MethodBase.GetCurrentMethod().Name);
                    return false;
                }

                // Get device names
                foreach (var workItem in manifestList.WorkList)
                {
                    if ((string.Compare(workItem.UpdateItem.Name, MainStorage.AIOCredentialName, true) != 0) &&
                        (string.Compare(workItem.UpdateItem.Name, MainStorage.AIOSettingName, true) != 0))
                    {
                        deviceNames.Add(workItem.UpdateItem.Name);
                    }
                }

                // Check last write time, record it as the build creation time
                DateTime lastWriteTime = File.GetLastWriteTime(manifestName);
                // The format is hour:minute month/day/year with no zero padding, so five past nine
                // shows as 9:5. The numbers come from the local last-write time of the manifest.
                creationDate = String.Format("{0}:{1} {2}/{3}/{4}", lastWriteTime.Hour, lastWriteTime.Minute, lastWriteTime.Month, lastWriteTime.Day, lastWriteTime.Year);

                // Collect uninstall synapse item
                string sSynapseFw = Path.Combine(Singleton<MainStorage>.Instance.GetProjectInstallationFolder(Storage_Project.SYNAPSE), "RzSynapse.exe");
                // The uninstall step is added only when the framework executable exists in the
                // project install folder. It is appended to manifestList before installList is
                // built from it, so it becomes part of the install work.
                if (File.Exists(sSynapseFw))
                {
                    UpdaterWorkItem synapseUninstallItem = GetSynapseUninstallItem();
                    manifestList.Add(synapseUninstallItem);
                }

                // Get installlist
                installList = new AIOUpdates(manifestList, baseFolder, null);

                // Kill parent process
                Process parentProcess = null;
                string parentProcessName = null;
                int parentPID = 0;
                // A failed parent lookup is only logged; a null parent skips the kill in the
                // finally block.
                try
                {
                    parentProcess = ParentProcess.GetParentProcess();
                    if (parentProcess != null)
                    {
                        parentPID = parentProcess.Id;
                        parentProcessName = parentProcess.ProcessName;
                        _logger.Debug("{0}:  parentPID={1}, processName={2}", MethodBase.GetCurrentMethod().Name, parentPID, parentProcessName);
                    }
                }
                catch (System.Exception ex)
                {
                    _logger.Debug("{0}: Exception occured {1}", MethodBase.GetCurrentMethod().Name, ex);
                }
                finally
                {
                    // The parent is killed unless its name is explorer, ignoring case. When the
                    // parent was found but its name could not be read, it is killed anyway. An
                    // exception from Kill here escapes to the outer catch, and PreInstall then
                    // returns false.
                    if (parentProcess != null)
                    {
                        if (parentProcessName == null)
                        {
                            parentProcess.Kill();
                            _logger.Debug("{0}:  parentPID={1}, is killed.", MethodBase.GetCurrentMethod().Name, parentPID);
                        }
                        else if (String.Compare(parentProcessName, "explorer", true) != 0)
                        {
                            parentProcess.Kill();
                            _logger.Debug("{0}:  parentPID={1}, processName = {2}, is killed.", MethodBase.GetCurrentMethod().Name, parentPID, parentProcessName);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                _logger.Debug("{0}: Exception occured {1}", MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }
            return true;
        }

        public List <string> DeviceNames
        {
            get
            {
                return deviceNames;
            }
        }

        /// <summary>
        /// Must follow a successful PreInstall, because installList is used directly; an exception
        /// anywhere is caught and reported as Error. Returns Success, SuccessRestart, Error or
        /// declinedUAC, and the finally block stops the admin sub-process on every path.
        /// </summary>
        public AIOInstallCompeletionStatus ProcessInstall()
        {
            AIOInstallCompeletionStatus installCompeletionStatus = AIOInstallCompeletionStatus.Success;
            string synapseFolder = Singleton<MainStorage>.Instance.GetProjectInstallationFolder(Storage_Project.SYNAPSE);
            // The driver folder is derived by replacing one name segment in the install path. Both
            // folders are watched after the uninstall step to tell when removal has finished.
            string driverFolder = synapseFolder.Replace("Synapse", "Ixtelin_Common_Driver");
            _logger.Debug("{0}: strSynapseFolder={1}, strDriverFolder={2}", MethodBase.GetCurrentMethod().Name, synapseFolder, driverFolder);
            try
            {
                if (installList.Items.Count > 0)
                {
                    // Set the install progress state to zero
                    SetInstallationProgress(0);
                    userDeclinedUAC = false;

                    // When the list needs admin rights and this process lacks them, an elevated
                    // copy is started, and the 500 ms pause gives it time to start before any item
                    // runs.
                    if (installList.AdminRequired)
                    {
                        if (!Utilities.IsAnAdministrator())
                        {
                            launchAdminProcess(out userDeclinedUAC);
                            // Let the Applications get started first.
                            Thread.Sleep(500);
                        }
                    }
                    if (!userDeclinedUAC)
                    {
                        // Go through list of items and install
                        foreach (var item in installList.Items)
                        {
                            // Update the running progress to half of this package.
                            long size = item.WorkItem.UpdateItem.FileSize;
                            // Each item's FileSize is its progress weight: half is added before
                            // the install and half after. For the uninstall item's 18000000 that
                            // is 9000000 on each side; an odd size such as 5 adds 2 and 2 because
                            // of integer division.
                            installList.RunningCount += size / 2;
                            _logger.Debug("{0}: Set install progress percentage {1} before item name {2}", MethodBase.GetCurrentMethod().Name, installList.RunningPercent, item.WorkItem.UpdateItem.DisplayName);
                            SetInstallationProgress(installList.RunningPercent);
                            ShowMainWindow();

                            // Install the item.
                            var result = InstallComponent(item.WorkItem.UpdateItem);

                            // Update the running progress to 1 package completed.
                            installList.RunningCount += size / 2;
                            _logger.Debug("{0}: Set install progress percentage {1}  before item name {2}", MethodBase.GetCurrentMethod().Name, installList.RunningPercent, item.WorkItem.UpdateItem.DisplayName);
                            SetInstallationProgress(installList.RunningPercent);
                            ShowMainWindow();

                            // The first failed item sets Error and breaks out of the loop. Later
                            // items are not attempted, the failed item is not passed to
                            // CompleteItem, and InstallationCompleted still runs after the loop.
                            if (result)
                            {
                                item.WorkItem.UpdateResult = UpdaterWorkResult.WR_Installed;
                                item.WorkItem.UpdateAction = UpdaterWorkAction.WA_DoNothing;
                                // The OR keeps the flag set once any item has needed a reboot.
                                restartRequired = restartRequired || item.WorkItem.UpdateItem.RebootRequired;
                                _logger.Debug("{0}, Installation successful for item {1}", MethodBase.GetCurrentMethod().Name, item.WorkItem.UpdateItem.Name);
                            }
                            else
                            {
                                item.WorkItem.UpdateResult = UpdaterWorkResult.WR_Failed;
                                installCompeletionStatus = AIOInstallCompeletionStatus.Error;
                                _logger.Debug("{0}, Installation failed for item {1}", MethodBase.GetCurrentMethod().Name, item.WorkItem.UpdateItem.Name);
                                break;
                            }

                            Thread.Sleep(100);
                            // After the uninstall step there are two waits. The first polls WMI
                            // every 200 ms until no MsiExec process with the uninstall arguments
                            // remains, and it has no upper bound. The second then waits for both
                            // folders to disappear.
                            if (string.Compare(item.WorkItem.UpdateItem.Name, "UninstallSynapseFramework", true) == 0)
                            {
                                _logger.Debug("{0}, Waiting for the completion of uninstallation of synapse", MethodBase.GetCurrentMethod().Name);
                                bool run = true;
                                while (run)
                                {
                                    bool bMsiExe = false;
                                    // Wait for MsiExec.exe to complete checking
                                    ManagementClass cls = new ManagementClass("Win32_Process");
                                    foreach (ManagementObject instance in cls.GetInstances())
                                    {
                                        var name = instance["Name"] as string;
                                        var cmdLine = instance["CommandLine"] as string;
                                        // The command line, which starts with the exe path, must
                                        // end with the uninstall arguments, ignoring case, so an
                                        // MsiExec run for any other product does not hold this loop.
                                        if ((!string.IsNullOrEmpty(name)) &&
                                            (!string.IsNullOrEmpty(cmdLine)) &&
                                            (string.Compare(name, "MsiExec.exe", true) == 0) &&
                                            cmdLine.EndsWith("/quiet /x {0D78BEE2-F8FF-4498-AF1A-3FF81CED8AC6}", StringComparison.OrdinalIgnoreCase))
                                        {
                                            bMsiExe = true;
                                            _logger.Debug("{0}, MsiExec.exe is still running", MethodBase.GetCurrentMethod().Name);
                                            break;
                                        }
                                    }
                                    if (bMsiExe)
                                    {
                                        Thread.Sleep(200);
                                    }
                                    else
                                    {
                                        // Wait for uninstall process to complete.
                                        for (int i = 0; ((Directory.Exists(synapseFolder) || Directory.Exists(driverFolder)) && (i < 21000)); i += 200)
                                        {
                                            _logger.Debug("{0}, MsiExec.exe is finished, but uninstallation had not finished yet. waiting for compeletion.", MethodBase.GetCurrentMethod().Name);
                                            Thread.Sleep(200);
                                        }
                                        run = false;
                                    }
                                }
                            }

                            installList.CompleteItem(item.WorkItem);
                        }

                        // Handle restart needed within the install list.
                        if ((restartRequired) && installCompeletionStatus == AIOInstallCompeletionStatus.Success)
                        {
                            installCompeletionStatus = AIOInstallCompeletionStatus.SuccessRestart;
                        }

                        // Finalize install list
                        installList.InstallationCompleted();
                    }
                    else
                    {
                        installCompeletionStatus = AIOInstallCompeletionStatus.declinedUAC;
                    }
                    // The progress only gets to 100% when nothing went wrong.
                    if (installCompeletionStatus != AIOInstallCompeletionStatus.Error)
                    {
                        SetInstallationProgress(100);
                        ShowMainWindow();
                    }
                }
                else
                {
                    // An empty install list counts as Success and still finalizes the list.
                    _logger.Debug("{0}: ToDoList is empty", MethodBase.GetCurrentMethod().Name);
                    // Update the progress to 100 percent. we've finished, haven't we.
                    SetInstallationProgress(100);
                    ShowMainWindow();

                    // Finalize install list
                    installList.InstallationCompleted();
                }
            }
            catch (Exception ex)
            {
                installCompeletionStatus = AIOInstallCompeletionStatus.Error;
                _logger.Debug("{0}: Exception occured {1}", MethodBase.GetCurrentMethod().Name, ex);
            }
            finally
            {
                // Stops the elevated copy whether the run succeeded, failed or threw, then clears
                // the field.
                if( adminSubProcess != null)
                {
                    adminSubProcess.Kill();
                    adminSubProcess = null;
                }
            }
            return installCompeletionStatus;
        }

        /// <summary>
        /// Dispatches on InstallerType. Compressed handles zip archives only, Executable runs the
        /// installer from downloadFolder, and any other type is counted as success without action.
        /// Exceptions are logged and give false, and the main window is shown again afterwards.
        /// </summary>
        private bool InstallComponent(IxtelinUpdate itemUpdate)
        {
            bool result = false;
            try
            {
                switch(itemUpdate.InstallerType)
                {
                    case "Compressed":
                        try
                        {
                            if (itemUpdate.CompressedType.ToLower(CultureInfo.InvariantCulture).Equals("zip"))
                            {
                                // When both the extract path and the launch app are blank, nothing
                                // is done and the item succeeds.
                                if ((itemUpdate.CompressedExtractPath != "") || (itemUpdate.CompressedLaunchApp != ""))
                                {
                                    object _lockObj = new object();
                                    // The archive is looked up in downloadFolder by file name
                                    // alone; any directory part of FileName is ignored.
                                    string srcPath = Path.Combine(downloadFolder, System.IO.Path.GetFileName(itemUpdate.FileName));
                                    string dstPath = null;

                                    // The credential and setting extract paths act as markers and
                                    // map to per-user account folders with one name segment
                                    // replaced. Any other value is expanded as a path with
                                    // variables.
                                    if (string.Compare(itemUpdate.CompressedExtractPath, MainStorage.AIOCredentialExtractPath, true) == 0)
                                    {
                                        dstPath = Singleton<MainStorage>.Instance.WindowsUserFolder("Accounts");
                                        dstPath = dstPath.Replace("Esport", "Synapse");
                                    }
                                    else if (string.Compare(itemUpdate.CompressedExtractPath, MainStorage.AIOSettingExtractPath, true) == 0)
                                    {
                                        dstPath = Singleton<MainStorage>.Instance.AccountManager._homeFolderUserAccounts;
                                        dstPath = dstPath.Replace("Esport", "Synapse");
                                    }
                                    else
                                    {
                                        dstPath = ExpandPath(itemUpdate.CompressedExtractPath);
                                    }

                                    // An empty resolved path falls back to a fixed folder under
                                    // the temp directory.
                                    if ("" == dstPath)
                                    {
                                        dstPath = Path.Combine(Path.GetTempPath(), "RzUpdater", "CompressionExtraction");
                                    }

                                    // The destination is deleted first, so no files from an
                                    // earlier extraction remain. Delete and create failures are
                                    // only logged, and extraction is still attempted.
                                    if (System.IO.Directory.Exists(dstPath))
                                    {
                                        _logger.Debug("{0}: Destination path [{1}] exists, deleting it for a clean extraction", MethodBase.GetCurrentMethod().Name, dstPath);
                                        try
                                        {
                                            System.IO.Directory.Delete(dstPath, true);
                                            _logger.Debug("{0}: [{1}] was deleted successfully", MethodBase.GetCurrentMethod().Name, dstPath);
                                        }
                                        catch (Exception dex)
                                        {
                                            _logger.Debug("{0}: Failed to delete [{1}]; [{2}]", MethodBase.GetCurrentMethod().Name, dstPath, dex.ToString());
                                        }
                                    }
                                    try
                                    {
                                        _logger.Debug("{0}: Creating destination path [{1}]", MethodBase.GetCurrentMethod().Name, dstPath);
                                        System.IO.Directory.CreateDirectory(dstPath);
                                        _logger.Debug("{0}: A new copy of [{1}] was created successfully", MethodBase.GetCurrentMethod().Name, dstPath);
                                    }
                                    catch (Exception dex)
                                    {
                                        _logger.Debug("{0}: Failed to create [{1}]; [{2}]", MethodBase.GetCurrentMethod().Name, dstPath, dex.ToString());
                                    }

                                    _logger.Debug("{0}: Unzip from srcPath: [{1}] to dstPath: [{2}]", MethodBase.GetCurrentMethod().Name, srcPath, dstPath);
                                    bool success = false;
                                    lock (_lockObj)
                                    {

                                        try
                                        {
                                            _logger.Debug("{0}: Reading [{1}]", MethodBase.GetCurrentMethod().Name, srcPath);
                                            using (ZipFile zipFile = ZipFile.Read(srcPath))
                                            {
                                                _logger.Debug("{0}: Extracting to [{1}]", MethodBase.GetCurrentMethod().Name, dstPath);
                                                // Files that already exist in the destination are
                                                // overwritten without a prompt.
                                                zipFile.ExtractAll(dstPath, ExtractExistingFileAction.OverwriteSilently);
                                            }
                                            _logger.Debug("{0}: Extraction completed successfully", MethodBase.GetCurrentMethod().Name);

                                            success = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            _logger.Debug("{0}: Failed to extract file: {1}", MethodBase.GetCurrentMethod().Name, ex);
                                        }
                                    }

                                    if (success)
                                    {
                                        // When a launch app is named, FileName and
                                        // InstallerArguments are overwritten on the item itself
                                        // with the extracted app path and its own arguments.
                                        // LaunchApp is called with its default, so it runs that
                                        // path as given.
                                        if (itemUpdate.CompressedLaunchApp != "")
                                        {
                                            _logger.Debug("{0}: Found app to launch in compressed file: [{1}]", MethodBase.GetCurrentMethod().Name, itemUpdate.CompressedLaunchApp);
                                            itemUpdate.FileName = Path.Combine(dstPath, itemUpdate.CompressedLaunchApp);
                                            _logger.Debug("{0}: itemUpdate.FileName: [{1}]", MethodBase.GetCurrentMethod().Name, itemUpdate.FileName);
                                            itemUpdate.InstallerArguments = itemUpdate.CompressedLaunchAppArguments;
                                            result = LaunchApp(itemUpdate);
                                        }
                                        else
                                        {
                                            result = true;
                                            _logger.Debug("{0}: No app to launch. Compressed file extracted to: [{1}]", MethodBase.GetCurrentMethod().Name, itemUpdate.CompressedExtractPath);
                                        }
                                    }
                                    else
                                    {
                                        result = false;
                                        _logger.Debug("{0}: Failed to decompress [{1}] to [{2}]",MethodBase.GetCurrentMethod().Name, srcPath, dstPath);
                                    }
                                }
                                else
                                {
                                    result = true;
                                    _logger.Debug("{0}: No action requested: CompressedExtractPath and CompressedLaunchApp are blank", MethodBase.GetCurrentMethod().Name);
                                }
                            }
                            else
                            {
                                // An unsupported compression type leaves result false, so the item
                                // fails.
                                _logger.Debug("{0}: Compression type [{1}] is not supported", MethodBase.GetCurrentMethod().Name, itemUpdate.CompressedType);
                            }
                        }
                        catch(Exception ex)
                        {
                            _logger.Debug("{0}: {1}",MethodBase.GetCurrentMethod().Name, ex);
                        }
                        break;

                    case "Executable":
                        // Configurator executables with no arguments get /S. The synthetic
                        // uninstall item already has arguments, so it keeps them.
                        if ((itemUpdate.InstallerArguments == "") && (itemUpdate.ModuleType == "Configurator"))
                        {
                            itemUpdate.InstallerArguments = "/S";
                        }

                        // Passing false makes LaunchApp resolve the installer inside
                        // downloadFolder.
                        result = LaunchApp(itemUpdate, false);
                        break;

                    default:
                        _logger.Debug("{0}: Update Manager does not handle install type: {1} at this time.", MethodBase.GetCurrentMethod().Name, itemUpdate.InstallerType);
                        // Unknown installer types are logged and reported as success, so they
                        // never stop the install.
                        result = true;
                        break;
                }
            }
            catch(Exception ex)
            {
                _logger.Debug("{0}: {1} -- {2}", MethodBase.GetCurrentMethod().Name, "Update/Install failed", ex);
            }
            finally
            {
                ShowMainWindow();
            }
            return result;
        }

        /// <summary>
        /// Runs one installer and judges it by its exit code: 0 or the reboot code means success,
        /// and any other code or a null process means failure. With bUseDefault true, FileName is
        /// run as given. With false, its file name is taken into downloadFolder, except for the
        /// uninstall item, whose full path points at the system MsiExec.
        /// </summary>
        private bool LaunchApp(IxtelinUpdate itemUpdate, bool bUseDefault = true)
        {
            bool result = false;

            try
            {
                // Determine the exit code that will require a reboot.
                int iRebootCode = 45063;
                if (!getRebootCode(itemUpdate.InstallerRebootExitCode, out iRebootCode))
                {
                    // Couldn't get the exit code, fall back to the restart exit code resource.
                    if (!getRebootCode(global::Ixtelin.AIOInstallManager.Properties.Resources.kRestartExitCode, out iRebootCode))
                    {
                        // If the kRestartExitCode cant be parsed, use the hard coded value.
                        iRebootCode = 45063;
                    }
                }

                string appPath;
                if (bUseDefault)
                {
                    appPath = itemUpdate.FileName;
                }
                else
                {
                    appPath = Path.Combine(downloadFolder, System.IO.Path.GetFileName(itemUpdate.FileName));
                    if (string.Compare(itemUpdate.Name, "UninstallSynapseFramework", true) == 0)
                    {
                        appPath = itemUpdate.FileName;
                    }
                }

                _logger.Debug("{0}: Install app: {1}", MethodBase.GetCurrentMethod().Name, appPath);
                _logger.Debug("{0}: Install args: {1}", MethodBase.GetCurrentMethod().Name, itemUpdate.InstallerArguments);

                _logger.Debug("{0}: HideUpdateManager: {1}; ", MethodBase.GetCurrentMethod().Name, itemUpdate.HideUpdateManager);

                // The installer runs with its own folder as the working directory.
                string strWorkingDir = new FileInfo(appPath).Directory.FullName;

                // Launch App
                RzProcess process = Utilities.LaunchApp(appPath, itemUpdate.InstallerArguments, strWorkingDir, itemUpdate.AdminPrivilegeRequired, true);
                // Check output value
                if (process != null)
                {
                    _logger.Debug("{0}: Returned from [{1}] with exit code: {2}; ", MethodBase.GetCurrentMethod().Name, appPath, process.ExitCode);

                    // Check Exit Code
                    result = ((process.ExitCode == 0) || (process.ExitCode == iRebootCode));
                }
                else
                {
                    _logger.Debug("{0}: null Returned from [{1}], installation failed.", MethodBase.GetCurrentMethod().Name, appPath);
                }

                // result can be true only when process was not null, so ExitCode here is the value
                // already checked above.
                if (result == true)
                {
                    if ((process.ExitCode == iRebootCode))
                    {
                        _logger.Debug("{0}: Reboot triggered via exit code.", MethodBase.GetCurrentMethod().Name);
                        itemUpdate.RebootRequired = true;
                    }
                    else if ("Synapse.ini" == itemUpdate.InstallerRebootExitCode)
                    {
                        itemUpdate.RebootRequired = GetPrivateProfile.SynapseGetReboot();
                        _logger.Debug("{0}: Reboot flag read from file: ({1}).", MethodBase.GetCurrentMethod().Name, itemUpdate.RebootRequired);
                    }
                    else
                    {
                        _logger.Debug("{0}: Reboot required: {1}", MethodBase.GetCurrentMethod().Name, itemUpdate.RebootRequired);
                    }
                }
                else
                {
                    _logger.Debug("{0}: installation failed for {1}.", MethodBase.GetCurrentMethod().Name, appPath);
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("{0}: Failed. {1}", MethodBase.GetCurrentMethod().Name, ex);
            }

            return result;
        }

        /// <summary>
        /// A 0x prefix, in either case, parses the rest as hex, so "0x10" gives 16. Anything else
        /// is parsed as a plain number with the current culture, so "10" gives 10. Returns false
        /// when the text does not parse.
        /// </summary>
        private bool getRebootCode(string code, out int rebootExitCode)
        {
            if (code.ToLower().StartsWith("0x"))
            {
                return int.TryParse(code.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out rebootExitCode);
            }
            else
            {
                return int.TryParse(code, System.Globalization.NumberStyles.Number, null, out rebootExitCode);
            }
        }

        /// <summary>
        /// Starts this same executable with -admin and the pipe name plus -project and the current
        /// project. A decline is assumed when no process object comes back, when the process has
        /// already exited at the moment of the check, or when Start throws any exception.
        /// </summary>
        private void launchAdminProcess(out bool declinedUAC)
        {
            declinedUAC = false;
            try
            {
                string adminParams = "-admin " + Utilities.RUMNamedPipeName;
                adminParams += " -project " + Singleton<MainStorage>.Instance.Project.ToString();

                ProcessStartInfo startInfo = Utilities.MakeProcessStartInfo(Util.GetProcessExeName(), adminParams, "", true);

                adminSubProcess = Process.Start(startInfo);
                if (adminSubProcess == null)
                {
                    declinedUAC = true;
                }
                else
                {
                    declinedUAC = adminSubProcess.HasExited;
                }
                
                _logger.Debug("Admin launch = {0}, args={1}", (declinedUAC) ? " *** DECLINED UAC ***" : "OK", adminParams);
            }
            catch (Win32Exception winEx)
            {
                _logger.Error(winEx, "{0}::Admin launch failed", MethodBase.GetCurrentMethod().Name);
                declinedUAC = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "{0}::Admin launch failed OTHER", MethodBase.GetCurrentMethod().Name);
                declinedUAC = true;
            }
        }

        /// <summary>
        /// Returns the input unchanged if expanding the variables throws.
        /// </summary>
        private string ExpandPath(string inPath)
        {
            string retVal = inPath;
            try
            {
                retVal = SpecialFolder.ExpandVariables(inPath);
                _logger.Debug("{0}: {1} expanded to {2}", MethodBase.GetCurrentMethod().Name, inPath, retVal);
            }
            catch (System.Exception ex)
            {
                _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex);
            }
            return retVal;
        }

        /// <summary>
        /// Builds a synthetic item that runs the system MsiExec to quietly remove one product, as
        /// an Executable Configurator that needs admin rights. FileSize only weights progress. The
        /// Name string is matched in ProcessInstall, LaunchApp and CreateUpdateXMLFiles.
        /// </summary>
        private UpdaterWorkItem GetSynapseUninstallItem()
        {
            IxtelinUpdate itemUpdate = new IxtelinUpdate();
            itemUpdate.Name = "UninstallSynapseFramework";
            itemUpdate.FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "MsiExec.exe");
            itemUpdate.FileSize = 18000000;
            itemUpdate.InstallerArguments = "/quiet /x {0D78BEE2-F8FF-4498-AF1A-3FF81CED8AC6}";
            itemUpdate.InstallerType = "Executable";
            itemUpdate.ModuleType = "Configurator";
            itemUpdate.Version = "1.0.0.28";
            itemUpdate.InstallationPriority = 0;
            itemUpdate.AdminPrivilegeRequired = true;

            return new UpdaterWorkItem(itemUpdate, UpdaterWorkAction.WA_Uninstall);
        }

        /// <summary>
        /// Passes for version 6.1 or later, so 6.0 fails while 6.1 and 10.0 pass.
        /// </summary>
        private bool Is7OrGreater()
        {
            bool result = false;
            OperatingSystem osinfo = Environment.OSVersion;
            if ((osinfo.Version.Major > 6) || ((osinfo.Version.Major == 6) && (osinfo.Version.Minor >= 1)))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Builds a new update list from installList.masterWorkList, leaving out the credential,
        /// setting and uninstall items. It is marked successful with zero counts, carries over the
        /// manifest's last server check, and names the installed framework executable with -launch
        /// as the caller to reload.
        /// </summary>
        private void CreateUpdateXMLFiles()
        {
            UpdaterWorkList updateList = new UpdaterWorkList();
            updateList.CallerToReload = Path.Combine(Singleton<MainStorage>.Instance.GetProjectInstallationFolder(Storage_Project.SYNAPSE), "RzSynapse.exe");
            updateList.CallerToReloadArguments = new List<string>();
            updateList.CallerToReloadArguments.Add("-launch");

            updateList.UpdateResult = UpdaterOverallResult.UR_Success;
            updateList.UpdatesCompleted = 0;
            updateList.UpdatesRequired = 0;
            updateList.LastServerCheckIPAddress = manifestList.LastServerCheckIPAddress;
            updateList.LastServerCheckTime = manifestList.LastServerCheckTime;
            updateList.WorkList = new List<UpdaterWorkItem>();
            // Add the installed items to the current update list.
            foreach (var item in installList.masterWorkList.WorkList)
            {
                if (string.Compare(item.UpdateItem.Name, MainStorage.AIOCredentialName, true) != 0 &&
                    string.Compare(item.UpdateItem.Name, MainStorage.AIOSettingName, true) != 0 &&
                    string.Compare(item.UpdateItem.Name, "UninstallSynapseFramework", true) != 0)
                {
                    updateList.WorkList.Add(item);
                }
            }

            // Current and Previous both point to the same list object.
            UpdaterWorkList.Current = updateList;
            UpdaterWorkList.Previous = updateList;
        }
    }
}
