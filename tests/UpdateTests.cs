/*
 * Tests UpdateService.Get, with this class acting as the messager and recording each callback in
 * call order. The End overload that receives paths also keeps them for the file checks. Each test
 * serves its own files and then compares the recorded sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RalneLio.CE.Server.Internet.Update;
using Xunit;

namespace RalneLio.CE.Tests
{
    /// <summary>
    /// Auto update through UpdateService.Get, against the update stand-in.
    /// </summary>
    public class UpdateTests : UpdateService.IGetMessager
    {
        /// <summary>
        /// xunit creates a new instance for each fact, so each test starts with an empty list.
        /// </summary>
        readonly List<string> calls = new List<string>();
        string package, backup;

        [Fact]
        public void WithNoNewerVersionTheCheckEndsWithNothingToApply()
        {
            TestHosts.ServeUpdates("1.0.0.0.zip");
            Assert.False(UpdateService.Get(this));
            Assert.Equal(new[] { "End:" }, calls);
            Assert.Null(package);
        }

        [Fact]
        public void ANewerVersionIsDownloadedAndUnzippedForTheUpdater()
        {
            TestHosts.ServeUpdates("0.9.0.0.zip", "1.5.0.0.zip");
            Assert.True(UpdateService.Get(this));

            // The directory is named as the current version, "_", then the served version.
            var scope = UpdateService.Version + "_1.5.0.0";
            Assert.Equal(new[] { "Download", "Unzip", "End:" + UpdateService.PackageDirectory + scope + "\\" }, calls);
            Assert.Equal(UpdateService.BackupDirectory + scope + ".Backup\\", backup);
            Assert.Equal("program 1.5.0.0.zip", File.ReadAllText(package + "RalneLio.CE.Server.UI.WPF.exe"));
            Assert.Equal("template 1.5.0.0.zip", File.ReadAllText(package + "Store\\ce.sourcedb3"));
        }

        [Fact]
        public void ANewerUpdaterReplacesUpdateExe()
        {
            // The version of an updater file comes from its name: "2.0.0.0.Update.exe" sets
            // UpdaterVersion to 2.0.0.0.
            TestHosts.ServeUpdates("2.0.0.0.Update.exe");
            try
            {
                UpdateService.Get(this);

                Assert.Equal(new[] { "UpdaterDownload", "UpdaterEnd", "End:" }, calls);
                Assert.Equal("updater 2.0.0.0.Update.exe", File.ReadAllText(UpdateService.UpdaterPath));
                Assert.Equal("2.0.0.0", UpdateService.UpdaterVersion);
                // Nothing matching "*.Update.exe*" may be left in the base directory.
                Assert.Empty(Directory.GetFiles(FileManager.BaseDirectory, "*.Update.exe*"));
            }
            finally
            {
                // Deletes the written updater and clears its version, so other tests start without
                // one.
                File.Delete(UpdateService.UpdaterPath);
                UpdateService.UpdaterVersion = null;
            }
        }

        // The windows show the updater download only for a negative progress, its start.
        void UpdateService.IGetMessager.UpdaterDownload(int progress) { if (progress < 0) calls.Add("UpdaterDownload"); }
        void UpdateService.IGetMessager.UpdaterEnd() { calls.Add("UpdaterEnd"); }
        void UpdateService.IGetMessager.Download(int progress) { calls.Add("Download"); }
        void UpdateService.IGetMessager.Unzip() { calls.Add("Unzip"); }
        /// <summary>
        /// A failure is recorded with "End!" and the exception, so a mismatch shows it in the
        /// assertion output.
        /// </summary>
        void UpdateService.IGetMessager.End(Exception exception) { calls.Add("End!" + exception); }
        void UpdateService.IGetMessager.End(string packageDirectory, string backupDirectory)
        {
            calls.Add("End:" + packageDirectory);
            package = packageDirectory;
            backup = backupDirectory;
        }
    }
}
