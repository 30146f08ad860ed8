namespace Ixtelin.RzCommon
{
    /// <summary>
    /// One package of a bundle, as Manifest.xml lists it. The strings default to "" because the
    /// installer compares them with "" and lowers their case without a null check.
    /// </summary>
    public class IxtelinUpdate
    {
        public string Name { get; set; } = "";
        public string DisplayName { get; set; } = "";
        public string FileName { get; set; } = "";
        public string Version { get; set; } = "";
        /// <summary>
        /// "Compressed" or "Executable".
        /// </summary>
        public string InstallerType { get; set; } = "";
        public string ModuleType { get; set; } = "";
        public string InstallerArguments { get; set; } = "";
        public string InstallerRebootExitCode { get; set; } = "";
        public string CompressedType { get; set; } = "";
        public string CompressedExtractPath { get; set; } = "";
        public string CompressedLaunchApp { get; set; } = "";
        public string CompressedLaunchAppArguments { get; set; } = "";
        public long FileSize { get; set; }
        public int InstallationPriority { get; set; }
        public bool AdminPrivilegeRequired { get; set; }
        public bool RebootRequired { get; set; }
        public bool HideUpdateManager { get; set; }
    }
}
