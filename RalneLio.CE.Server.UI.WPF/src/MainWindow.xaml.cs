// 项目“CateringElf”的 C# 源文件
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using RalneLio.CE.Network;
using RalneLio.CE.Server;
using RalneLio.CE.Server.Internet;
using RalneLio.CE.Server.Internet.City;
using RalneLio.CE.Server.Internet.Node;
using RalneLio.CE.Server.Internet.Update;
using static RalneLio.CE.Server.Manager;
using RalneLio.CE.Server.Print;

namespace RalneLio.CE.Server.UI.WPF
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window, UpdateService.IGetMessager
	{
		ScrollViewer MessageScrollViewer;

		NotifyIcon NotifyIcon;

		/// <summary>
		/// Starts false, so OnClosing cancels every close and only hides the window; only OnClose
		/// sets it to true, which lets the application actually shut down.
		/// </summary>
		bool TrueClose;

		#region 构造

		public MainWindow()
		{
			this.InitializeComponent();
			this.NameLabel.Content = Setting.Name;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			//初始化控件
			this.MessageScrollViewer = WindowManager.FindChild<ScrollViewer>(this.MessageListBox);
			this.NotifyIcon = new NotifyIcon
			{
				Icon = System.Drawing.SystemIcons.Application,
				Text = this.Title,
				ContextMenu = (System.Windows.Forms.ContextMenu)this.FindResource("NotifyIconContextMenu"),
				Visible = true
			};
			// The WinForms tray click is converted to a WPF MouseButtonEventArgs, with every
			// button other than Left mapped to Right, so OnNotifyIconMouseClick shows the window
			// only for a left click.
			this.NotifyIcon.MouseClick += (s, x) => this.OnNotifyIconMouseClick(s, new System.Windows.Input.MouseButtonEventArgs(
				System.Windows.Input.Mouse.PrimaryDevice, 0, x.Button == MouseButtons.Left ? System.Windows.Input.MouseButton.Left : System.Windows.Input.MouseButton.Right));
			this.IpLabel.Content = "本机：" + IpManager.LocalIP;
			this.VersionLabel.Content = "版本：" + UpdateService.Version;

			if (UpdateCaller.Alpha)
			{
				this.AlphaLabel.Visibility = System.Windows.Visibility.Visible;
			}

			//自动启动
			ThreadPool.QueueUserWorkItem(o =>
			{
				// The auto-run state is read on a pool thread and applied through Invoke. Changing
				// IsChecked raises RunCheckBox_Checked or RunCheckBox_Unchecked, so a changed
				// value also passes through AutoRunChange.
				this.RunCheckBox.Invoke(() => this.RunCheckBox.IsChecked = WindowManager.AutoRunGet());
			});

			//静默启动
			if (StyleSetting.StartMinWindow)
			{
				// Checking the box raises MinCheckBox_Checked, which writes StartMinWindow = true
				// again. Hide leaves the window alive and reachable from the tray icon.
				this.MinCheckBox.IsChecked = true;
				this.Hide();
			}

			//云端报表服务
			CloudReportService.Starting += () => this.Messager("正在启动[报表]...");
			// A null exception is treated as the report module being disabled rather than as a
			// failure. The handler returns true in both cases.
			CloudReportService.StartFail += exce =>
			{
				if (exce == null)
				{
					this.Messager("[报表]模块未启用！");
				}
				else
				{
					this.Messager("启动[报表]的服务失败，稍候将继续尝试启动！(信息：{0})",
						exce.Message);
				}
				return true;
			};
			CloudReportService.Started += () =>
			{
				this.ReportLabel.Invoke(() => this.ReportLabel.Content = "报表：开启");
				this.Messager("[报表]服务启动完成！");
			};
			CloudReportService.Executing += date => this.Messager(
				"正在统计[{0:yyyy-MM-dd}]的报表...", date);
			CloudReportService.ExecuteFail += (date, exce, taskTime) => this.Messager(
				"统计[{0:yyyy-MM-dd}]的报表失败,将在[{2:HH:mm:ss}]继续尝试统计(信息:{1}).",
				date, exce.Message, taskTime);
			// The changed flag only picks between the two texts. For example, with no new data the
			// second text is used, still followed by the next run time formatted as HH:mm:ss.
			CloudReportService.Executed += (date, changed, taskTime) => this.Messager(changed ?
				"完成[{0:yyyy-MM-dd}]的报表统计，将在{1:HH:mm:ss}进行下一次统计。" :
				"完成[{0:yyyy-MM-dd}]的报表统计(无新数据)，将在{1:HH:mm:ss}进行下一次统计。", date, taskTime);

			//打印机服务
			PrinterManager.StateChange += this.ShowPrintState;

			//子机接收服务
			NodeReceiver.Manager.StateChange += b => this.ReceiveLabel.InvokeCheck(
				() => this.ReceiveLabel.Content = b ? "接收：开启" : "接收：关闭");

			//开启互联网管理器
			InternetManager.ConnectionChanged += b => this.InternetLabel.Invoke(
				() => this.InternetLabel.Content = b ? "网络：在线" : "网络：断线");
			this.Messager("正在检查网络环境...");
			// The window itself is passed in, and it implements UpdateService.IGetMessager through
			// the explicit members further down.
			InternetManager.Start(this);
		}

		void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			// Reuses the tray menu's exit path, so TrueClose is set before shutdown begins.
			this.OnClose(sender, e);
		}

		#endregion

		#region 打印机状态显示

		/// <summary>
		/// 显示打印机状态
		/// </summary>
		public void ShowPrintState(PrinterState state)
		{
			// Any state other than PrinterState.Normal is shown as abnormal.
			this.PrintLabel.InvokeCheck(() => PrintLabel.Content = state == PrinterState.Normal ?
				"打印：正常" : "打印：异常");
		}

		#endregion

		#region 信息显示

		/// <summary>
		/// 显示信息
		/// </summary>
		public void Messager(string message)
		{
			this.MessageListBox.Items.InvokeCheck(() =>
			{
				var items = this.MessageListBox.Items;
				items.Add(DateTime.Now.ToString("HH:mm:ss") + ' ' + message);

				//防止列表过长发生的不响应问题
				if (items.Count > 50)
				{
					// The oldest line is dropped once the count passes 50. Adding the 51st entry
					// removes the first, so the list settles at 50 items.
					items.RemoveAt(0);
				}

				//鼠标不在可视范围内才滚动，防止误操作
				if (!MessageScrollViewer.IsMouseOver)
				{
					//滚动条置底
					MessageScrollViewer.ScrollToEnd();
				}
			});
		}

		/// <summary>
		/// 显示信息
		/// </summary>
		public void Messager(string format, params object[] arg)
		{
			// Message text goes through string.Format, so literal braces must be doubled. A
			// placeholder index beyond the supplied arguments throws FormatException.
			this.Messager(string.Format(format, arg));
		}

		#endregion

		#region 关闭事件

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			//假关闭
			if (!this.TrueClose)
			{
				e.Cancel = true;
				this.Hide();
			}
		}

		protected override void OnClosed(EventArgs e)
		{
			//退出时移除托盘图标
			if (this.NotifyIcon != null) this.NotifyIcon.Dispose();
			base.OnClosed(e);
		}

		/// <summary>
		/// notifyIcon的按键点击事件
		/// </summary>
		public void OnNotifyIconMouseClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				this.Show();
			}
		}

		/// <summary>
		/// notifyIcon菜单项的打开菜单
		/// </summary>
		public void OnNotifyIconMenuItemOpenClick(object sender, EventArgs e)
		{
			this.Show();
		}

		/// <summary>
		/// notifyIcon菜单项的关闭菜单
		/// </summary>
		public void OnClose(object sender, EventArgs e)
		{
			//强行退出
			this.TrueClose = true;
			// TrueClose is set above so that the Closing raised when Shutdown closes windows is
			// not cancelled by OnClosing.
			App.mutex.Close();
			//优先关闭所有扩展与窗口
			Init.Exit();
			//关闭应用程序释放资源
			System.Windows.Application.Current.Shutdown();
		}

		/// <summary>
		/// 退出登录：重置授权并重启，重启后进入首次授权
		/// </summary>
		private void LogoutButton_Click(object sender, RoutedEventArgs e)
		{
			// Resets the stored state first, then restarts, so the next start sees a reset
			// application.
			Init.Reset();
			WindowManager.Restart();
		}

		#endregion

		#region Updater升级回调接口实现

		void UpdateService.IGetMessager.UpdaterDownload(int progress)
		{
			// A negative progress marks the start of the download. Non-negative progress values
			// produce no message.
			if (progress < 0)
			{
				this.Messager("检测到新的更新器版本,系统正在下载.....");
			}
		}

		void UpdateService.IGetMessager.UpdaterEnd()
		{
			this.Messager("更新器已更新完毕!");
		}

		#endregion

		#region 正式升级回调接口实现

		void UpdateService.IGetMessager.Download(int progress)
		{
			//刚开始升级,修改版本信息
			if (progress < 0)
			{
				// The label keeps the upgrading text, because no callback in this window sets it
				// back.
				this.VersionLabel.Invoke(() => this.VersionLabel.Content = "版本：升级中...");
				this.Messager("检测到新的程序版本,系统正在下载.....");
			}
		}

		void UpdateService.IGetMessager.Unzip()
		{
			this.Messager("新版本的升级包已下载完成,正在尝试对其解压缩....");
		}

		void UpdateService.IGetMessager.End(Exception exception)
		{
			this.Messager("获得新版本的升级包失败了,之后将重新尝试升级....\r\n" + exception.Message);
		}

		void UpdateService.IGetMessager.End(string packageDirectory, string backupDirectory)
		{
			// A null package directory ends the update silently.
			if (packageDirectory != null)
			{
				//升级已下载成功并解压成功
				this.Messager("对新版本的升级已准备就绪!");
				//延时3S重启以便操作员阅读信息
				for (var second = 3; second > 0; second--)
				{
					// The countdown runs for 3, 2 and 1. Each step sleeps one second on the
					// calling thread, so WindowManager.Update runs about three seconds after the
					// ready message.
					this.Messager("将在 {0} 秒后重启餐饮精灵以执行升级!", second);
					//不能使用Task,否则程序关闭以后Task2,3依然运行
					System.Threading.Thread.Sleep(1000);
				}
				//重启执行脚本升级
				WindowManager.Update(packageDirectory, backupDirectory);
			}
		}

		#endregion

		#region 自动启动        

		private void RunCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			this.AutoRunChange(true);
		}

		private void RunCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			this.AutoRunChange(false);
		}

		private void AutoRunChange(bool isRun)
		{
			// The checkbox stays disabled until the background AutoRunSet finishes, so toggles
			// cannot overlap, and a change made while it is disabled (the revert) starts none.
			if (!this.RunCheckBox.IsEnabled) return;
			// Disabling the box before queuing the work is what makes the guard above reject
			// re-entry.
			this.RunCheckBox.IsEnabled = false;
			ThreadPool.QueueUserWorkItem(delegate(object o)
			{
				// AutoRunSet reports failure by returning the exception, and returns null on
				// success.
				var exception = WindowManager.AutoRunSet(isRun);
				if (exception != null)
				{
					// The box is reverted while it is still disabled, so the resulting Checked or
					// Unchecked call returns at the guard instead of queuing a second write. Only
					// after that is the box re-enabled.
					this.RunCheckBox.Invoke(delegate
					{
						//出错还原
						this.RunCheckBox.IsChecked = !isRun;
						this.RunCheckBox.IsEnabled = true;
					});
					exception.Show("修改启动项失败,请检查权限或是否有安全软件阻止了操作!", this);
				}
				else
				{
					this.RunCheckBox.Invoke(delegate
					{
						this.RunCheckBox.IsEnabled = true;
					});
				}
			});
		}
		#endregion

		#region 静默启动

		private void MinCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			// The setting takes effect on the next start through the StartMinWindow check in
			// Window_Loaded.
			StyleSetting.StartMinWindow = true;
		}

		private void MinCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			StyleSetting.StartMinWindow = false;
		}
		#endregion

		#region 设置
		private void SettingButton_Click(object sender, RoutedEventArgs e)
		{
			var window = new SettingWindow();
			// ShowDialog blocks here until the settings window closes.
			window.ShowDialog();
		}
		#endregion

	}
}
