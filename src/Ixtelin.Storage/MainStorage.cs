/*
 * Maps a project to its folder name and builds installation and per-user paths from that name.
 * Initialize must come first. Until then Project is the zero value STORAGE_PROJECT_NULL and
 * AccountManager is null. WindowsUserFolder also builds its path with an empty project name until
 * then.
 */
using System;
using System.IO;

namespace Ixtelin.Storage
{
    public class MainStorage
    {
        /// <summary>
        /// Names of the parts of a bundle. Execute and Download are folders, and the tests place
        /// Manifest.xml and DeviceNames.txt inside Download.
        /// </summary>
        public const string AIOExecuteFolderName = "Execute";
        public const string AIODownloadFolderName = "Download";
        public const string AIOManifestName = "Manifest.xml";
        public const string AIODeviceNames = "DeviceNames.txt";
        public const string AIOCredentialName = "Credential";
        public const string AIOSettingName = "Setting";
        public const string AIOCredentialExtractPath = "[Credential]";
        public const string AIOSettingExtractPath = "[Setting]";

        Storage_Project project;
        AccountManager accountManager;

        public Storage_Project Project
        {
            get
            {
                return project;
            }
        }

        public AccountManager AccountManager
        {
            get
            {
                return accountManager;
            }
        }

        public void Initialize(Storage_Project storageProject)
        {
            project = storageProject;
            accountManager = new AccountManager(ProjectNameString(storageProject));
        }

        /// <summary>
        /// Any value other than SYNAPSE or ESPORT, including STORAGE_PROJECT_NULL, yields an empty
        /// name, which Path.Combine skips.
        /// </summary>
        public string ProjectNameString(Storage_Project storageProject)
        {
            switch (storageProject)
            {
                case Storage_Project.SYNAPSE:
                    return "Synapse";
                case Storage_Project.ESPORT:
                    return "Esport";
                default:
                    return "";
            }
        }

        public string GetProjectInstallationFolder(Storage_Project storageProject)
        {
            // Takes the project as an argument, unlike WindowsUserFolder, so it works before
            // Initialize.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Ixtelin", ProjectNameString(storageProject));
        }

        public string WindowsUserFolder(string subFolder)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Ixtelin", ProjectNameString(project), subFolder);
        }
    }
}
