/*
 * Process-level helpers for the WPF host: a depth-first visual-tree search, per-user autostart
 * through the registry Run key, and the restart and self-update paths. The Run value is named
 * after the executable without its extension and holds the full program path. Restart and Update
 * release App.mutex so the new process passes its single-instance check, then shut the application
 * down through its dispatcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace RalneLio.CE.Server.UI.WPF
{
    /// <summary>
    /// 窗口与程序的管理
    /// </summary>
    public static class WindowManager
    {
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        static string RunName { get { return Path.GetFileNameWithoutExtension(FileManager.Location); } }

        /// <summary>
        /// 查找可视树中第一个 T 类型的子元素
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Pre-order depth-first: a child is tested, then its whole subtree, before the next
            // sibling.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var result = child as T ?? FindChild<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// 是否已设为开机自动启动
        /// </summary>
        public static bool AutoRunGet()
        {
            // A missing key or a non-string value counts as off; a stored path that differs only
            // in letter case still counts as on.
            using (var key = Registry.CurrentUser.OpenSubKey(RunKey))
                return key != null && string.Equals(key.GetValue(RunName) as string, FileManager.Location, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 设置开机自动启动，成功返回 null，失败返回异常
        /// </summary>
        public static Exception AutoRunSet(bool isRun)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(RunKey))
                {
                    // Passing false lets turning autostart off succeed when no value was ever
                    // written.
                    if (isRun) key.SetValue(RunName, FileManager.Location);
                    else key.DeleteValue(RunName, false);
                }
                return null;
            }
            catch (Exception e)
            {
                return e;
            }
        }

        /// <summary>
        /// 启动更新器执行升级，并退出程序
        /// </summary>
        public static void Update(string packageDirectory, string backupDirectory)
        {
            // Trailing backslashes are trimmed because "C:\pkg\" inside quotes would end with \"
            // and escape the closing quote.
            Process.Start(FileManager.Path("Update.exe"), string.Format("\"main={0}\" \"source={1}\" \"backup={2}\"",
                Path.GetFileName(FileManager.Location), packageDirectory.TrimEnd('\\'), backupDirectory.TrimEnd('\\')));
            App.mutex.Close();
            Manager.Init.Exit();
            Shutdown();
        }

        /// <summary>
        /// 重启程序
        /// </summary>
        public static void Restart()
        {
            App.mutex.Close();
            Process.Start(FileManager.Location);
            Shutdown();
        }

        static void Shutdown()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => Application.Current.Shutdown()));
        }
    }
}
