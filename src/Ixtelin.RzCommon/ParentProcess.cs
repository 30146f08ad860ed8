using System;
using System.Diagnostics;
using System.Management;

namespace Ixtelin.RzCommon
{
    public static class ParentProcess
    {
        /// <summary>
        /// The process whose id is this process's ParentProcessId in Win32_Process, or null when
        /// there is none.
        /// </summary>
        public static Process GetParentProcess()
        {
            uint currentId = (uint)Process.GetCurrentProcess().Id;
            ManagementClass cls = new ManagementClass("Win32_Process");
            foreach (ManagementObject instance in cls.GetInstances())
            {
                if (currentId.Equals(instance["ProcessId"]))
                {
                    try
                    {
                        return Process.GetProcessById((int)(uint)instance["ParentProcessId"]);
                    }
                    catch (ArgumentException)
                    {
                        // The parent has already exited.
                        return null;
                    }
                }
            }
            return null;
        }
    }
}
