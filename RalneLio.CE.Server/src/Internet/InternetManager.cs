/*
 * Starts the internet-facing services once, on a thread-pool thread. The worker waits until a ping
 * to the update host succeeds, raises ConnectionChanged, and hooks printer events to the node
 * receiver. It then starts UpdateService, CloudReportService and PrinterManager in that order.
 * State is null when idle, false while starting and true when done, and a failure resets it to
 * null so that Start can be called again. Config takes host overrides from a local ce.test file
 * and fills in defaults.
 */
using RalneLio.CE.Server.Internet.Node;
using RalneLio.CE.Server.Internet.City;
using RalneLio.CE.Server.Internet.Update;
using RalneLio.CE.Server.Print;
using System;
using System.Net.NetworkInformation;
using System.Threading;

using NR = RalneLio.CE.Server.Internet.Node.NodeReceiver;

#pragma warning disable 0067
namespace RalneLio.CE.Server.Internet
{
    public class InternetManager
    {
        static object Lock = new object();

        /// <summary>
        /// 启动外网的服务，有连接网络异常的时候将会
        /// </summary>
        public static void Start(UpdateService.IGetMessager updateGetMessager)
        {
            lock (Lock)
            {
                // A second call throws instead of returning. The message tells "already
                // initialised" apart from "initialising".
                if (State != null) throw State.Value ? new Exception("外网服务已初始化!") : new Exception("外网服务正在初始化!");
                State = false;
            }
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    //等待网络就绪
                    if (!Ping)
                    {
                        // Offline is reported once before waiting, and online is reported after
                        // the wait.
                        MethodManager.Action(ConnectionChanged, false);
                        // The wait starts at 3200 ms and grows by 200 ms per try until it passes
                        // 12000, then stays at 12200 ms. The loop ends only on a successful ping.
                        for (var i = 3200; ; i = i > 12000 ? i : i + 200)
                        {
                            Thread.Sleep(i);
                            if (Ping) break;
                        }
                    }

                    //至此表示网络正常了
                    MethodManager.Action(ConnectionChanged, true);

                    //绑定打印机状态
                    // A start tried again after a failure attaches each handler only once.
                    PrinterManager.StateChange -= NR.Manager.ByPrintState;
                    PrinterManager.StateChange += NR.Manager.ByPrintState;
                    PrinterManager.ErrorTimeout -= NR.Manager.ByPrintErrorTimeout;
                    PrinterManager.ErrorTimeout += NR.Manager.ByPrintErrorTimeout;

                    //初始化更新管理
                    UpdateService.Start(updateGetMessager);

                    //启动城市报表服务
                    CloudReportService.Start();

                    //启动打印服务
                    PrinterManager.Start();
                    // CloudReportService.Start only queues its own worker, so that service may
                    // still be starting when State becomes true.
                    lock (Lock) State = true;
                }
                catch (Exception e)
                {
                    LogHelper.Exception("初始化外网环境出错", e);
                    // Nothing started before the failure is stopped here. Only State is cleared.
                    lock (Lock) State = null;
                }
            });
        }

        /// <summary>
        /// 是否连接云端服务器
        /// </summary>
        public static bool Ping
        {
            get
            {
                try
                {
                    // Pings the host of the configured update server; any ping exception, such as
                    // failed name resolution, counts as offline.
                    using (var p = new Ping())
                        return p.Send(new Uri(UpdateCaller.Host).Host).Status == IPStatus.Success;
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// 获得服务器的状态类型
        /// </summary>
        public static bool? State { get; private set; }

        /// <summary> 连接 </summary>
        public static event Action<bool> ConnectionChanged;

        /// <summary>
        /// 配置管理
        /// </summary>
        public static class Config
        {
            /// <summary>
            /// Reset applies the overrides from ce.test first, and then each host still null gets a
            /// built-in default.
            /// </summary>
            static Config()
            {
                Reset();
                if (CenterHost == null)
                    CenterHost = "http://center.restaurant-cloud.example";
                if (UpdateHost == null)
                    UpdateHost = "http://update.restaurant-cloud.example";
                if (CityHost == null)
                    CityHost = "http://city.restaurant-cloud.example";
            }

            /// <summary>
            /// 还原设置,为本地测试提供一份配置文件ce.test
            /// </summary>
            public static void Reset()
            {
                // Each line has the form name:value and is split at its first colon. If the file
                // is absent, the current hosts stay as they are.
                var lines = FileManager.BaseReadText("ce.test");
                if (lines != null)
                {
                    string name, value; int index;
                    foreach (var item in lines)
                    {
                        index = item.IndexOf(':');
                        // Lines with no colon, or with the colon first, are skipped.
                        if (index <= 0) continue;
                        name = item.Substring(0, index);
                        // A line ending right after its colon, such as "city:", stops parsing, and
                        // the lines after it are ignored.
                        if (++index >= item.Length) break;
                        value = item.Substring(index);
                        // Unknown names are ignored, and a repeated name overrides its earlier
                        // value.
                        switch (name)
                        {
                            case "center": CenterHost = value; break;
                            case "city": CityHost = value; break;
                            case "update": UpdateHost = value; break;
                        }
                    }
                }
            }

            /// <summary>
            /// 中心服务器
            /// </summary>
            public static string CenterHost { get; private set; }
            /// <summary>
            /// 升级部分的服务器
            /// </summary>
            public static string UpdateHost { get; private set; }
            /// <summary>
            /// 城市服务器
            /// </summary>
            public static string CityHost { get; private set; }
        }
    }
}
