/*
 * Gives every CenterCaller member one shared HttpCaller for the configured center host.
 */
namespace RalneLio.CE.Server.Internet
{
    public partial class CenterCaller
    {
        static readonly HttpCaller Caller = new HttpCaller(InternetManager.Config.CenterHost);

        public string HttpHost { get { return Caller.Host; } }
    }
}
