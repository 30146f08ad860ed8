using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using Ixtelin.Emily.Common;

namespace Ixtelin.AIOInstallManager
{
    public static class Utilities
    {
        static readonly ILogger _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // How long a launch waits for the admin helper, which may only just have been started.
        const int adminPipeConnectTimeout = 30000;

        static string rumNamedPipeName = "";

        /// <summary>
        /// The named pipe of the admin helper.
        /// </summary>
        public static string RUMNamedPipeName
        {
            get
            {
                return rumNamedPipeName;
            }
            set
            {
                rumNamedPipeName = value;
            }
        }

        public static bool IsAnAdministrator()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static ProcessStartInfo MakeProcessStartInfo(string fileName, string arguments, string workingDirectory, bool runElevated)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments);
            startInfo.WorkingDirectory = workingDirectory;
            // The runas verb needs the shell.
            startInfo.UseShellExecute = runElevated;
            if (runElevated)
            {
                startInfo.Verb = "runas";
            }
            return startInfo;
        }

        /// <summary>
        /// Returns the launched process with its Id, and its ExitCode when waited for; null when it
        /// can't be started. An elevated launch by a user who is not an administrator is handed to
        /// the admin helper.
        /// </summary>
        public static RzProcess LaunchApp(string fileName, string arguments, string workingDirectory, bool runElevated, bool waitForExit)
        {
            RzProcess rzProcess = new RzProcess();
            rzProcess.FileName = fileName;
            rzProcess.Arguments = arguments;
            rzProcess.WorkingDirectory = workingDirectory;
            rzProcess.RunElevated = runElevated;

            try
            {
                if (runElevated && !IsAnAdministrator())
                {
                    return LaunchThroughAdminProcess(rzProcess);
                }

                _logger.Debug("{0}: Starting [{1}] [{2}]", MethodBase.GetCurrentMethod().Name, fileName, arguments);
                Process process = Process.Start(MakeProcessStartInfo(fileName, arguments, workingDirectory, runElevated));
                if (process == null)
                {
                    return null;
                }

                rzProcess.Id = process.Id;
                if (waitForExit)
                {
                    process.WaitForExit();
                    rzProcess.ExitCode = process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                _logger.Debug("{0}: Failed to launch [{1}]: {2}", MethodBase.GetCurrentMethod().Name, fileName, ex);
                return null;
            }
            return rzProcess;
        }

        /// <summary>
        /// Sends the launch to the admin helper and returns the process that it sends back. The
        /// helper waits for the process and answers nothing when it can't start it.
        /// </summary>
        static RzProcess LaunchThroughAdminProcess(RzProcess rzProcess)
        {
            _logger.Debug("{0}: Sending [{1}] to the admin helper on [{2}]", MethodBase.GetCurrentMethod().Name, rzProcess.FileName, RUMNamedPipeName);
            using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", RUMNamedPipeName, PipeDirection.InOut))
            {
                pipe.Connect(adminPipeConnectTimeout);
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(pipe, rzProcess);
                pipe.Flush();
                return (RzProcess)formatter.Deserialize(pipe);
            }
        }
    }
}
