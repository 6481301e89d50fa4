/*
 * Tests JsonManager's writer, which builds JSON text through chained Add calls. NewObject and
 * NewArray open nested writers, each closed by End, innermost first, before the outer End returns
 * the whole text. The output is parsed back with Json.NET, so the tests check values rather than
 * spacing. They cover numbers and dates, independence from culture, escaping, result JSON made
 * from exceptions and codes, and replies read back through Deserialize.
 */
using System;
using System.Globalization;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalneLio.CE.Result;
using RalneLio.CE.Server.Internet.Node;
using Xunit;

namespace RalneLio.CE.Tests.Library
{
    /// <summary>
    /// JSON building as the report upload uses it, result JSON, escaping and reading replies.
    /// </summary>
    public class JsonTests
    {
        [Fact]
        public void BuildsNestedObjectsAndArraysWithNumbersAndDates()
        {
            var main = JsonManager.GetSuccess();
            // A DateTime at midnight is written as a date alone, "2026-12-13". One with a time
            // keeps the time, and 500 ms becomes ".5", as the asserts below expect.
            main.Add("R_ID", 1001L).Add("R_Key", "key").Add("RT_Date", new DateTime(2026, 12, 13)).Add("At", new DateTime(2026, 12, 13, 12, 30, 5, 500));
            var receivable = main.NewObject("Receivable");
            var sales = receivable.NewArray("Sales");
            var sale = sales.NewObject();
            sale.Add("RCT_Name", "热菜");
            var carte = sale.NewArray("Carte");
            // Inside an array, Add takes values without a key. 2m is written as 2, and
            // AddFormat(57.500m) as 57.5, with trailing zeros dropped.
            carte.NewArray().Add("宫保鸡丁").Add(2m).AddFormat(57.500m).Add(0).End();
            carte.End();
            sale.End();
            sales.End();
            receivable.NewArray("Others").End();
            receivable.End();
            var customers = main.NewArray("CustomerAmount");
            // An int array added to an array is spread into it, giving [12,30,0] rather than a
            // nested array.
            customers.NewArray().Add(new[] { 12, 30, 0 }).End();
            customers.End();

            var json = JObject.Parse(main.End());

            // GetSuccess starts the object with result 0.
            Assert.Equal(0, (int)json["result"]);
            Assert.Equal(1001, (long)json["R_ID"]);
            Assert.Equal("2026-12-13", (string)json["RT_Date"]);
            Assert.Equal("2026-12-13 12:30:05.5", (string)json["At"]);
            Assert.Equal("热菜", (string)json["Receivable"]["Sales"][0]["RCT_Name"]);
            Assert.Equal("[\"宫保鸡丁\",2,57.5,0]", json["Receivable"]["Sales"][0]["Carte"][0].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Empty(json["Receivable"]["Others"]);
            Assert.Equal("[12,30,0]", json["CustomerAmount"][0].ToString(Newtonsoft.Json.Formatting.None));
            // JsonManager.NewArray starts a top-level array, and a null string is written as JSON
            // null.
            Assert.Equal("[1,\"a\",null]", JsonManager.NewArray.Add(1).Add("a").Add((string)null).End());
        }

        [Fact]
        public void NumbersEnumsCharsBytesAndEmptyArraysGiveValidJsonUnderAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE, 28.5 formats as "28,5", so any number written with the current culture
            // would break the JSON. The previous culture is restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // An enum is written by name, a char as a one-letter string, and a byte array as
                // Base64 text.
                var main = JsonManager.GetSuccess().Add("price", 28.5m).Add("rate", 0.25d)
                    .Add("day", DayOfWeek.Monday).Add("mark", 'x').Add("raw", new byte[] { 1, 2, 3 });
                main.NewObject("other").AddFormat("sum", 57.500m).End();
                // An empty int array adds nothing, and a string array is spread with its null
                // kept, so the array reads [1.5,2.5,null,"a"].
                main.NewArray("carte").Add(1.5m).AddFormat(2.50m).Add(new int[0]).Add(new string[] { null, "a" }).End();
                var json = JObject.Parse(main.End());

                Assert.Equal(28.5m, (decimal)json["price"]);
                Assert.Equal(57.5m, (decimal)json["other"]["sum"]);
                Assert.Equal(0.25d, (double)json["rate"]);
                Assert.Equal("Monday", (string)json["day"]);
                Assert.Equal("x", (string)json["mark"]);
                Assert.Equal(new byte[] { 1, 2, 3 }, Convert.FromBase64String((string)json["raw"]));
                Assert.Equal("[1.5,2.5,null,\"a\"]", json["carte"].ToString(Newtonsoft.Json.Formatting.None));
            }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void EscapesQuotesBackslashesAndLineBreaks()
        {
            // Quotes, a backslash, CR, LF and a tab each need escaping in JSON. Every path below
            // must give the same text back after parsing.
            const string text = "他说\"好\"\\路径\r\n\t下一行";

            Assert.Equal(text, (string)JObject.Parse(JsonManager.New.Add("text", text).End())["text"]);
            // Get takes alternating keys and values.
            Assert.Equal(text, (string)JObject.Parse(JsonManager.Get("text", text, "n", 3))["text"]);

            var fail = JObject.Parse(JsonManager.GetFail(RCode.AnalyzeFail, text));
            Assert.Equal((int)RCode.AnalyzeFail, (int)fail["result"]);
            Assert.Equal(text, (string)fail["error"]);
            Assert.Equal(text, (string)JObject.Parse(RCode.Setting.ToJSON(text))["error"]);
        }

        [Fact]
        public void ResultJsonAndRepliesCarryTheCodeAndMessage()
        {
            // CeException keeps its code in result, and Setting is 5.
            Assert.Equal("{\"result\":5,\"error\":\"设置错误\"}", new CeException(RCode.Setting, "设置错误").ToJSON());
            // Any other exception becomes result 2, which is RCode.Exception.
            Assert.Equal("{\"result\":2,\"error\":\"出错\"}", new InvalidOperationException("出错").ToJSON());
            Assert.Equal(RCode.Exception, new InvalidOperationException("出错").ToR().Code);
            Assert.Equal(RCode.Setting, new CeException(RCode.Setting, "x").ToR().Code);
            Assert.Equal(0, (int)JObject.Parse(JsonManager.GetSuccess("id", 7))["result"]);

            // Result 6 maps to RCode.Onlie_Authorize, and error maps to Message. Result 6 makes
            // IsFail true, and result 0 makes it false.
            var reply = JsonManager.Deserialize<disconnect>("{\"result\":6,\"error\":\"在线授权无效\"}");
            Assert.Equal(RCode.Onlie_Authorize, reply.Code);
            Assert.Equal("在线授权无效", reply.Message);
            Assert.True(reply.IsFail);
            Assert.False(JsonManager.Deserialize<disconnect>("{\"result\":0}").IsFail);

            // RApi reads the same fields, and result 1 is RCode.Failure.
            var api = JsonManager.Deserialize<RApi>("{\"result\":1,\"error\":\"失败\"}");
            Assert.Equal(RCode.Failure, api.Code);
            Assert.Equal("失败", api.Message);

            disconnect entity;
            // Text that is not JSON gives a non-null return and leaves the entity null instead of
            // throwing.
            Assert.NotNull(JsonManager.Deserialize("不是JSON", out entity));
            Assert.Null(entity);
        }
    }
}
