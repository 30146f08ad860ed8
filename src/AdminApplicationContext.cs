using System;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using Ixtelin.Emily.Common;

namespace Ixtelin.AIOInstallManager
{
    /// <summary>
    /// The window-less admin helper: it launches, with its own rights, the processes that the
    /// program sends over the named pipe, one connection after another, until the program kills it.
    /// </summary>
    public class AdminApplicationContext : ApplicationContext
    {
        readonly ILogger _logger;

        public AdminApplicationContext(ILogger logger)
        {
            _logger = logger;
            Thread pipeThread = new Thread(ServeNamedPipe);
            pipeThread.IsBackground = true;
            pipeThread.Start();
        }

        void ServeNamedPipe()
        {
            BinaryFormatter formatter = new BinaryFormatter();
            while (true)
            {
                try
                {
                    using (NamedPipeServerStream pipe = new NamedPipeServerStream(Utilities.RUMNamedPipeName, PipeDirection.InOut))
                    {
                        _logger.Debug("{0}: Waiting on [{1}]", MethodBase.GetCurrentMethod().Name, Utilities.RUMNamedPipeName);
                        pipe.WaitForConnection();
                        RzProcess request = (RzProcess)formatter.Deserialize(pipe);
                        _logger.Debug("{0}: Launching [{1}] [{2}]", MethodBase.GetCurrentMethod().Name, request.FileName, request.Arguments);

                        // This process already holds the rights, so the package inherits them and
                        // starts without the runas verb.
                        RzProcess result = Utilities.LaunchApp(request.FileName, request.Arguments, request.WorkingDirectory, false, true);
                        if (result != null)
                        {
                            _logger.Debug("{0}: [{1}] exited with {2}", MethodBase.GetCurrentMethod().Name, result.FileName, result.ExitCode);
                            formatter.Serialize(pipe, result);
                            pipe.Flush();
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Debug("{0}: {1}", MethodBase.GetCurrentMethod().Name, ex);
                }
            }
        }
    }
}
