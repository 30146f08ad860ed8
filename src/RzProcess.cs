/*
 * A serializable record of a process's file name, arguments, working directory, elevation flag, id
 * and exit code, with no behaviour.
 */
using System;
using System.Management;

namespace Ixtelin.AIOInstallManager
{
    [Serializable]
    public class RzProcess
    {
        public string FileName { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public bool RunElevated { get; set; }
        public int Id { get; set; }
        public int ExitCode { get; set; }
    }
}
