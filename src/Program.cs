/*
 * Starts the install manager in one of two modes: an initial launch, or an admin sub-process
 * started with "-admin <pipe>". Main resets the shared static fields, parses the command line into
 * them, then launches. Launching configures logging and enforces a single instance through a named
 * mutex. It then kills matching Synapse processes, picks the named pipe name, initializes storage
 * and runs a Windows Forms message loop that fits the mode. Later steps read the mode and project
 * type that parsing left in the static fields, so the order in Main must hold.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Security.Principal;
using System.Diagnostics;
using System.IO;

using Ixtelin.Emily.Common;
using Ixtelin.Storage;

namespace Ixtelin.AIOInstallManager
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Exceptions thrown while parsing, such as a bad or missing project name, land in this
            // catch, are written to the console, and Main returns without launching.
            try
            {

                Initialize();
                ProcessCommandLineArguments();
                LaunchAIOInstallManager();

            }

            catch (Exception ex)
            {
                Console.WriteLine("Failed to launch" + ex);
            }

        }

        static void Initialize()
        {
            optionAdminNamedPipe = "";
            optionProjectType = Storage_Project.STORAGE_PROJECT_NULL;
            runningAsAdminSubProcess = false;
            _logger = null;
        }

        static void ProcessCommandLineArguments()
        {
            string[] args = Environment.GetCommandLineArgs();

            // Index 0 of GetCommandLineArgs is the program itself, so parsing starts at 1.
            for (int i = 1; i < args.Length; ++i)
            {
                switch (args[i])
                {
                    case "-admin":
                        {
                            // The next argument is taken as the pipe name. If "-admin" is the last
                            // argument, nothing is set and the process runs as an initial launch.
                            ++i;
                            if (i < args.Length)
                            {
                                optionAdminNamedPipe = args[i];
                                runningAsAdminSubProcess = true;
                            }
                            break;
                        }

                    case "-project":
                        {
                            ++i;
                            if (i < args.Length)
                            {
                                // For example, "-project X" sets optionProjectType only if X
                                // parses as a Storage_Project value; otherwise this throws. A
                                // trailing "-project" throws "Missing project name".
                                if (!Enum.TryParse(args[i], out optionProjectType))
                                {
                                    throw new Exception("Bad project name");
                                }
                                break;
                            }
                            throw new Exception("Missing project name");
                        }

                    // Unknown arguments are reported and skipped rather than stopping startup.
                    default:
                        {
                            Console.WriteLine("Unrecognized command line argument: [" + args[i] + "]");
                            break;
                        }
                }
            }
        }

        static void LaunchAIOInstallManager()
        {
            // Logging is not configured yet inside this outer try, so its failures can only go to
            // the console.
            try
            {
                // configure log4net
                string projectName = Singleton<MainStorage>.Instance.ProjectNameString(optionProjectType);
                // The log configuration depends on the project name, so "-project" affects logging
                // as well as storage.
                Log4netLogger.Configure(projectName, "config.log4net");

                _logger = new Log4netLogger(MethodBase.GetCurrentMethod().DeclaringType);

                try
                {
                    // The instance check runs before any Synapse process is killed, so a second
                    // copy exits without touching them.
                    QuitIfAlreadyRunning();
                    // Any process whose name starts with "RzSynapse" is killed; a failure on one
                    // process is logged and the loop goes on to the next.
                    KillIxtelinSynapseProcesses(_logger);

                    _logger.Debug("{0}: Kill any outstanding instances of Synapse", MethodBase.GetCurrentMethod().Name);

                    // An admin sub-process whose pipe argument was an empty string, as in -admin
                    // "", reaches the final branch and exits with code -2.
                    if (!runningAsAdminSubProcess)
                    {
                        _logger.Debug("{0}: Initial launch", MethodBase.GetCurrentMethod().Name);
                        // For an executable named Foo.exe this gives a name such as "Foo-"
                        // followed by a new GUID, which is unique per launch.
                        Utilities.RUMNamedPipeName = Path.GetFileNameWithoutExtension(Util.GetProcessExeName()) + "-" + Guid.NewGuid().ToString();
                    }
                    else if (!String.IsNullOrEmpty(optionAdminNamedPipe))
                    {
                        _logger.Debug("{0}: Got a valid named pipe for admin sub-process", MethodBase.GetCurrentMethod().Name);
                        Utilities.RUMNamedPipeName = optionAdminNamedPipe;
                    }
                    else
                    {
                        _logger.Debug("{0}: Attempted to launch as admin sub process, but named pipe is empty; exiting", MethodBase.GetCurrentMethod().Name);
                        Environment.Exit(-2);
                    }

                    _logger.Debug("{0}: Install Manager", MethodBase.GetCurrentMethod().Name);
                    _logger.Debug("{0}: Initializing", Util.GetProcessExeName());
                    _logger.Debug("{0}: runningAsAdminSubProcess = [{1}]", MethodBase.GetCurrentMethod().Name, runningAsAdminSubProcess);

                    // initialize main storage
                    Singleton<MainStorage>.Instance.Initialize(optionProjectType);

                    _logger.Debug("{0}: Create InstallManager object", MethodBase.GetCurrentMethod().Name);
                    // run the main window
                    InstallManager mainWindow = new InstallManager(!runningAsAdminSubProcess);
                    _logger.Debug("{0}: Starting main event loop", Util.GetProcessExeName());

                    // Both modes construct InstallManager, passing true only on an initial launch.
                    // Only the initial launch runs its EntryWindow; the admin sub-process runs its
                    // loop under AdminApplicationContext. Application.Run blocks until that loop
                    // ends.
                    if (runningAsAdminSubProcess)
                    {
                        AdminApplicationContext adminAppContext = new AdminApplicationContext(_logger);
                        Application.Run(adminAppContext);
                    }
                    else
                    {
                        Application.Run(mainWindow.EntryWindow);
                    }


                }

                catch (Exception ex)
                {
                    // Any failure during startup or the message loop is only logged at debug
                    // level, after which the method returns and the process ends.
                    _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex);
                }
            }

            catch (Exception ex)
            {
                Console.WriteLine("Failed to configure log4net" + ex);
            }

        }

        /// <summary>
        /// Exit code 0 means another instance already holds the mutex; -1 means the check itself
        /// failed.
        /// </summary>
        static void QuitIfAlreadyRunning()
        {
            try
            {

                if (CheckIfAlreadyRunning(_logger))
                {
                    _logger.Debug("{0}: is already running; exiting", Util.GetProcessExeName());
                    Environment.Exit(0);
                }

            }

            catch (Exception ex)
            {

                _logger.Debug("{0}: {1}", Util.GetProcessExeName(), ex.ToString());
                Environment.Exit(-1);

            }
        }

        /// <summary>
        /// The parameter hides the static _logger field. The "-admin-" infix gives admin
        /// sub-processes their own mutex. An admin sub-process can therefore run beside an initial
        /// instance, but not beside another admin sub-process.
        /// </summary>
        static bool CheckIfAlreadyRunning(ILogger _logger)
        {
            bool retVal = false;

            try
            {
                string mutexName = null;

                _logger.Debug("{0}: Launched", Util.GetProcessExeName());

                _logger.Debug("{0}: Checking for existing instance", Util.GetProcessExeName());

                mutexName = "RzAIOInstallManager";
                mutexName += (runningAsAdminSubProcess ? "-admin-" : "");
                mutexName += "15FF7BDD-82B5-4A92-B7ED-1D4E51456986"; // APP GUID

                bool isCreated;
                // The mutex is requested as initially owned; isCreated is false when a mutex with
                // this name already exists, meaning another instance holds it.
                mtx = new Mutex(true, mutexName, out isCreated);
                if (!isCreated)
                {
                    _logger.Debug("{0}: is already running", Util.GetProcessExeName());
                    retVal = true;
                }


            }

            catch (Exception ex)
            {

                _logger.Debug("{0}: {1}", Util.GetProcessExeName(), ex.ToString());
                Environment.Exit(-1);

            }

            // False means this process now owns the named mutex.
            return retVal;
        }

        static void KillIxtelinSynapseProcesses(ILogger _logger)
        {
            Process[] processes = null;

            try
            {

                _logger.Debug("{0}: Start", MethodBase.GetCurrentMethod().Name);

                processes = Process.GetProcesses();

                foreach (Process process in processes)
                {
                    if (process.ProcessName.StartsWith("RzSynapse"))
                    {
                        _logger.Debug("{0}: Killing: [{1}]", MethodBase.GetCurrentMethod().Name, process.ToString());
                        try
                        {
                            process.Kill();
                        }
                        catch (Exception ex)
                        {
                            _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                        }
                    }
                }

            }

            catch (Exception ex)
            {

                // This outer catch covers a failure to list processes; failures to kill single
                // processes are caught inside the loop.
                _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex.Message);

            }
        }

        /// <summary>
        /// These initializers are overwritten by Initialize before use.
        /// </summary>
        static string optionAdminNamedPipe = "";
        static Storage_Project optionProjectType = default(Storage_Project);
        static bool runningAsAdminSubProcess = false;
        // Held for the life of the process, so the collector never releases the instance mutex.
        static Mutex mtx = null;
        /// <summary>
        /// Null until LaunchAIOInstallManager creates it, so the instance check and process killing
        /// must run after logging is set up.
        /// </summary>
        static ILogger _logger = null;

    }
}
