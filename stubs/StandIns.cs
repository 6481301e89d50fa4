// All the stand-ins together, wired as the program sees them: the center's login reply points at
// the node and push stand-ins; the push stand-in accepts the node's online tokens.
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace RalneLio.CE.Stubs
{
    public class StandIns : IDisposable
    {
        public readonly CenterServer Center;
        public readonly NodeServer Node;
        public readonly CityServer City;
        public readonly UpdateServer Update;
        public readonly PushServer Push;
        public readonly PrinterServer Printer;

        public StandIns(string accountsFile, string packageFolder, int center, int node, int city, int update, int push, int printer)
        {
            Push = new PushServer(push);
            Center = new CenterServer(center, JArray.Parse(File.ReadAllText(accountsFile)), "http://127.0.0.1:" + node, Push.Host);
            Node = new NodeServer(node, Center);
            Push.Node = Node;
            City = new CityServer(city);
            Update = new UpdateServer(update, packageFolder);
            Printer = new PrinterServer(printer);
        }

        /// <summary>The lines of the program's ce.test that point it at these stand-ins.</summary>
        public string CeTest
        {
            get { return "center:" + Center.Host + "\r\ncity:" + City.Host + "\r\nupdate:" + Update.Host + "\r\n"; }
        }

        public void Dispose()
        {
            Center.Dispose(); Node.Dispose(); City.Dispose(); Update.Dispose(); Push.Dispose(); Printer.Dispose();
        }
    }
}
