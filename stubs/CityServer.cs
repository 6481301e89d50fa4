// Stand-in for the city server's finance reports: keeps each submitted report by restaurant
// (R_ID, R_Key) and date, prints it, and answers the latest date it holds.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalneLio.CE.Stubs
{
    public class CityServer : HttpStub
    {
        /// <summary>"R_ID/R_Key" → report date → the submitted report.</summary>
        public readonly ConcurrentDictionary<string, ConcurrentDictionary<DateTime, JObject>> Reports = new ConcurrentDictionary<string, ConcurrentDictionary<DateTime, JObject>>();

        public CityServer(int port) : base(port) { }

        protected override void Answer(string path, Dictionary<string, string> form, HttpListenerResponse response)
        {
            switch (path)
            {
                case "/1/report/finance/last.json":
                    {
                        string id, key;
                        form.TryGetValue("R_ID", out id);
                        form.TryGetValue("R_Key", out key);
                        ConcurrentDictionary<DateTime, JObject> reports;
                        var date = Reports.TryGetValue(id + "/" + key, out reports) && reports.Count > 0 ? (DateTime?)reports.Keys.Max() : null;
                        Write(response, new JObject { { "result", 0 }, { "date", date } }.ToString(Formatting.None));
                        break;
                    }
                case "/1/report/finance/submit.json":
                    {
                        JObject data;
                        DateTime date;
                        try
                        {
                            data = JObject.Parse(form["data"]);
                            date = (DateTime)data["RT_Date"];
                        }
                        catch (Exception e)
                        {
                            Write(response, JsonManager.GetFail(RCode.AnalyzeFail, "报表数据无法解析：" + e.Message));
                            return;
                        }
                        Reports.GetOrAdd(data["R_ID"] + "/" + data["R_Key"], k => new ConcurrentDictionary<DateTime, JObject>())[date.Date] = data;
                        Console.WriteLine("[city] report " + data["R_ID"] + " " + date.ToString("yyyy-MM-dd") + ": " + data.ToString(Formatting.None));
                        Write(response, JsonManager.Success);
                        break;
                    }
                default:
                    NotFound(response);
                    break;
            }
        }
    }
}
