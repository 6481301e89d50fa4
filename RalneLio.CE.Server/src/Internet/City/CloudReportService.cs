/*
 * Uploads the POS's daily finance report to the city server on a timer that re-arms itself. Start
 * checks the POS type and claims State under the lock. A thread-pool worker then runs the POS
 * update scripts, caches the report gatherer and asks the city server for its last reported date
 * to choose AccountingDate. It then runs the first Submit. Each Submit builds one day's data,
 * writes it to JSON by hand, uploads only text that differs from the last upload, and moves
 * AccountingDate forward one day at a time up to the gatherer's current date. Submit schedules its
 * own next run, and static fields carry state between runs.
 */
using RalneLio.CE.Database;
using RalneLio.CE.Server.Business;
using RalneLio.CE.Server.Business.Pos;
using RalneLio.CE.Server.Internet.City.Request;
using RalneLio.CE.Server.Schedule;
using Newtonsoft.Json;
using System;
using System.Threading;

namespace RalneLio.CE.Server.Internet.City
{
    /// <summary>
    /// 财务报表云服务
    /// </summary>
    public class CloudReportService
    {
        /// <summary> 状态：空未初始化，false初始化中，true初始化完成 </summary>
        public static bool? State { get; private set; }

        /// <summary> 下次执行运算上传的时间 </summary>
        public static DateTime NextTime { get; private set; }

        /// <summary>
        /// 启动.返回值表示服务启动是否正常执行后台线程，如果为false表示所在中心，不需要启动该该服务
        /// </summary>
        public static bool Start()
        {
            if (Setting.Pos.Type == Setting.Pos.PosType.None)
            {
                // With no POS configured, the StartFail handlers are told with a null exception
                // and their return value is dropped, because there is nothing to retry.
                MethodManager.Func(StartFail, null, true);
                return false;
            }

            lock (Lock)
            {
                // A non-null State means a start is already running or done. This returns the same
                // false as the no-POS case, so callers cannot tell the two apart.
                if (State != null) return false;

                State = false;
            }

            // Resolves to the private Start(object) overload as the WaitCallback.
            ThreadPool.QueueUserWorkItem(Start);
            return true;
        }

        private static void Start(object o)
        {
            try
            {
                // Events fire in the order StartBefore, Starting, Started. The POS update scripts
                // run between the first two, and the last-date query runs between the last two.
                MethodManager.Action(StartBefore);
                //更新POS内数据库脚本
                using (var db = new PosDB())
                    Updater.Update(PosManager.Database.Current.NewUpdateScript, db);

                MethodManager.Action(Starting);
                ReportGather = PosManager.Database.Current.NewReportGather;

                // The anonymous template only gives Json.NET the shape of the reply. Any field
                // missing from the reply keeps its default.
                var result = JsonConvert.DeserializeAnonymousType(CityCaller.report_finance_last(Setting.Id, Setting.Key), new
                {
                    result = RCode.Success,
                    error = string.Empty,
                    date = (DateTime?)null
                });
                if (result.result != RCode.Success)
                    throw new CeException(result.result, "获得报表的最后更新时间时发生异常!\r\n" + result.error);

                // The gatherer's first date is the floor. A later server date moves the start
                // forward, for example FirstDate 1 March and a server date of 10 March start at 10
                // March. A null date compares false and leaves FirstDate.
                AccountingDate = ReportGather.FirstDate;
                if (result.date > AccountingDate) AccountingDate = result.date.Value;

                MethodManager.Action(Started);

                // The first Submit runs synchronously on this worker, and Submit itself queues
                // every later run with ScheduleManager.
                Submit(DateTime.Now);
                State = true;
            }
            catch (Exception de)
            {
                // If a StartFail handler returns true (as also with no handler, or one that
                // throws), the start is tried again after five seconds while State stays false;
                // with a false return, State goes back to null and Start may be called again.
                if (MethodManager.Func(StartFail, de, true)) ScheduleManager.Add(DateTime.Now.AddSeconds(5), Start);
                else State = null;
            }
        }

        /// <summary> 报表数据的具体上传操作 </summary>
        private static void Submit(object taskTime)
        {
            // Receives the date about to be processed, which is AccountingDate before any advance.
            MethodManager.Action(Executing, AccountingDate);
            try
            {
                report_finance_submit data = null;

                //取得报表数据
                var reportGather = ReportGather;
                DateTime now;
                using (var db = new PosDB()) //NOTE:这是唯一可以不缓存PosDB的地方
                {
                    // The gatherer is cached across runs, but its DB is set to this short-lived
                    // connection on each run, so every gatherer call below must stay inside the
                    // using block.
                    reportGather.DB = db;
                    // "Today" comes from the gatherer, not from the system clock. The catch-up
                    // logic below compares against this value.
                    now = ReportGather.CurrentDate;
                    // The current day is rebuilt only when the gatherer's LastUpdated stamp
                    // changed since the last build. Past days are always built, because each is
                    // visited once while catching up.
                    if (now == AccountingDate)
                    {
                        var time = ReportGather.LastUpdated;
                        if (time != LastUpdated)
                        {
                            data = ReportGather.GetData(AccountingDate);
                            LastUpdated = time;
                        }
                    }
                    else data = ReportGather.GetData(AccountingDate);
                }

                //上传数据
                var changed = false;
                // Null data means today is unchanged, so nothing is sent and changed stays false.
                if (data != null)
                {
                    // The JSON is written in a fixed key order. Each NewObject or NewArray is
                    // closed with End in nesting order, and jMain.End() at the end yields the
                    // finished text.
                    var jMain = JsonManager.GetSuccess();
                    jMain.Add("R_ID", data.R_ID)
                        .Add("R_Key", data.R_Key)
                        .Add("RT_Date", data.RT_Date);
                    var jReceivable = jMain.NewObject("Receivable");
                    var jReceivable_Sales = jReceivable.NewArray("Sales");
                    foreach (var item in data.Receivable.Sales)
                    {
                        var j = jReceivable_Sales.NewObject();
                        j.Add("RCT_Name", item.Key);
                        var array = j.NewArray("Carte");
                        // Each dish becomes a positional array of [Name, Amount, formatted Sum,
                        // Type], not an object.
                        foreach (var carte in item.Value)
                            array.NewArray().Add(carte.Name)
                                .Add(carte.Amount)
                                .AddFormat(carte.Sum)
                                .Add(carte.Type)
                                .End();
                        array.End();
                        j.End();
                    }
                    jReceivable_Sales.End();

                    var jReceivable_Others = jReceivable.NewArray("Others");
                    foreach (var item in data.Receivable.Others)
                        jReceivable_Others.NewObject()
                            .Add("RT_Name", item.Key)
                            .AddFormat("RT_Sum", item.Value)
                            .End();
                    jReceivable_Others.End();
                    jReceivable.End();
                    var jDiscount = jMain.NewArray("Discount");
                    foreach (var item in data.Discount)
                        jDiscount.NewObject()
                            .Add("RT_Name", item.Key)
                            .AddFormat("RT_Sum", item.Value)
                            .End();
                    jDiscount.End();
                    var jPaidIn = jMain.NewArray("PaidIn");
                    foreach (var item in data.PaidIn)
                        jPaidIn.NewObject()
                            .Add("RT_Name", item.Key)
                            .AddFormat("RT_Sum", item.Value)
                            .End();
                    jPaidIn.End();
                    var jOrder = jMain.NewArray("OrderAmount");
                    foreach (var item in data.OrderAmount)
                        jOrder.NewObject().Add("ROA_Name", item.Key).Add("ROA_Amount", item.Value).End();
                    jOrder.End();
                    var jCustomer = jMain.NewArray("CustomerAmount");
                    // Each int[] from CustomerAmount is added as its own inner array.
                    foreach (var item in data.CustomerAmount)
                        jCustomer.NewArray().Add(item).End();
                    jCustomer.End();

                    var input = jMain.End();
                    // Comparing the text with the last upload skips resending an identical report.
                    // LastUpload changes only after report_finance_submit returns without
                    // throwing.
                    changed = input != LastUpload;
                    if (changed)
                    {
                        CityCaller.report_finance_submit(input);
                        LastUpload = input;
                    }
                }

                //报表数据上传后，则进行的后续处理
                var taskDateOld = AccountingDate;
                // While catching up, the date advances one day per run, 3 seconds apart. For
                // example, AccountingDate 10 March with now at 12 March uploads 10, 11 and 12
                // March, and then polls 12 March every 3 minutes.
                if (AccountingDate < now)//报表上传日期比当天小，需要继续上传
                {
                    AccountingDate = AccountingDate.AddDays(1);
                    NextTime = DateTime.Now.AddSeconds(3);
                }
                else
                {
                    // Clamps a date that is ahead of the gatherer's day, such as a later date
                    // taken from the server, back to that day.
                    if (AccountingDate > now) AccountingDate = now;
                    NextTime = DateTime.Now.AddMinutes(3);
                }
                // Reports the date just processed, whether an upload happened, and when the next
                // run is due.
                MethodManager.Action(Executed, taskDateOld, changed, NextTime);
            }
            catch (Exception e)
            {
                LogHelper.Exception("上传报表失败了", e);
                // On failure the same date is retried after two minutes; AccountingDate is not
                // advanced, and the current day's data is built again.
                LastUpdated = default(DateTime);
                NextTime = DateTime.Now.AddSeconds(120);
                // Reports the date that will be retried, the error, and the retry time.
                MethodManager.Action(ExecuteFail, AccountingDate, e, NextTime);
            }

            // Both the success and the failure path end here, so each run schedules exactly one
            // follow-up run.
            ScheduleManager.Add(NextTime, Submit);
        }

        public static event Action<DateTime> Executing;

        /// <summary>
        /// Arguments: the date processed, whether it was uploaded, and the next run time.
        /// </summary>
        public static event Action<DateTime, bool, DateTime> Executed;

        public static event Action StartBefore;

        public static event Action Starting;

        /// <summary>
        /// Receives null when no POS is configured, or the start exception otherwise. Its return
        /// value decides whether to retry.
        /// </summary>
        public static event Func<Exception, bool> StartFail;

        public static event Action Started;

        public static event Action<DateTime, Exception, DateTime> ExecuteFail;

        /// <summary>
        /// Guards only the check-and-claim of State in Start. Later writes to State happen without
        /// it.
        /// </summary>
        static object Lock = new object();

        /// <summary> 城市中最新上传的报表数据 </summary>
        static string LastUpload;

        /// <summary> 报表的当前日期 </summary>
        static DateTime AccountingDate;
        /// <summary> 报表最后更新的时间 </summary>
        static DateTime LastUpdated;
        /// <summary> 缓存的报表汇总器 </summary>
        static IReportGather ReportGather;
    }
}
