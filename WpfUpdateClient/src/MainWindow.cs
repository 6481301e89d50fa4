/*
 * Runs a file updater on a worker thread as soon as the window loads: Start reads key=value
 * arguments through Analyze, then waits through UpdateBefore until the installed main program has
 * exited. It then moves the existing copies of the package's files into a backup tree and moves
 * the package files into the application directory. On success it deletes the package directory
 * and launches the main program. On failure it copies the backups back over the installed files.
 * Analyze must run first because it sets the three path fields that every later step concatenates,
 * and all status text reaches the window through MessageOutput.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Reflection;

namespace WpfUpdateClient {
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window {

        string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Set by Analyze; the two directories are given a trailing backslash there so later
        /// Substring calls yield relative paths.
        /// </summary>
        string MainExe;
        string SourceDirectory;
        string BackupDirectory;


        public MainWindow() {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Start runs on a pool thread so the waiting and file moves never block the window,
            // which is why all UI updates go through MessageOutput.
            ThreadPool.QueueUserWorkItem(new WaitCallback(Start));
        }

        #region 更新事务:

        /// <summary>
        /// Returns null on success or an error message. Only arguments with '=' after their first
        /// character are kept, and a repeated key keeps its last value.
        /// </summary>
        string Analyze() {
            var args = new System.Collections.Generic.Dictionary<string, string>();
            int pos;
            foreach ( string arg in App.Args ) {
                pos = arg.IndexOf('=');
                if ( pos > 0 ) {
                    args[arg.Substring(0, pos)] = arg.Substring(pos + 1);
                }
            }

            // The assignment inside the condition stores the value, and short-circuiting skips it
            // when the key is absent.
            if ( !args.ContainsKey("main") || string.IsNullOrEmpty(this.MainExe = args["main"]) ) {
                return "更新失败,升级参数中未提供入口程序文件名.....";
            }
            if ( !args.ContainsKey("source") || string.IsNullOrEmpty(this.SourceDirectory = args["source"]) ) {
                return "更新失败,升级参数中未提供升级包所在路径.....";
            }
            if ( !args.ContainsKey("backup") || string.IsNullOrEmpty(this.BackupDirectory = args["backup"]) ) {
                return "更新失败,升级参数中未指定备份路径.....";
            }


            // For example, "source=D:\pkg" becomes "D:\pkg\", so
            // "D:\pkg\bin\a.dll".Substring(length) gives "bin\a.dll".
            if ( this.SourceDirectory[this.SourceDirectory.Length - 1] != '\\' ) {
                this.SourceDirectory += '\\';
            }
            if ( this.BackupDirectory[this.BackupDirectory.Length - 1] != '\\' ) {
                this.BackupDirectory += '\\';
            }
            return null;
        }

        /// <summary>
        /// Returns an error only when the package lacks the main program. It then polls once a
        /// second while any process runs from the installed main program's path, and processes
        /// whose MainModule throws are skipped.
        /// </summary>
        string UpdateBefore() {

            if(!File.Exists(this.SourceDirectory + this.MainExe)) {
                return "更新失败,在升级文件的目录中未找到主程序.....";
            }
         

            string mainFile = this.BaseDirectory + this.MainExe;
            if( File.Exists(mainFile)) {
                string mainName = Path.GetFileNameWithoutExtension(this.MainExe);
                try {
                    bool waiting;
                    do {
                        waiting = false;
                        foreach ( var p in Process.GetProcessesByName(mainName) ) {
                            try {
                                // This is an exact string comparison of full paths, so only the
                                // copy in BaseDirectory counts.
                                if ( p.MainModule.FileName == mainFile ) {
                                    this.MessageOutput("正在等待程序 " + this.MainExe + " 退出.....");
                                    System.Threading.Thread.Sleep(1000);
                                    waiting = true;
                                }
                            }
                            catch {
                            }
                        }
                    } while ( waiting );
                }
                catch ( Exception ex ) {
                    // An enumeration failure is reported, and the update goes ahead rather than
                    // aborting.
                    this.MessageOutput(
                        "检测目标程序是否在运行时发生异常，将尝试执行更新.....\r\n"
                        + ex.Message);
                }
            }
            return null;
        }

        /// <summary>
        /// Moves, rather than copies, each installed file that the package will replace. Files new
        /// to the installation are not recorded. Each move is recorded so Start can restore it.
        /// </summary>
        void Backup(string[] sourceFiles, ref List<string> backupFiles) {
            this.MessageOutput("正在备份本次更新涉及的文件.....");

            string file, currentFile, backupFile, directory;
            foreach ( string source in sourceFiles ) {
                file = source.Substring(this.SourceDirectory.Length);
                currentFile = this.BaseDirectory + file;

                if(System.IO.File.Exists(currentFile)) {
                    backupFile = this.BackupDirectory + file;
                    if (System.IO.File.Exists(backupFile)) {
                        // File.Move fails when the destination exists, so a stale backup is
                        // removed first.
                        System.IO.File.Delete(backupFile);
                    }
                    else {
                        directory = System.IO.Path.GetDirectoryName(backupFile);
                        if(!System.IO.Directory.Exists(directory)) {
                            System.IO.Directory.CreateDirectory(directory);
                        }
                    }
                    System.IO.File.Move(currentFile, backupFile);

                    backupFiles.Add(backupFile);
                }     
            }
        }
        /// <summary>
        /// Relies on Backup having moved the old files away, since File.Move throws if the target
        /// still exists. The package directory is deleted only after every move succeeds.
        /// </summary>
        void Update(string[] sourceFiles) {
            this.MessageOutput("正在更新程序.....");

            string targetFile, directory;
            foreach ( string source in sourceFiles ) {
                try {
                    targetFile = this.BaseDirectory + source.Substring(this.SourceDirectory.Length);
                    directory = System.IO.Path.GetDirectoryName(targetFile);
                    if(!System.IO.Directory.Exists(directory)) {
                        System.IO.Directory.CreateDirectory(directory);
                    }
                    System.IO.File.Move(source, targetFile);
                }
                catch(Exception ex ) {
                    // The wrapper names the failing file, and the message becomes part of the
                    // error shown by Start.
                    throw new ApplicationException("更新 " + source + " 文件失败.\r\n" + ex.Message, ex);
                }
            }
            System.IO.Directory.Delete(this.SourceDirectory, true);
        }

        void Start(Object o) {
            // UpdateBefore runs only when Analyze returned null.
            string error = Analyze() ?? UpdateBefore();

            if ( error != null ) {
                this.Exit(error);
                return;
            }

            List<string> backupFiles = new List<string>();
            try {
                // One listing is shared by Backup and Update so both work on the same set of
                // files.
                var sourceFiles = System.IO.Directory.GetFiles(this.SourceDirectory, "*", SearchOption.AllDirectories);

                // The list is filled in place, so if Backup throws partway, the catch below still
                // restores the files already moved.
                Backup(sourceFiles, ref backupFiles);

                Update(sourceFiles);

                try {
                    this.MessageOutput("更新完成,将退出更新器并启动主程序.....");
                    new Process {
                        // UseShellExecute is false, so the executable is started directly.
                        StartInfo = { FileName = this.BaseDirectory + this.MainExe, UseShellExecute = false }
                    }.Start();

                    Exit();
                }
                catch ( Exception ex ) {
                    this.Exit("更新完成,但启动更新程序时失败了!\r\n" + ex.Message);
                }
            }
            catch(Exception ex) {

                // Restores each backup by copying it over its installed path. The backup directory
                // is deleted only if every copy succeeded, and failed paths are listed in the
                // final message.
                if ( backupFiles.Count > 0 ) {
                    this.MessageOutput("更新失败,正在还原已更新的文件.....");
                    StringBuilder sb = new StringBuilder();

                    foreach ( var file in backupFiles ) {
                        try {
                            System.IO.File.Copy(file, this.BaseDirectory + file.Substring(this.BackupDirectory.Length), true);
                        }
                        catch {
                            sb.AppendLine(this.BaseDirectory + file.Substring(this.BackupDirectory.Length));
                        }
                    }
                    if ( sb.Length > 0 ) {
                        this.Exit("对不起,更新程序失败了!\r\n" + ex.Message + "\r\n-- 还原以下文件失败 ---------------------\r\n"
                            + sb);
                        return;
                    }
                    try {
                        System.IO.Directory.Delete(this.BackupDirectory, true);
                    }
                    catch { }
                }

                this.Exit("对不起,更新程序失败了!\r\n" + ex.Message);
            }
        }

        /// <summary>
        /// Shows the error with a countdown of 3, 2 and 1, a second apart, so --count stops the
        /// loop at 0 after three messages, then shuts down.
        /// </summary>
        private void Exit(string error) {
            int count = 3;
            do {
                this.MessageOutput("[将在 " + count + " 秒后退出更新]\r\n" + error);
                System.Threading.Thread.Sleep(1000);
            }
            while ( --count > 0 );

            Exit();
        }
        private void Exit() {
            // Stops the application's dispatcher, which ends the updater even when called from the
            // worker thread.
            Application.Current.Dispatcher.InvokeShutdown();
        }

        #endregion

        /// <summary>
        /// 输出消息.在线程中执行时使用委托提交到UI.
        /// </summary>
        /// <param name="message"></param>
        private void MessageOutput(string message) {
            // The cast requires MessageLabel's Content to be a TextBlock.
            this.MessageOutput(() => {
                ((TextBlock)this.MessageLabel.Content).Text = message;
            });
        }
        private void MessageOutput(Action message) {
            // On the UI thread the action runs directly; otherwise Invoke blocks the worker until
            // the UI has applied it.
            if ( this.MessageLabel.CheckAccess() ) {
                message();
                return;
            }
            this.MessageLabel.Dispatcher.Invoke(message);
        }
        /// <summary>
        /// Waits until no other top-level executable in BaseDirectory is running from its own path,
        /// checking once a second.
        /// </summary>
        private void Ready() {
            var files = new System.Collections.Generic.List<KeyValuePair<string, string>>();

            var entryFile = System.Reflection.Assembly.GetEntryAssembly().Location;
            foreach ( string file in System.IO.Directory.GetFiles(this.BaseDirectory, "*.exe", SearchOption.TopDirectoryOnly) ) {
                // Skips the updater's own executable so it never waits on itself.
                if ( file == entryFile ) continue;
                files.Add(new KeyValuePair<string, string>( 
                    System.IO.Path.GetFileNameWithoutExtension(file), 
                    file));
            }
            if ( files.Count > 0 ) {
                bool waiting;
                do {
                    waiting = false;
                    try {
                        foreach ( var file in files ) {
                            foreach ( var p in Process.GetProcessesByName(file.Key) ) {
                                try {
                                    if ( p.MainModule.FileName == file.Value ) {
                                        this.MessageOutput("正在等待程序 " + file.Key + ".exe 退出.....");
                                        waiting = true;
                                        break;
                                    }
                                }
                                catch {
                                }
                            }
                            // A single running match is enough to sleep and rescan from the start.
                            if ( waiting ) break;
                        }
                    }
                    catch ( Exception ex ) {
                        this.MessageOutput(
                            "检测目标程序是否在运行中时发生异常，将尝试执行更新.....\r\n"
                            + ex);
                        // A failure ends the waiting loop entirely instead of retrying.
                        break;
                    }
                    if ( waiting ) {
                        System.Threading.Thread.Sleep(1000);
                    }
                }
                while ( waiting );
            }
        }
    }
}
