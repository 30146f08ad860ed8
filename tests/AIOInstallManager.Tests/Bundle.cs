/*
 * Runs the built installer end to end. The constructor lays out a fresh folder and the Add and
 * Write methods fill Download. Start then runs Setup.exe in the background through sh. The shell
 * leaves shell.pid, setup.pid, out.txt and exit.code in the folder; every query rereads these
 * files, since they are the only link back to the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Ixtelin.RzCommon;
using Xunit;

// One X display, one registry and one set of window titles: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ixtelin.AIOInstallManager.Tests
{
    /// <summary>
    /// A bundle in a temp folder (Execute/ with the built Setup.exe, Download/ with the test's
    /// files), and Setup.exe started from it as a user does, with its windows driven by xdotool.
    /// </summary>
    sealed class Bundle : IDisposable
    {
        /// <summary>
        /// xdotool treats names as regular expressions. The anchors stop a label whose text merely
        /// contains the title from matching.
        /// </summary>
        public const string EntryTitle = "^Ixtelin Software Installer$";
        /// <summary>
        /// These texts are matched as window names, so they must stay equal to the program's
        /// labels.
        /// </summary>
        public const string FinishText = "Installation successful!";
        public const string ErrorText = "Installation Failed.";
        public const string RestartText = "The updated version of Ixtelin Synapse is installed";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "aio-" + Guid.NewGuid().ToString("N"));
        public string Execute { get { return Path.Combine(Folder, "Execute"); } }
        public string Download { get { return Path.Combine(Folder, "Download"); } }
        public string Home { get { return Path.Combine(Folder, "home"); } }
        public string ApplicationData { get { return Path.Combine(Home, ".config"); } }

        public Bundle()
        {
            Directory.CreateDirectory(Execute);
            Directory.CreateDirectory(Download);
            Directory.CreateDirectory(Path.Combine(Folder, "tmp"));
            // The test's own output folder holds the built program. Every DLL there is copied,
            // plus the two named files.
            string built = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(built, "*.dll").Concat(new[] { "Setup.exe", "config.log4net" }))
            {
                File.Copy(Path.Combine(built, file), Path.Combine(Execute, Path.GetFileName(file)));
            }
        }

        public void AddPackageScript(string fileName, string body)
        {
            // Package files keep their .exe names but are shell scripts. The execute bit lets the
            // installer start them directly.
            File.WriteAllText(Path.Combine(Download, fileName), "#!/bin/sh\n" + body + "\n");
            Run("chmod", "+x " + Path.Combine(Download, fileName));
        }

        public void WriteManifest(params IxtelinUpdate[] packages)
        {
            // Every package gets WA_Install, in the order passed. Tests pass packages out of
            // priority order to show that priority, not list order, decides.
            UpdaterWorkList manifest = new UpdaterWorkList();
            foreach (IxtelinUpdate package in packages)
            {
                manifest.Add(new UpdaterWorkItem(package, UpdaterWorkAction.WA_Install));
            }
            using (FileStream stream = File.Create(Path.Combine(Download, "Manifest.xml")))
            {
                new XmlSerializer(typeof(UpdaterWorkList)).Serialize(stream, manifest);
            }
        }

        /// <summary>
        /// Starts Setup.exe from a throwaway shell, since PreInstall kills the program's parent.
        /// </summary>
        public void Start(string arguments, bool asNobody = false)
        {
            // Five levels up from the test output folder. This folder goes first on PATH, so
            // commands the program runs are looked up there before the system's.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs"));
            // The shell runs in Execute, so ../ is Folder. If the shell is killed before Setup.exe
            // ends, exit.code never appears. The arguments are pasted inside double quotes, so
            // they must not contain one.
            string script = string.Format(
                "export HOME='{0}/home' XDG_CONFIG_HOME='{0}/home/.config' XDG_DATA_HOME='{0}/home/.local/share' TMPDIR='{0}/tmp' PATH='{1}':$PATH DISPLAY='{2}'; " +
                "echo $$ > ../shell.pid; mono Setup.exe {3} > ../out.txt 2>&1 & echo $! > ../setup.pid; wait $!; echo $? > ../exit.code",
                Folder, stubs, Environment.GetEnvironmentVariable("DISPLAY"), arguments);
            ProcessStartInfo startInfo = asNobody
                ? new ProcessStartInfo("runuser", "-u nobody -- sh -c \"" + script + "\"")
                : new ProcessStartInfo("sh", "-c \"" + script + "\"");
            string xauthority = Environment.GetEnvironmentVariable("XAUTHORITY");
            if (asNobody && xauthority != null)
            {
                // xvfb-run keeps its authority file where only its own user can read it.
                File.Copy(xauthority, Path.Combine(Folder, "Xauthority"));
                startInfo.EnvironmentVariables["XAUTHORITY"] = Path.Combine(Folder, "Xauthority");
            }
            if (asNobody)
            {
                // nobody must be able to write the pid files, out.txt and its home here. The
                // Xauthority copy is covered because it is made first.
                Run("chmod", "-R a+rwX " + Folder);
            }
            startInfo.WorkingDirectory = Execute;
            startInfo.UseShellExecute = false;
            Process.Start(startInfo);
            // setup.pid can exist but still be empty for a moment. ReadPid then gives 0, so the
            // wait goes on.
            WaitUntil(() => File.Exists(Path.Combine(Folder, "setup.pid")) && ReadPid("setup.pid") != 0, "Setup.exe to start");
        }

        public string Output
        {
            get
            {
                string outFile = Path.Combine(Folder, "out.txt");
                return File.Exists(outFile) ? File.ReadAllText(outFile) : "";
            }
        }

        public int? ExitCode
        {
            get
            {
                string exitFile = Path.Combine(Folder, "exit.code");
                // null until the shell writes exit.code, and it stays null if the shell was
                // killed.
                return File.Exists(exitFile) ? int.Parse(File.ReadAllText(exitFile).Trim()) : (int?)null;
            }
        }

        public bool ShellAlive
        {
            get
            {
                return IsRunning(ReadPid("shell.pid"));
            }
        }

        /// <summary>
        /// The id of the first visible window whose name (a form's title or a label's text) matches.
        /// </summary>
        public string WaitForWindow(string name)
        {
            // --sync makes xdotool wait for a match, and timeout caps that wait at 60 seconds. The
            // name sits in single quotes, so it can't contain one.
            string window = Run("timeout", "60 xdotool search --sync --onlyvisible --name '" + name + "'").Split('\n')[0].Trim();
            Assert.True(window != "", "No window named " + name + "; output: " + Output);
            return window;
        }

        public bool AnyWindow(string name)
        {
            // Looks once, without waiting, so a window that has not appeared yet counts as absent.
            return Run("xdotool", "search --onlyvisible --name '" + name + "'").Trim() != "";
        }

        /// <summary>
        /// Presses a key on the visible form titled FormTitle: Return for its AcceptButton, Escape
        /// for its CancelButton.
        /// </summary>
        public void Press(string key)
        {
            string window = WaitForWindow(EntryTitle);
            Run("xdotool", "windowfocus " + window);
            Run("xdotool", "key --window " + window + " " + key);
        }

        public void WaitForExit()
        {
            WaitUntil(() => !IsRunning(ReadPid("setup.pid")), "Setup.exe to exit");
        }

        public void Dispose()
        {
            int pid = ReadPid("setup.pid");
            if (IsRunning(pid))
            {
                Run("kill", "-9 " + pid);
            }
            Run("rm", "-rf " + Folder);
        }

        public static void WaitUntil(Func<bool> condition, string what)
        {
            // At most 600 polls 100 ms apart, about a minute. The check after the loop decides, so
            // a condition met on the last poll still passes.
            for (int i = 0; i < 600 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition(), "Timed out waiting for " + what);
        }

        public static string Run(string file, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(file, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            using (Process process = Process.Start(startInfo))
            {
                // Standard output is read to its end before waiting. Only that output is returned;
                // the exit code is ignored.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        int ReadPid(string file)
        {
            int pid;
            string pidFile = Path.Combine(Folder, file);
            // 0 means no usable pid: the file is missing or does not yet hold a number.
            return (File.Exists(pidFile) && int.TryParse(File.ReadAllText(pidFile).Trim(), out pid)) ? pid : 0;
        }

        // An orphan that has exited but is not yet reaped counts as gone.
        static bool IsRunning(int pid)
        {
            string stat = "/proc/" + pid + "/stat";
            try
            {
                // pid 0 is rejected before any read. The command name in parentheses may contain
                // spaces, so the text after the last ')' is taken; it starts with the state
                // letter. For "42 (mono) S 1" that is "S", which counts as running. A missing
                // /proc entry throws an IOException, which is read as gone.
                return (pid != 0) && !File.ReadAllText(stat).Split(')').Last().Trim().StartsWith("Z");
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
