/*
 * Checks for and stages program updates in the background. Start accepts one messager and queues
 * Get, which asks the update host for a newer updater and for a package for the current version,
 * reporting progress through IGetMessager. A newer updater replaces Update.exe in place. A package
 * is downloaded once as a zip and unpacked into a fresh folder, and the unpack and backup paths go
 * to the messager's End. Whenever Get returns false, another check is scheduled 5 seconds later.
 */
using Ionic.Zip;
using RalneLio.CE.Server.Internet.Update.Entity;
using RalneLio.CE.Server.Schedule;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
namespace RalneLio.CE.Server.Internet.Update
{
    public class UpdateService
    {
        public static string Version = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion;

        public static readonly string UpdaterPath = FileManager.BaseDirectory + "Update.exe";
        /// <summary>
        /// Null when Update.exe is missing, which makes any non-empty updaterVersion from the
        /// server count as different.
        /// </summary>
        public static string UpdaterVersion = File.Exists(UpdaterPath) ? FileVersionInfo.GetVersionInfo(UpdaterPath).FileVersion : null;

        public static readonly string PackageDirectory = FileManager.BaseDirectory + @"Update\Package\";
        public static readonly string BackupDirectory = FileManager.BaseDirectory + @"Update\Backup\";
        public interface IGetMessager
        {
            void UpdaterDownload(int progress);
            void UpdaterEnd();
            void Download(int progress);
            void Unzip();
            void End(Exception exception);
            void End(string packageDirectory, string backupDirectory);
        }

        static object Lock=new object();
        static IGetMessager ServiceGetMessager;
        /// <summary>
        /// Only the first messager is accepted; nothing here clears it, so later calls return false
        /// and start nothing.
        /// </summary>
        public static bool Start(IGetMessager messager)
        {
            lock (Lock)
            {
                if (ServiceGetMessager != null)
                {
                    return false;
                }
                ServiceGetMessager = messager;
            }
            ThreadPool.QueueUserWorkItem(Get);
            return true;
        }
        /// <summary>
        /// Scheduler entry point: it retries every 5 seconds for as long as Get returns false.
        /// </summary>
        private static void Get(object taskTime)
        {
            if (!Get(ServiceGetMessager) )
            {
                ScheduleManager.Add(DateTime.Now.AddSeconds(5), Get);
            }
        }
        /// <summary>
        /// Returns true only when a package has been unpacked. The no-update branch also falls
        /// through to false, so checks continue on the 5 second schedule.
        /// </summary>
        public static bool Get(IGetMessager messager)
        {
            try
            {
                check.result result = UpdateCaller.check(new check(Version, UpdaterVersion));
                if (!string.IsNullOrEmpty(result.updaterVersion) && result.updaterVersion != UpdaterVersion)
                {
                    messager.UpdaterDownload(-1);
                    // The file is downloaded under a versioned name first, so the current
                    // Update.exe is deleted only once the new file is on disk.
                    string localTemp = FileManager.BaseDirectory + result.updaterVersion + ".Update.exe";
                    WebManager.Download(result.updaterFile, localTemp, true);
                    if (File.Exists(UpdaterPath))
                        File.Delete(UpdaterPath);
                    File.Move(localTemp, UpdaterPath);
                    UpdaterVersion = result.updaterVersion;
                    messager.UpdaterEnd();
                    string[] downTemps = Directory.GetFiles(FileManager.BaseDirectory, "*.Update.exe.downtemp");
                    foreach (string path in downTemps)
                    {
                        File.Delete(path);
                    }
                }
                if (result.from == result.to || string.IsNullOrEmpty(result.file))
                {
                    messager.End(null, null);
                }
                else
                {
                    messager.Download(-1);
                    if (!Directory.Exists(PackageDirectory))
                    {
                        Directory.CreateDirectory(PackageDirectory);
                    }
                    if (!Directory.Exists(BackupDirectory))
                    {
                        Directory.CreateDirectory(BackupDirectory);
                    }   
                    // For example, from 1.0.1 and to 1.0.3 give 1.0.1_1.0.3, which names the zip
                    // and both folders.
                    string versionScope = result.from + "_" + result.to;
                    //下载
                    string zipPath = PackageDirectory + versionScope + ".zip";
                    // An existing zip for the same range is reused rather than downloaded again.
                    if (!File.Exists(zipPath))
                    {
                        WebManager.Download(result.file, zipPath, true);
                    }
                    messager.Unzip();
                    //解压
                    string UpdateDirectory = PackageDirectory + versionScope + @"\";
                    
                    // Cleared first so the extraction starts from an empty folder.
                    if (Directory.Exists(UpdateDirectory))
                        Directory.Delete(UpdateDirectory,true);
                    using (ZipFile z = ZipFile.Read(zipPath))
                    {
                        z.ExtractAll(UpdateDirectory);
                    }
                    string BackupFolderName = BackupDirectory +versionScope+ ".Backup\\";
                    // Only a stale backup folder is removed; the path is passed on without the
                    // folder being created.
                    if (Directory.Exists(BackupFolderName))
                        Directory.Delete(BackupFolderName,true);
                   
                    messager.End(UpdateDirectory, BackupFolderName);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogHelper.Exception("检查升级程序时发生了异常", e);
                // Reporting the error is wrapped separately so a failing messager cannot throw out
                // of here; false is returned either way.
                try
                {
                    messager.End(e);
                }
                catch { }
            }
            return false;
        }
    }
}
