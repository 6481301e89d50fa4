/*
 * Sends update checks to a host fixed from InternetManager.Config.UpdateHost when the type
 * initialises; Alpha feeds the alpha query flag.
 */
using RalneLio.CE.Server.Internet.Update.Entity;
namespace RalneLio.CE.Server.Internet.Update
{
    public class UpdateCaller
    {
        public static bool Alpha;
        public static check.result check(check arg)
        {
            return Caller.Request<check.result>("/check.ashx", arg.ToString());
        }
        private static HttpCaller Caller = new HttpCaller(InternetManager.Config.UpdateHost);
        public static string Host { get { return Caller.Host; } }
    }
}
