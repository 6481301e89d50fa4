// Stand-in for the node server (a plain stand-in): /1.2/restaurant/pos/authorize.json accepts only
// an al_token the center stand-in issued and an r_id of that account's restaurants, and issues
// the onlineToken that the push stand-in accepts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalneLio.CE.Stubs
{
    public class NodeServer : HttpStub
    {
        readonly CenterServer center;

        /// <summary>Issued onlineToken → the restaurant id it was issued for.</summary>
        public readonly ConcurrentDictionary<string, long> OnlineTokens = new ConcurrentDictionary<string, long>();

        public NodeServer(int port, CenterServer center) : base(port)
        {
            this.center = center;
        }

        protected override void Answer(string path, Dictionary<string, string> form, HttpListenerResponse response)
        {
            if (path != "/1.2/restaurant/pos/authorize.json") { NotFound(response); return; }

            string token, id;
            JObject account;
            form.TryGetValue("al_token", out token);
            form.TryGetValue("r_id", out id);
            if (token == null || !center.Tokens.TryGetValue(token, out account))
            {
                Write(response, JsonManager.GetFail(RCode.Failure, "登录凭证无效"));
                return;
            }
            var restaurant = account["restaurants"].FirstOrDefault(r => (string)r["id"] == id);
            if (restaurant == null)
            {
                Write(response, JsonManager.GetFail(RCode.Failure, "该账号不能管理餐厅 " + id));
                return;
            }

            var onlineToken = Guid.NewGuid().ToString("N");
            OnlineTokens[onlineToken] = (long)restaurant["id"];
            Write(response, new JObject
            {
                { "result", 0 },
                { "onlineToken", onlineToken },
                { "phone", restaurant["phone"] },
                { "address", restaurant["address"] },
                { "summary", restaurant["summary"] },
                { "key", Guid.NewGuid().ToString("N") }
            }.ToString(Formatting.None));
        }
    }
}
