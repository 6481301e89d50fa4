// Stand-in for the center server's sign-in (a plain stand-in, no real accounts service):
// /1.2/account/login.json checks account and password against the accounts data file and hands
// out an al_token; the node stand-in accepts only tokens issued here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalneLio.CE.Stubs
{
    public class CenterServer : HttpStub
    {
        readonly JArray accounts;
        readonly string nodeHost, pushHost;

        /// <summary>Issued al_token → the account it was issued to.</summary>
        public readonly ConcurrentDictionary<string, JObject> Tokens = new ConcurrentDictionary<string, JObject>();

        public CenterServer(int port, JArray accounts, string nodeHost, string pushHost) : base(port)
        {
            this.accounts = accounts;
            this.nodeHost = nodeHost;
            this.pushHost = pushHost;
        }

        protected override void Answer(string path, Dictionary<string, string> form, HttpListenerResponse response)
        {
            if (path != "/1.2/account/login.json") { NotFound(response); return; }

            string name, password;
            form.TryGetValue("account", out name);
            form.TryGetValue("password", out password);
            var account = accounts.Children<JObject>().FirstOrDefault(a => (string)a["account"] == name);
            if (account == null || (string)account["password"] != password)
            {
                Write(response, JsonManager.GetFail(RCode.Failure, "账号或密码错误"));
                return;
            }

            var token = Guid.NewGuid().ToString("N");
            Tokens[token] = account;
            var restaurants = new JArray(account["restaurants"].Select(r => new JObject
            {
                { "id", r["id"] }, { "name", r["name"] }, { "role", r["role"] }, { "state", r["state"] }, { "expire", r["expire"] },
                { "host", nodeHost }, { "push", pushHost }
            }));
            Write(response, new JObject
            {
                { "result", 0 },
                { "al_token", token },
                { "account", new JObject { { "id", account["id"] }, { "name", account["name"] } } },
                { "restaurants", restaurants }
            }.ToString(Formatting.None));
        }
    }
}
