// Stand-in for the update server: serves the program packages "<version>.zip" and the updaters
// "<version>.Update.exe" of a folder; /check.ashx compares the version sent with the latest of
// each and answers where to download them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalneLio.CE.Stubs
{
    public class UpdateServer : HttpStub
    {
        const string PackageEnd = ".zip", UpdaterEnd = ".Update.exe";
        readonly string folder;

        public UpdateServer(int port, string folder) : base(port)
        {
            this.folder = folder;
        }

        /// <summary>The highest version among the folder's files that end with <paramref name="end"/>.</summary>
        Version Latest(string end)
        {
            return Directory.GetFiles(folder, "*" + end)
                .Select(f => { Version v; return Version.TryParse(Path.GetFileName(f).Substring(0, Path.GetFileName(f).Length - end.Length), out v) ? v : null; })
                .Where(v => v != null).OrderByDescending(v => v).FirstOrDefault();
        }

        protected override void Answer(string path, Dictionary<string, string> form, HttpListenerResponse response)
        {
            if (path == "/check.ashx")
            {
                string sent;
                form.TryGetValue("version", out sent);
                Version current, package = Latest(PackageEnd), updater = Latest(UpdaterEnd);
                bool newer = Version.TryParse(sent, out current) && package != null && package > current;
                Write(response, new JObject
                {
                    { "result", 0 },
                    { "from", sent },
                    { "to", newer ? package.ToString() : sent },
                    { "file", newer ? Host + "/files/" + package + PackageEnd : null },
                    { "updaterVersion", updater == null ? null : updater.ToString() },
                    { "updaterFile", updater == null ? null : Host + "/files/" + updater + UpdaterEnd }
                }.ToString(Formatting.None));
                return;
            }
            var file = path.StartsWith("/files/") ? Path.Combine(folder, Path.GetFileName(path)) : null;
            if (file == null || !File.Exists(file)) { NotFound(response); return; }
            var data = File.ReadAllBytes(file);
            response.ContentType = "application/octet-stream";
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
