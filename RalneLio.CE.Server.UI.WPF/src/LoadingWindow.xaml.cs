/*
 * Drives the startup screen: once loaded, it starts Init with Messager as its state callback and
 * shows each stage as text in MessageLabel. When Init reports no configuration, Messager waits for
 * the network and then passes the window to UpdateService.Get, which reports back through the
 * explicit IGetMessager members. A missing update package leads to the authorization dialog, and a
 * ready one leads to WindowManager.Update. Repeated connection failures reveal the authorize
 * button, whose click stops Init and opens the same dialog. Success opens MainWindow and closes
 * this window, while declined prompts, update errors and cancelled dialogs shut the application
 * down.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using RalneLio.CE.Server.Internet;
using RalneLio.CE.Server.Internet.Update;
using static RalneLio.CE.Server.Manager;

namespace RalneLio.CE.Server.UI.WPF
{
    /// <summary>
    /// LoadingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoadingWindow : Window, UpdateService.IGetMessager
    {
        /// <summary>
        /// Deadline for revealing the authorize button during connection failures. It is null until
        /// the first failure after ConnectStart, then eight seconds after that failure, then
        /// DateTime.MaxValue once the button has been shown, so it is not shown again.
        /// </summary>
        private DateTime? AllowSetTime; 
        public LoadingWindow()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The alpha flag is set before Init.Start, so it is already in place for any update
            // check that Messager starts later.
            if (File.Exists(FileManager.BaseDirectory + "alpha.alpha"))
            {
                UpdateCaller.Alpha = true;
            }
            MessageOutput("正在解析环境配置.....");
            Init.Start(Messager);
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Init.Exit();
            App.Current.Shutdown();
        }
        private void AuthorizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Only a true result from Init.Stop hides the button and opens the dialog; otherwise
            // the click does nothing.
            if (Init.Stop())
            {
                this.AuthorizeButton.Visibility = Visibility.Hidden;
                Authorize();
            }
        }
        /// <summary>
        /// Receives every Init stage. Show, new windows and message boxes are wrapped in Invoke,
        /// while the Thread.Sleep calls block whichever thread calls this callback.
        /// </summary>
        private void Messager(Init.State state, object arg, Exception e)
        {
            switch (state)
            {
                case Init.State.Start:

                    this.Invoke(() =>
                    {
                        MessageOutput("正在解析环境配置.....");
                        this.Show();
                    });
                    break;
                case Init.State.NotConfig:
                    MessageOutput("程序尚未授权,正在检查联网状态(授权需要网络在线).....");
                    // Polls every two seconds with no limit, so the update check waits until
                    // InternetManager.Ping is true.
                    while (!InternetManager.Ping)
                    {
                        System.Threading.Thread.Sleep(2000);
                    }
                    MessageOutput("当前处于在线状态,正在检查程序版本.....");
                    
                    // The window itself is the progress receiver, and the outcome arrives in one
                    // of the End members below.
                    UpdateService.Get(this);
                    
                    break;
                case Init.State.CoreUpdateStart:
                    MessageOutput("正在升级系统数据库.....");
                    break;
                case Init.State.ConnectStart:
                    MessageOutput("正在尝试连接餐饮数据库.....");
                    this.AllowSetTime = null;
                    break;
                case Init.State.ConnectFail:
                    // The first failure sets the deadline eight seconds ahead. If failures keep
                    // arriving two seconds apart, those at 2, 4, 6 and 8 seconds fail the strict
                    // comparison and the one at 10 seconds reveals the button.
                    if (!AllowSetTime.HasValue)
                    {
                        this.AllowSetTime = DateTime.Now.AddSeconds(8);
                        MessageOutput("连接失败,将继续尝试连接餐饮软件数据库.....\r\n" + e.Message);
                    }
                    else if (DateTime.Now > this.AllowSetTime)
                    {
                        this.AuthorizeButton.Invoke(() =>
                            {
                                AuthorizeButton.Visibility = Visibility.Visible;
                            });
                        this.AllowSetTime = DateTime.MaxValue;
                    }
                    // Pauses two seconds on every failure, which also paces the deadline check.
                    System.Threading.Thread.Sleep(2000);
                    break;
                case Init.State.UpdateStart:
                    MessageOutput("正在更新餐饮数据库.....");
                    break;
                case Init.State.SettingStart:
                    MessageOutput("正在载入系统参数.....");
                    break;
                case Init.State.Succeed:
                    this.Invoke(OpenMainWindow);
                    break;
                case Init.State.Fail:
                    this.Invoke(() =>
                    {
                        // Yes reopens authorization and No ends the application.
                        if (MessageBox.Show(this, e.Message + "\r\n\r\n初始化环境错误,是否重新配置?", "初始化错误", MessageBoxButton.YesNo)
                            == MessageBoxResult.Yes)
                        {
                            Authorize();
                        }
                        else
                        {
                            App.Current.Shutdown();
                        }
                    });
                    break;
            }
        }
        private bool Authorize()
        {
            this.Hide();
            AuthorizeWindow window = new AuthorizeWindow();
            bool? result = window.ShowDialog();
            // A null dialog result is treated like false, so the application shuts down.
            if (result ?? false)
            {
                WindowManager.Restart();
                return true;
            }
            else
            {
                App.Current.Shutdown();
                return false;
            }
        }
        private void OpenMainWindow()
        {
            var window = new MainWindow();
            window.Show();
            this.Close();
        }
        private void MessageOutput(string message)
        {
            this.MessageLabel.InvokeCheck(() =>
            {
                ((TextBlock)this.MessageLabel.Content).Text = message;
            });
        }

        void UpdateService.IGetMessager.UpdaterDownload(int progress)
        {
            // Only negative progress produces a message; non-negative values leave the label
            // unchanged.
            if (progress < 0)
                MessageOutput("正在下载更新器.....");
        }

        void UpdateService.IGetMessager.UpdaterEnd()
        {
            MessageOutput("更新器已更新完成!");
        }

        void UpdateService.IGetMessager.Download(int progress)
        {
            if (progress < 0)
                MessageOutput("正在下载程序升级包.....");
        }

        void UpdateService.IGetMessager.Unzip()
        {
            MessageOutput("升级包已下载完成,正在解压缩.....");
        }

        void UpdateService.IGetMessager.End(Exception exception)
        {
            this.Invoke(() =>
            {
                MessageBox.Show(this, "对不起,更新程序出错了,程序将退出!\r\n请检查网络连接或用户的操作权限.\r\n" + exception.Message);
                App.Current.Dispatcher.InvokeShutdown();
            });
        }

        void UpdateService.IGetMessager.End(string packageDirectory, string backupDirectory)
        {
            // A null package directory leads straight to the authorization dialog instead of an
            // update.
            if (packageDirectory == null)
            {
                this.Invoke(() => 
                {
                    this.Authorize();
                });
                return;
            }
            MessageOutput("升级包已就绪,程序随后将重启以执行更新操作!");
            WindowManager.Update(packageDirectory, backupDirectory);
        }
    }
}
