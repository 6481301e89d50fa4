/*
 * Allows one running instance: startup takes a named system mutex and shuts the new process down
 * at once when another process already owns it.
 */
using System.Threading;
using System.Windows;

namespace RalneLio.CE.Server.UI.WPF
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 保证只运行一个实例
        /// </summary>
        public static Mutex mutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            bool createdNew;
            // Kept in a static field so the mutex stays owned while this instance runs.
            mutex = new Mutex(true, "RalneLio.CE.Server.UI.WPF", out createdNew);
            if (!createdNew)
            {
                //已在运行
                Shutdown();
                return;
            }
            base.OnStartup(e);
        }
    }
}
