/*
 * Runs the built Setup.exe against prepared bundles. Each test writes packages and a manifest into
 * Download, starts the program and answers its windows with Return or Escape. It then checks the
 * output, files, registry values and processes left behind. Each test makes and disposes its own
 * Bundle and shares no state with the others.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ixtelin.RzCommon;
using Microsoft.Win32;
using Xunit;

namespace Ixtelin.AIOInstallManager.Tests
{
    /// <summary>
    /// Setup.exe run from a bundle as a user runs it.
    /// </summary>
    public class SetupTests
    {
        /// <summary>
        /// Builds a package of InstallerType Executable with the given priority. The Mouse test
        /// shows the installer starting FileName with Download as the working directory.
        /// </summary>
        static IxtelinUpdate Executable(string name, string fileName, int priority)
        {
            IxtelinUpdate package = new IxtelinUpdate();
            package.Name = name;
            package.FileName = fileName;
            package.FileSize = 1000;
            package.InstallerType = "Executable";
            package.InstallationPriority = priority;
            return package;
        }

        [Fact]
        public void EntryWindowOpensAndLaterEndsTheProgram()
        {
            using (Bundle bundle = new Bundle())
            {
                // A copy of sleep named RzSynapseTest gives a running process whose name begins
                // with RzSynapse. The program is expected to end it within ten seconds of showing
                // its window.
                string synapseCopy = Path.Combine(bundle.Folder, "RzSynapseTest");
                File.Copy("/bin/sleep", synapseCopy);
                Bundle.Run("chmod", "+x " + synapseCopy);
                Process synapse = Process.Start(synapseCopy, "60");

                // -unknown is logged but not fatal: the run still exits with 0. The log lands
                // under the Esport folder that ProjectNameString names.
                bundle.Start("-project ESPORT -unknown");
                bundle.WaitForWindow("Synapse installer has been downloaded");
                Assert.True(synapse.WaitForExit(10000), "RzSynapse* was not killed");
                bundle.Press("Escape");
                bundle.WaitForExit();

                Assert.Equal(0, bundle.ExitCode);
                Assert.Contains("Unrecognized command line argument: [-unknown]", bundle.Output);
                Assert.True(File.Exists(Path.Combine(bundle.ApplicationData, "Ixtelin/Esport/Logs/AIOInstallManager.log")));
            }
        }

        [Fact]
        public void BadStartArgumentsEndTheStartWithoutAWindow()
        {
            using (Bundle bundle = new Bundle())
            {
                // An unknown project name is expected to fail the launch before any window opens.
                bundle.Start("-project Bogus");
                bundle.WaitForExit();
                Assert.Contains("Failed to launch", bundle.Output);
                Assert.False(bundle.AnyWindow("Ixtelin"));
            }
            using (Bundle bundle = new Bundle())
            {
                // An empty name follows -admin; the test expects exit code 254 and no window.
                bundle.Start("-admin '' -project ESPORT");
                bundle.WaitForExit();
                Assert.Equal(254, bundle.ExitCode);
                Assert.False(bundle.AnyWindow("Ixtelin"));
            }
        }

        [Fact]
        public void InstallRunsThePackagesAndShowsTheFinishWindow()
        {
            using (Bundle bundle = new Bundle())
            {
                // %ApplicationData% is the form SpecialFolder.ExpandVariables turns into the
                // ApplicationData folder. The assertion below expects that folder to be
                // Home/.config.
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddEntry("keyboard.txt", "keys");
                    zip.Save(Path.Combine(bundle.Download, "keyboard.zip"));
                }
                IxtelinUpdate keyboard = new IxtelinUpdate();
                keyboard.Name = "Keyboard";
                keyboard.FileName = "keyboard.zip";
                keyboard.FileSize = 500;
                keyboard.InstallerType = "Compressed";
                keyboard.CompressedType = "zip";
                keyboard.CompressedExtractPath = "%ApplicationData%/Keyboard";
                IxtelinUpdate mouse = Executable("Mouse", "mouse.exe", 2);
                mouse.InstallerArguments = "/quiet /norestart";
                // The script sleeps a second, then prints its working directory and arguments. The
                // assertion uses this to check that it ran in Download and that InstallerArguments
                // arrived unchanged.
                bundle.AddPackageScript("mouse.exe", "sleep 1; echo \"mouse ran in $(pwd) with: $*\"");
                bundle.WriteManifest(mouse, keyboard);
                // A random token proves the DevicePids value came from this run's DeviceNames.txt.
                string devicePids = Guid.NewGuid().ToString("N");
                File.WriteAllText(Path.Combine(bundle.Download, "DeviceNames.txt"), devicePids + "\n");

                bundle.Start("-project ESPORT");
                bundle.Press("Return");
                bundle.WaitForWindow("for:  Mouse, Keyboard");
                bundle.WaitForWindow(Bundle.FinishText);
                bundle.Press("Return");
                bundle.WaitForExit();

                Assert.Equal("keys", File.ReadAllText(Path.Combine(bundle.ApplicationData, "Keyboard/keyboard.txt")));
                Assert.Contains("mouse ran in " + bundle.Download + " with: /quiet /norestart", bundle.Output);
                string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Ixtelin\Synapse\TournamentInstaller";
                Assert.Equal(devicePids, Registry.GetValue(key, "DevicePids", null));
                DateTime written = File.GetLastWriteTime(Path.Combine(bundle.Download, "Manifest.xml"));
                // CreationDay is the manifest's last write time as hour:minute month/day/year with
                // no zero padding, so 9:05 gives 9:5.
                Assert.Equal(string.Format("{0}:{1} {2}/{3}/{4}", written.Hour, written.Minute, written.Month, written.Day, written.Year), Registry.GetValue(key, "CreationDay", null));
                string current = File.ReadAllText(Path.Combine(bundle.ApplicationData, "Ixtelin/Synapse/Updates/UpdaterWorkList.Current.xml"));
                Assert.Contains("<Name>Mouse</Name>", current);
                Assert.Contains("<Name>Keyboard</Name>", current);
            }
        }

        [Fact]
        public void AFailingPackageStopsTheInstallAndShowsTheErrorWindow()
        {
            using (Bundle bundle = new Bundle())
            {
                bundle.AddPackageScript("first.exe", "exit 1");
                bundle.AddPackageScript("second.exe", "echo second ran");
                // Second is listed first but has priority 2. First, with priority 1, runs first
                // and exits 1, so Second never runs and no Current state file is written.
                bundle.WriteManifest(Executable("Second", "second.exe", 2), Executable("First", "first.exe", 1));

                bundle.Start("-project ESPORT");
                bundle.Press("Return");
                bundle.WaitForWindow(Bundle.ErrorText);
                bundle.Press("Return");
                bundle.WaitForExit();

                Assert.DoesNotContain("second ran", bundle.Output);
                Assert.False(File.Exists(Path.Combine(bundle.ApplicationData, "Ixtelin/Synapse/Updates/UpdaterWorkList.Current.xml")));
            }
        }

        [Fact]
        public void AMissingManifestShowsTheErrorWindow()
        {
            using (Bundle bundle = new Bundle())
            {
                // There is no WriteManifest call, so Download holds no Manifest.xml.
                bundle.Start("-project ESPORT");
                bundle.Press("Return");
                bundle.WaitForWindow(Bundle.ErrorText);
                bundle.Press("Return");
                bundle.WaitForExit();
            }
        }

        // Linux exit codes stop at 255, so the package names its own reboot code instead of 0xB007.
        [Fact]
        public void TheRebootExitCodeShowsTheRestartWindowAndRestartRestarts()
        {
            using (Bundle bundle = new Bundle())
            {
                bundle.AddPackageScript("driver.exe", "exit 3");
                IxtelinUpdate driver = Executable("Driver", "driver.exe", 1);
                // The reboot code is a hex string; 0x3 matches the script's exit status 3.
                driver.InstallerRebootExitCode = "0x3";
                bundle.WriteManifest(driver);

                bundle.Start("-project ESPORT");
                bundle.Press("Return");
                bundle.WaitForWindow(Bundle.RestartText);
                bundle.Press("Return");
                bundle.WaitForExit();

                // Return on the restart window is expected to run shutdown.exe /r /t 0, which is
                // found by its command line in the output.
                Assert.Contains("shutdown.exe /r /t 0", bundle.Output);
            }
        }

        [Fact]
        public void AnAdminPackageOfANonAdministratorRunsInTheAdminHelper()
        {
            using (Bundle bundle = new Bundle())
            {
                // The script prints its parent's command line, with NUL separators turned into
                // spaces, to show which process started it.
                bundle.AddPackageScript("driver.exe", "echo \"driver ran under: $(tr '\\0' ' ' < /proc/$PPID/cmdline)\"");
                IxtelinUpdate driver = Executable("Driver", "driver.exe", 1);
                driver.AdminPrivilegeRequired = true;
                bundle.WriteManifest(driver);

                // As nobody the program runs without administrator rights. The package is
                // therefore expected to run under a helper started as Setup.exe -admin with a name
                // beginning Setup-.
                bundle.Start("-project ESPORT", true);
                bundle.Press("Return");
                bundle.WaitForWindow(Bundle.FinishText);
                Assert.Matches("driver ran under: \\S*mono\\S* \\S*Setup.exe -admin Setup-", bundle.Output);
                // pgrep finding nothing shows the helper has ended by the time the finish window
                // is up.
                Assert.Equal("", Bundle.Run("pgrep", "-f \"Setup.exe -admin\"").Trim());
                bundle.Press("Return");
                bundle.WaitForExit();
            }
        }

        [Fact]
        public void AnOldFrameworkIsUninstalledFirstAndTheParentShellIsKilled()
        {
            using (Bundle bundle = new Bundle())
            {
                // The old framework is looked for relative to Execute, Setup.exe's working
                // directory. An empty RzSynapse.exe is enough for it to be found.
                string oldFramework = Path.Combine(bundle.Execute, "Ixtelin/Synapse");
                Directory.CreateDirectory(oldFramework);
                File.WriteAllText(Path.Combine(oldFramework, "RzSynapse.exe"), "");
                bundle.AddPackageScript("mouse.exe", "echo mouse ran");
                bundle.WriteManifest(Executable("Mouse", "mouse.exe", 1));

                bundle.Start("-project ESPORT");
                bundle.Press("Return");
                // The install waits until the uninstall has removed the old framework's folder.
                Bundle.WaitUntil(() => bundle.Output.Contains("MsiExec.exe /quiet /x {0D78BEE2-F8FF-4498-AF1A-3FF81CED8AC6}"), "the uninstall");
                // The uninstall command is in the output while Mouse has not run, which shows the
                // uninstall comes first.
                Assert.DoesNotContain("mouse ran", bundle.Output);
                Directory.Delete(Path.Combine(bundle.Execute, "Ixtelin"), true);
                bundle.WaitForWindow(Bundle.FinishText);

                Assert.Contains("mouse ran", bundle.Output);
                // The sh that started Setup.exe has been killed as its parent.
                Assert.False(bundle.ShellAlive);
                bundle.Press("Return");
                bundle.WaitForExit();
            }
        }
    }
}
