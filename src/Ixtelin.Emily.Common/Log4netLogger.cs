using System;
using System.IO;
using log4net;
using log4net.Config;

namespace Ixtelin.Emily.Common
{
    public class Log4netLogger : ILogger
    {
        readonly ILog _log;

        public Log4netLogger(Type type)
        {
            _log = LogManager.GetLogger(type);
        }

        /// <summary>
        /// Loads the configuration file from the folder of the running executable. The project name
        /// is set first, because config.log4net names the log folder after it.
        /// </summary>
        public static void Configure(string projectName, string configFileName)
        {
            GlobalContext.Properties["ProjectName"] = projectName;
            string configFile = Path.Combine(Path.GetDirectoryName(Util.GetProcessExeName()), configFileName);
            XmlConfigurator.Configure(new FileInfo(configFile));
        }

        public void Debug(string format, params object[] args)
        {
            _log.Debug(string.Format(format, args));
        }

        public void Error(Exception ex, string format, params object[] args)
        {
            _log.Error(string.Format(format, args), ex);
        }
    }
}
