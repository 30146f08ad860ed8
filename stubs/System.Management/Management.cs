// Stand-in for WMI on machines without Windows: only the Win32_Process class that the installer
// reads, with the real values of the running processes taken from /proc.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass
    {
        public ManagementClass(string path)
        {
            if (path != "Win32_Process")
            {
                throw new NotSupportedException("Only Win32_Process is available: " + path);
            }
        }

        public List<ManagementObject> GetInstances()
        {
            List<ManagementObject> instances = new List<ManagementObject>();
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                uint processId;
                if (uint.TryParse(Path.GetFileName(folder), out processId))
                {
                    instances.Add(new ManagementObject(processId));
                }
            }
            return instances;
        }
    }

    public class ManagementObject
    {
        readonly uint processId;

        public ManagementObject(uint processId)
        {
            this.processId = processId;
        }

        /// <summary>
        /// Name, CommandLine, ProcessId and ParentProcessId (the ids as uint, as WMI gives them);
        /// null when the process has gone.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                try
                {
                    switch (propertyName)
                    {
                        case "Name":
                            return ReadProc("comm").Trim();
                        case "CommandLine":
                            return ReadProc("cmdline").Replace('\0', ' ').Trim();
                        case "ProcessId":
                            return processId;
                        case "ParentProcessId":
                            string ppidLine = ReadProc("status").Split('\n').First(line => line.StartsWith("PPid:"));
                            return uint.Parse(ppidLine.Substring("PPid:".Length).Trim());
                        default:
                            throw new ArgumentException("Not found: " + propertyName);
                    }
                }
                catch (IOException)
                {
                    return null;
                }
            }
        }

        string ReadProc(string entry)
        {
            return File.ReadAllText(Path.Combine("/proc", processId.ToString(), entry));
        }
    }
}
