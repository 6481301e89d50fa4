/*
 * Static HTTP client for the node service. The static constructor takes the host from
 * Setting.NodeHost and follows later NodeHost changes. The nested classes mirror the request path,
 * so restaurant.pos.authorize posts to /1.2/restaurant/pos/authorize.json and returns an
 * authorizeResult.
 */
namespace RalneLio.CE.Server.Internet
{
    public class NodeCaller
    {
        public class restaurant
        {
            public class pos
            {
                public class authorizeResult: R
                {
                    public string onlineToken;
                    public string phone;
                    public string address;
                    public string summary;

                    /// <summary>
                    /// 已过时
                    /// </summary>
                    [global::System.Obsolete("过时的属性(只为兼容老接口才存在)，请尽量使用Setting.OnlineToken属性来实现相关业务。")]
                    public string key;
                }
                /// <summary>
                /// Builds the form body by plain concatenation, and a null r_key leaves that key
                /// empty. For example, al_token "abc" and r_id 12 give
                /// "al_token=abc&amp;r_id=12&amp;r_key=".
                /// </summary>
                public static authorizeResult authorize(string al_token, long r_id, string r_key = null)
                {
                    return Caller.Request<authorizeResult>("/1.2/restaurant/pos/authorize.json", "al_token=" + al_token + "&r_id=" + r_id + "&r_key=" + r_key);
                }
            }
        }
        private static HttpCaller Caller;
        static NodeCaller()
        {
            HttpHost = Setting.NodeHost;
            Setting.UpdatedEvent += x =>
            {
                if (x.ContainsKey(string.Empty) && x[string.Empty].ContainsKey("NodeHost"))
                {
                    HttpHost = Setting.NodeHost;
                }
            };
        }
        public static string HttpHost
        {
            get
            {
                return Caller.Host;
            }
            // Empty values are ignored, and a new HttpCaller is built only when the host text
            // changes, so repeated identical updates keep the existing caller.
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;
                if (Caller == null || Caller.Host != value)
                {
                    Caller = new HttpCaller(value);
                }
            }
        }
    }
}
