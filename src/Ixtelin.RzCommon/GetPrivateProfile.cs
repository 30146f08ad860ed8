using System;
using System.IO;

namespace Ixtelin.RzCommon
{
    public static class GetPrivateProfile
    {
        /// <summary>
        /// True when Synapse.ini in the temp folder has Reboot=1 in its [Setup] section. The file is
        /// read here rather than through kernel32, which Mono doesn't have.
        /// </summary>
        public static bool SynapseGetReboot()
        {
            string iniFile = Path.Combine(Path.GetTempPath(), "Synapse.ini");
            if (!File.Exists(iniFile))
            {
                return false;
            }

            string section = "";
            foreach (string rawLine in File.ReadLines(iniFile))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }

                int equals = line.IndexOf('=');
                if ((equals > 0) &&
                    (string.Compare(section, "Setup", true) == 0) &&
                    (string.Compare(line.Substring(0, equals).Trim(), "Reboot", true) == 0))
                {
                    return line.Substring(equals + 1).Trim() == "1";
                }
            }
            return false;
        }
    }
}
