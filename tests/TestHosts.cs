using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ionic.Zip;
using RalneLio.CE.Server.Internet;
using RalneLio.CE.Stubs;
using Xunit;
using Init = RalneLio.CE.Server.Manager.Init;
using PosType = RalneLio.CE.Server.Setting.Pos.PosType;
using ProviderType = RalneLio.CE.Server.Setting.Pos.DbProviderType;

namespace RalneLio.CE.Tests
{
    /// <summary>
    /// The stand-ins of stubs/, started once on free ports of 127.0.0.1, and the program's ce.test
    /// pointing at them. Ensure() comes before the first call that reads InternetManager.Config.
    /// </summary>
    static class TestHosts
    {
        public static readonly StandIns StandIns;
        public static readonly string Packages = Path.Combine(Path.GetTempPath(), "ce-packages-" + Guid.NewGuid().ToString("N"));

        static TestHosts()
        {
            Directory.CreateDirectory(Packages);
            StandIns = new StandIns(FileManager.Path("accounts.json"), Packages, FreePort(), FreePort(), FreePort(), FreePort(), FreePort(), FreePort());
            File.WriteAllText(FileManager.Path("ce.test"), StandIns.CeTest);
        }

        public static void Ensure() { }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Empties the update stand-in's folder and serves the given files there.</summary>
        public static void ServeUpdates(params string[] files)
        {
            foreach (var file in Directory.GetFiles(Packages)) File.Delete(file);
            foreach (var file in files)
            {
                var path = Path.Combine(Packages, file);
                if (file.EndsWith(".zip"))
                    using (var zip = new ZipFile())
                    {
                        zip.AddEntry("RalneLio.CE.Server.UI.WPF.exe", "program " + file);
                        zip.AddEntry("Store/ce.sourcedb3", "template " + file);
                        zip.Save(path);
                    }
                else File.WriteAllText(path, "updater " + file);
            }
        }

        /// <summary>Logs in with the stand-in account and authorizes its admin restaurant as the authorize window does.</summary>
        public static Exception Authorize(PosType posType, ProviderType provider, DbConnection connection, string alToken = null)
        {
            Ensure();
            var login = CenterCaller.account.login("demo", "demo123");
            Assert.False(login.IsFail, login.Message);
            if (alToken != null) login.al_token = alToken;
            var restaurant = login.restaurants.First(r => r.role == 0);
            NodeCaller.HttpHost = restaurant.host;

            Exception result = null;
            var ended = new ManualResetEventSlim();
            Init.Authorize(posType, provider, connection, login, restaurant, m => { }, e => { result = e; ended.Set(); });
            Assert.True(ended.Wait(30000));
            return result;
        }

        /// <summary>A SQL Server address where nothing listens.</summary>
        public const string NoSqlServer = "127.0.0.1,1";

        /// <summary>Configures the maker's own POS on a SQL Server where nothing listens, as the settings would hold it.</summary>
        public static void ConfigureUnreachablePos()
        {
            Server.Setting.Manager.Update(new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>
            {
                { "Pos", new System.Collections.Generic.Dictionary<string, string> { { "Type", "Hotspot" }, { "Provider", "System_Data_SqlClient" }, { "Connection", "Data Source=" + NoSqlServer + ";Initial Catalog=pos;User ID=sa;Password=secret;Connect Timeout=2" } } }
            });
        }

        /// <summary>A first run: authorization without POS, then a start up to Succeed.</summary>
        public static void AuthorizeAndStart()
        {
            Init.Exit();
            Init.Reset();
            Assert.Null(Authorize(PosType.None, default(ProviderType), null));
            var states = new BlockingCollection<Init.State>();
            Init.Start((state, arg, e) => states.Add(state));
            Assert.Equal(Init.State.Succeed, Wait(states, s => s == Init.State.Succeed || s == Init.State.Fail));
        }

        /// <summary>Repeats until the condition holds, or fails after the timeout.</summary>
        public static void Until(Func<bool> condition, int timeout = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Thread.Sleep(100);
            }
        }

        /// <summary>Takes items until one matches, or fails after the timeout.</summary>
        public static T Wait<T>(BlockingCollection<T> items, Func<T, bool> match, int timeout = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            T item;
            while (items.TryTake(out item, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                if (match(item)) return item;
            Assert.Fail("timed out waiting");
            return default(T);
        }
    }
}
