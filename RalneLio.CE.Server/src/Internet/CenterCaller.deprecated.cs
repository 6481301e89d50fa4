/*
 * Two requests through the shared center caller: wx_authorize sends escaped credentials to
 * /1/wx/authorize.json, and restaurant_expire sends r_id and r_key to
 * /1/restaurant/authorize.json; each returns the response as the requested result type.
 */
using RalneLio.CE.Result.Api.Center;
using Newtonsoft.Json;

namespace RalneLio.CE.Server.Internet
{
    public partial class CenterCaller
    {
        public static r_wx_authorize wx_authorize(string account, string password)
        {
            // The credentials are URL-escaped.
            return Caller.Request<r_wx_authorize>("/1/wx/authorize.json", "account=" + System.Uri.EscapeDataString(account) + "&password=" + System.Uri.EscapeDataString(password));
        }

        public static r_restaurant_expire restaurant_expire(long r_id, string r_key)
        {
            return Caller.Request<r_restaurant_expire>("/1/restaurant/authorize.json", "r_id=" + r_id + "&r_key=" + r_key);
        }
    }
}
