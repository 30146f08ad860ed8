/*
 * Unit tests for the updater model, driven through xUnit facts with temporary files and
 * environment variables. They check manifest loading from XML, persisting the current work list
 * under the XDG config home, expanding %name% paths, priority ordering and progress in AIOUpdates,
 * and reading the reboot flag from Synapse.ini. Each test restores or deletes what it creates in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using Ixtelin.RzCommon;
using Xunit;

namespace Ixtelin.AIOInstallManager.Tests
{
    public class UpdateModelTests
    {
        /// <summary>
        /// Builds a work item where only name, priority and size are set, so ordering and progress
        /// depend on just these values.
        /// </summary>
        static UpdaterWorkItem Item(string name, int priority, long fileSize, UpdaterWorkAction action)
        {
            IxtelinUpdate update = new IxtelinUpdate();
            update.Name = name;
            update.InstallationPriority = priority;
            update.FileSize = fileSize;
            return new UpdaterWorkItem(update, action);
        }

        [Fact]
        public void ManifestIsReadAndAnUnreadableOneGivesNull()
        {
            string manifest = Path.GetTempFileName();
            try
            {
                File.WriteAllText(manifest,
                    "<UpdaterWorkList><WorkList><UpdaterWorkItem><UpdateItem><Name>Mouse</Name><FileSize>42</FileSize>" +
                    "<AdminPrivilegeRequired>true</AdminPrivilegeRequired></UpdateItem><UpdateAction>WA_Install</UpdateAction>" +
                    "</UpdaterWorkItem></WorkList></UpdaterWorkList>");
                UpdaterWorkList list = UpdaterWorkList.LoadFromFile(typeof(UpdaterWorkList), manifest) as UpdaterWorkList;
                UpdaterWorkItem item = list.WorkList.Single();
                Assert.Equal("Mouse", item.UpdateItem.Name);
                Assert.Equal(42, item.UpdateItem.FileSize);
                Assert.True(item.UpdateItem.AdminPrivilegeRequired);
                Assert.Equal(UpdaterWorkAction.WA_Install, item.UpdateAction);
                // The manifest has no CompressedLaunchApp element, so an absent element is
                // expected to read as an empty string, not null.
                Assert.Equal("", item.UpdateItem.CompressedLaunchApp);

                File.WriteAllText(manifest, "not a manifest");
                // Unparsable content must yield null instead of an exception.
                Assert.Null(UpdaterWorkList.LoadFromFile(typeof(UpdaterWorkList), manifest));
            }
            finally
            {
                File.Delete(manifest);
            }
        }

        [Fact]
        public void CurrentIsWrittenAndReadBack()
        {
            string config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // XDG_CONFIG_HOME points at a fresh folder, so Current starts as null and the saved
            // file lands where the test can find it; the old value is restored afterwards.
            string saved = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            try
            {
                Assert.Null(UpdaterWorkList.Current);
                UpdaterWorkList list = new UpdaterWorkList();
                list.Add(Item("Mouse", 1, 10, UpdaterWorkAction.WA_DoNothing));
                UpdaterWorkList.Current = list;
                Assert.Equal("Mouse", UpdaterWorkList.Current.WorkList.Single().UpdateItem.Name);
                Assert.True(File.Exists(Path.Combine(config, "Ixtelin/Synapse/Updates/UpdaterWorkList.Current.xml")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", saved);
                Directory.Delete(config, true);
            }
        }

        [Fact]
        public void ExpandVariablesExpandsSpecialFoldersAndEnvironmentVariables()
        {
            string applicationData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // A special-folder name resolves through GetFolderPath, while %HOME% falls back to the
            // plain environment variable.
            Assert.Equal(applicationData + "/Keyboard", SpecialFolder.ExpandVariables("%applicationdata%/Keyboard"));
            Assert.Equal(Environment.GetEnvironmentVariable("HOME") + "/x", SpecialFolder.ExpandVariables("%HOME%/x"));
            Assert.Equal("", SpecialFolder.ExpandVariables(""));
        }

        [Fact]
        public void InstallListKeepsWorkInPriorityOrderAndCountsProgress()
        {
            UpdaterWorkList list = new UpdaterWorkList();
            list.Add(Item("Late", 2, 100, UpdaterWorkAction.WA_Install));
            list.Add(Item("Skipped", 0, 1000, UpdaterWorkAction.WA_DoNothing));
            list.Add(Item("EarlyA", 1, 50, UpdaterWorkAction.WA_Install));
            list.Add(Item("EarlyB", 1, 50, UpdaterWorkAction.WA_Uninstall));

            AIOUpdates updates = new AIOUpdates(list, "", null);
            // The WA_DoNothing item is left out, lower priority comes first, and the
            // equal-priority items keep their insertion order.
            Assert.Equal(new[] { "EarlyA", "EarlyB", "Late" }, updates.Items.Select(item => item.WorkItem.UpdateItem.Name));
            Assert.False(updates.AdminRequired);
            updates.RunningCount = 50;
            // Progress is measured against the sizes of the included items: 100+50+50 = 200, and
            // 50/200 gives 25. The skipped item's 1000 does not count.
            Assert.Equal(25, updates.RunningPercent);
            // With nothing to do, progress reads as 100 rather than dividing by zero.
            Assert.Equal(100, new AIOUpdates(new UpdaterWorkList(), "", null).RunningPercent);

            updates.CompleteItem(updates.Items[0].WorkItem);
            updates.InstallationCompleted();
            // After InstallationCompleted, the source list is expected to show three required
            // items and one completed, with the overall result Failed.
            Assert.Equal(3, list.UpdatesRequired);
            Assert.Equal(1, list.UpdatesCompleted);
            Assert.Equal(UpdaterOverallResult.UR_Failed, list.UpdateResult);
        }

        [Fact]
        public void SynapseIniRebootFlagIsRead()
        {
            string ini = Path.Combine(Path.GetTempPath(), "Synapse.ini");
            // File.Delete does not throw for a missing file, so this guarantees the no-file case.
            File.Delete(ini);
            Assert.False(GetPrivateProfile.SynapseGetReboot());
            // Only the Reboot key under [Setup] decides the result, so the 0 under [Other] must
            // not win.
            File.WriteAllText(ini, "[Other]\nReboot=0\n[Setup]\nReboot=1\n");
            try
            {
                Assert.True(GetPrivateProfile.SynapseGetReboot());
            }
            finally
            {
                File.Delete(ini);
            }
        }
    }
}
