/*
 * Requests to the city host through one shared HttpCaller: restaurant_info returns a typed result,
 * report_finance_last returns the response as a raw string, and report_finance_submit sends data
 * through RequestSubmit and returns nothing.
 */
using Newtonsoft.Json;
using System;

namespace RalneLio.CE.Server.Internet
{
    public partial class CityCaller
    {
        static readonly HttpCaller Caller = new HttpCaller(InternetManager.Config.CityHost);

        public string HttpHost { get { return Caller.Host; } }

        public static RalneLio.CE.Result.Api.City.r_restaurant_info restaurant_info(decimal R_ID)
        {
            return Caller.Request<RalneLio.CE.Result.Api.City.r_restaurant_info>("/1/restaurant/info.json", "R_ID=" + R_ID);
        }

        public static String report_finance_last(long R_ID, String R_Key)
        {
            return Caller.Request("/1/report/finance/last.json", "R_ID=" + R_ID + "&R_Key=" + R_Key);
        }

        public static void report_finance_submit(String data)
        {
            // Escaping keeps &, = and + inside data from splitting the form body.
            Caller.RequestSubmit("/1/report/finance/submit.json", "data=" + Uri.EscapeDataString(data));
        }
    }
}
