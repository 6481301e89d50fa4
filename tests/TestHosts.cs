using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using RalneLio.CE.Stubs;
using Xunit;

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
