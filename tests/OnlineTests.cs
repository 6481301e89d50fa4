using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using RalneLio.CE.Server;
using RalneLio.CE.Server.Business.Core.Setting;
using RalneLio.CE.Server.Internet;
using RalneLio.CE.Server.Internet.City;
using RalneLio.CE.Server.Internet.Node;
using RalneLio.CE.Server.Internet.Update;
using RalneLio.CE.Server.Print;
using Xunit;

namespace RalneLio.CE.Tests
{
    /// <summary>
    /// The online services started once, as the main window starts them: authorized without POS,
    /// with the printer stand-in as Setting.Printer, then InternetManager.Start with this as the
    /// update messager. A newer package is served, so the update check ends once it is ready.
    /// </summary>
    public class OnlineFixture : UpdateService.IGetMessager, IDisposable
    {
        /// <summary>
        /// Holds tagged events ("online:", "report:", "printer:", "update:") in the order they
        /// arrive, for every test in the class.
        /// </summary>
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
        /// <summary>
        /// Receives each NodeReceiver state; the disconnect test empties it first and then expects
        /// the next value to be false.
        /// </summary>
        public readonly BlockingCollection<bool> Receiver = new BlockingCollection<bool>();
        /// <summary>
        /// Printer states go here as well as to Events, so the recovery test can wait on states
        /// without taking items from Events.
        /// </summary>
        public readonly BlockingCollection<PrinterState> PrinterStates = new BlockingCollection<PrinterState>();
        /// <summary>
        /// Holds the negation of what UpdateService.Start returned inside the report handler; the
        /// order test expects true.
        /// </summary>
        public bool UpdateStartedBeforeReport;

        /// <summary>
        /// The handlers are kept in fields so that Dispose removes the same delegate instances; a
        /// new lambda would not match and would stay attached to the static events.
        /// </summary>
        readonly Action<bool> connectionChanged, receiverChanged;
        readonly Func<Exception, bool> reportStartFail;
        readonly Action<PrinterState> printerChanged;

        public OnlineFixture()
        {
            // Runs a first start up to Succeed, so Setting holds the node and push hosts before
            // InternetManager starts.
            TestHosts.AuthorizeAndStart();
            TestHosts.ServeUpdates("9.0.0.0.zip");
            // The printer is stored and loaded as the program starts with it; one that an earlier
            // test started is closed, so this start raises the printer's states.
            new SettingBLL().Update(string.Empty, "Printer", TestHosts.StandIns.Printer.Host);
            // Load reads the stored Printer value back into Setting.Printer.
            Setting.Manager.Load();
            PrinterManager.Close();

            InternetManager.ConnectionChanged += connectionChanged = b => Events.Add("online:" + b);
            // A null exception is recorded as "report:disabled". The handler returns false in
            // every case.
            CloudReportService.StartFail += reportStartFail = e =>
            {
                // The flag is set before the event is added, so a test that has taken "report:" is
                // sure to see it.
                UpdateStartedBeforeReport = !UpdateService.Start(this);
                Events.Add(e == null ? "report:disabled" : "report:" + e.Message);
                return false;
            };
            PrinterManager.StateChange += printerChanged = s => { PrinterStates.Add(s); Events.Add("printer:" + s); };
            NodeReceiver.Manager.StateChange += receiverChanged = Receiver.Add;

            // Start comes last, so no event is raised before its handler is attached.
            InternetManager.Start(this);
        }

        public void Dispose()
        {
            // Dispose only detaches the handlers; the services it started keep running.
            InternetManager.ConnectionChanged -= connectionChanged;
            CloudReportService.StartFail -= reportStartFail;
            PrinterManager.StateChange -= printerChanged;
            NodeReceiver.Manager.StateChange -= receiverChanged;
        }

        /// <summary>
        /// The progress callbacks are ignored; only the End overloads are recorded.
        /// </summary>
        void UpdateService.IGetMessager.UpdaterDownload(int progress) { }
        void UpdateService.IGetMessager.UpdaterEnd() { }
        void UpdateService.IGetMessager.Download(int progress) { }
        void UpdateService.IGetMessager.Unzip() { }
        /// <summary>
        /// A failed update is recorded as "update:" plus its message, so the path check in the
        /// order test fails and shows that message.
        /// </summary>
        void UpdateService.IGetMessager.End(Exception exception) { Events.Add("update:" + exception.Message); }
        void UpdateService.IGetMessager.End(string packageDirectory, string backupDirectory) { Events.Add("update:" + packageDirectory); }
    }

    /// <summary>
    /// xunit creates OnlineFixture once and passes the same instance to each fact in this class.
    /// </summary>
    public class OnlineTests : IClassFixture<OnlineFixture>
    {
        readonly OnlineFixture online;

        public OnlineTests(OnlineFixture online)
        {
            this.online = online;
        }

        [Fact]
        public void StartGoesOnlineThenStartsTheUpdateReportAndPrinterServicesInOrder()
        {
            var events = new List<string>();
            // take waits for the next event that has the prefix and drops the other events before
            // it. If "report:" came before "online:", it would be dropped while waiting for
            // "online:", and waiting for it would then time out. So the four takes enforce the
            // order.
            Func<string, bool> take = prefix => { events.Add(TestHosts.Wait(online.Events, e => e.StartsWith(prefix))); return true; };
            take("online:");
            take("report:");
            take("printer:Normal");
            take("update:");

            // Because take uses prefixes, events[2] is exactly "printer:Normal".
            Assert.Equal("online:True", events[0]);
            Assert.Equal("report:disabled", events[1]);
            Assert.True(online.UpdateStartedBeforeReport);
            Assert.Equal("update:" + UpdateService.PackageDirectory + UpdateService.Version + "_9.0.0.0\\", events[3]);
            // Once every service has started, start-up counts as done.
            TestHosts.Until(() => InternetManager.State == true);
        }

        /// <summary>
        /// Two dishes: 28.5 × 2 = 57.00 and 2 × 3 = 6.00, which gives the 63.00 total asserted on
        /// the takeout and dine-in slips.
        /// </summary>
        static string Dishes
        {
            get { return "\"dishes\":[{\"id\":1,\"name\":\"宫保鸡丁\",\"spec\":\"份\",\"price\":28.5,\"rowId\":1,\"qty\":2},{\"id\":2,\"name\":\"米饭\",\"spec\":\"碗\",\"price\":2,\"rowId\":2,\"qty\":3}]"; }
        }

        /// <summary>Sends one message from the push stand-in and takes the slip that holds the marker.</summary>
        static string Push(string title, string content, string marker)
        {
            // Send must return 1 here; after the disconnect, the test waits for it to return 0.
            Assert.Equal(1, TestHosts.StandIns.Push.Send(title, content));
            // Slips without the marker, such as ones from other tests, are taken and dropped.
            var slip = TestHosts.Wait(TestHosts.StandIns.Printer.Slips, s => s.Contains(marker));
            Assert.Contains(Setting.Name, slip);
            return slip;
        }

        [Fact]
        public void ReceivedOrdersComeOutOfThePrinterUntilDisconnect()
        {
            // Waits until the push service has a connection, so the first Send is delivered.
            TestHosts.Until(() => TestHosts.StandIns.Push.Connected > 0);
            const string created = "\"created\":\"2026-12-13T11:50:00\"";

            var takeout = Push("takeout_valid", "{\"id\":77,\"contact\":\"张三\",\"phone\":\"13800000001\",\"address\":\"幸福路8号\",\"time\":\"2026-12-13T12:30:00\"," + created + ",\"remark\":\"少辣\",\"checker\":\"小王\"," + Dishes + "}", "#77 外卖单");
            Assert.Contains("送餐时间：12/13 12:30", takeout);
            Assert.Contains("下单时间：12/13 11:50", takeout);
            // The dish row uses columns of 23, 7 and 10 characters, and the amount is 28.5 × 2 =
            // 57.00.
            Assert.Contains(TextManager.PadLeft("宫保鸡丁", 23) + TextManager.PadRight("2份", 7) + TextManager.PadRight("57.00", 10), takeout);
            // 57.00 + 6.00 = 63.00, padded to 30 characters on the takeout slip.
            Assert.Contains("消费合计：" + TextManager.PadRight("63.00", 30), takeout);
            Assert.Contains("\n地址：幸福路8号", takeout);

            // This uses the same message title but a null address, which gives a different slip
            // header and no address line.
            var bring = Push("takeout_valid", "{\"id\":78,\"contact\":\"张三\",\"phone\":\"13800000001\",\"address\":null,\"time\":\"2026-12-13T12:30:00\"," + created + "," + Dishes + "}", "#78 打包单");
            Assert.Contains("取餐时间：12/13 12:30", bring);
            Assert.DoesNotContain("\n地址：", bring);

            var booking = Push("booking_valid", "{\"id\":5,\"contact\":\"李四\",\"phone\":\"13900000002\",\"peoples\":6,\"tableTypeId\":2,\"time\":\"2026-12-14T18:00:00\",\"checker\":\"小王\",\"remark\":\"靠窗\"," + created + ",\"tableType\":{\"id\":2,\"name\":\"大包间\"}}", "单号：5");
            Assert.Contains("预订单", booking);
            Assert.Contains("桌类：大包间", booking);
            Assert.Contains("人数：6", booking);

            var eating = Push("eating_batch_valid", "{\"id\":9,\"checker\":\"小李\",\"checkTime\":\"2026-12-13T12:00:00\"," + created + "," + Dishes + ",\"eating\":{\"id\":3,\"tableId\":4,\"peoples\":2,\"remark\":\"加急\"," + created + ",\"table\":{\"id\":4,\"name\":\"A8\",\"typeId\":1,\"type\":{\"id\":1,\"name\":\"大厅\"}}}}", "#9 堂食单");
            Assert.Contains(TextManager.PadLeft("大厅", 10) + TextManager.PadRight("A8", 10), eating);
            // The same 63.00 total is padded to 34 characters on this slip, not 30.
            Assert.Contains("合计：" + TextManager.PadRight("63.00", 34), eating);
            Assert.Contains("备注：加急", eating);

            // The numeric type and source are printed as the text labels asserted below, and the
            // sum appears as "88.8", as given.
            var paid = Push("pay_success", "{\"no\":\"P0001\",\"type\":1,\"sum\":88.8,\"state\":1,\"time\":\"2026-12-13T12:10:00\",\"source\":2,\"sourceId\":77,\"creator\":\"张三\",\"clerk\":\"小王\"," + created + "}", "单号：P0001");
            Assert.Contains("收款单", paid);
            Assert.Contains("金额：88.8", paid);
            Assert.Contains("方式：微信扫码", paid);
            Assert.Contains("业务：外卖/打包", paid);
            Assert.Contains("业务单号：77", paid);

            // A unique marker means no earlier slip can match. The "test" message prints its
            // content as it is, so the match is exact.
            var marker = "打印测试 " + Guid.NewGuid();
            Assert.Equal(1, TestHosts.StandIns.Push.Send("test", marker));
            TestHosts.Wait(TestHosts.StandIns.Printer.Slips, s => s == marker);

            while (online.Receiver.Count > 0) online.Receiver.Take();
            TestHosts.StandIns.Push.Send("disconnect", "{}");
            Assert.False(TestHosts.Wait(online.Receiver, b => true));
            // Sends are retried until none is delivered, which shows the receiver has let go of
            // the connection.
            TestHosts.Until(() => TestHosts.StandIns.Push.Send("test", "已断开") == 0);
        }

        [Fact]
        public void APrinterThatStopsAnsweringLeavesNormalAndTheQueuedSlipPrintsWhenItAnswersAgain()
        {
            // The printer starts from Normal.
            TestHosts.Wait(online.PrinterStates, s => s == PrinterState.Normal);
            var printer = TestHosts.StandIns.Printer;
            var marker = "恢复测试 " + Guid.NewGuid();
            // try/finally turns answering back on even if the wait below times out, so later tests
            // keep a working printer.
            printer.Answering = false;
            try
            {
                PrinterManager.Add(new PrintTaskTest(marker));
                TestHosts.Wait(online.PrinterStates, s => s != PrinterState.Normal);
            }
            finally { printer.Answering = true; }

            // This uses 30 s instead of the default 20 s, leaving time for the queued slip to be
            // retried once the printer answers.
            TestHosts.Wait(printer.Slips, s => s == marker, 30000);
            TestHosts.Wait(online.PrinterStates, s => s == PrinterState.Normal);
        }
    }
}
