using System.Windows;

namespace WpfUpdateClient {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application {

        /// <summary>
        /// 启动参数:main=入口程序文件名 source=升级包路径 backup=备份路径
        /// </summary>
        public static string[] Args;

        protected override void OnStartup(StartupEventArgs e) {
            Args = e.Args;
            base.OnStartup(e);
        }
    }
}
