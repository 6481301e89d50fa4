// Starts every stand-in on 127.0.0.1. Arguments name=value, all optional:
//   accounts=accounts.json packages=packages center=18080 node=18081 city=18082 update=18083 push=18085 printer=19100
// Then each line typed as "title:json" is sent by the push stand-in to the connected restaurants.
using System;
using System.Collections.Generic;
using System.IO;

namespace RalneLio.CE.Stubs
{
    static class Program
    {
        static void Main(string[] args)
        {
            var options = new Dictionary<string, string>
            {
                { "accounts", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json") }, { "packages", "packages" },
                { "center", "18080" }, { "node", "18081" }, { "city", "18082" }, { "update", "18083" }, { "push", "18085" }, { "printer", "19100" }
            };
            foreach (var arg in args)
            {
                int i = arg.IndexOf('=');
                if (i > 0) options[arg.Substring(0, i)] = arg.Substring(i + 1);
            }
            Directory.CreateDirectory(options["packages"]);

            using (var standIns = new StandIns(options["accounts"], options["packages"], int.Parse(options["center"]), int.Parse(options["node"]),
                int.Parse(options["city"]), int.Parse(options["update"]), int.Parse(options["push"]), int.Parse(options["printer"])))
            {
                Console.WriteLine("ce.test for the program:\r\n" + standIns.CeTest);
                Console.WriteLine("push " + standIns.Push.Host + ", printer " + standIns.Printer.Host + " (Setting.Printer)");
                Console.WriteLine("type title:json to push a message, an empty line to stop");
                string line;
                while (!string.IsNullOrEmpty(line = Console.ReadLine()))
                {
                    int i = line.IndexOf(':');
                    if (i <= 0) continue;
                    Console.WriteLine("[push] delivered to " + standIns.Push.Send(line.Substring(0, i), line.Substring(i + 1)));
                }
            }
        }
    }
}
