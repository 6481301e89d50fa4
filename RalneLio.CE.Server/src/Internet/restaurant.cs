/*
 * Asks the center host, by restaurant id, for that restaurant's node and push host strings,
 * returned in host_result.
 */
namespace RalneLio.CE.Server.Internet
{
    public partial class CenterCaller
    {
        public class restaurant
        {
            public class host_result : R
            {
                public string node;
                public string push;
            }

            public static CenterCaller.restaurant.host_result host(long r_id)
            {
                return Caller.Request<host_result>("/1.2/restaurant/host.json", "r_id=" + r_id);
            }
        }
    }
}
