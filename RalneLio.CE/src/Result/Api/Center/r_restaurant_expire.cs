namespace RalneLio.CE.Result.Api.Center
{
    /// <summary>
    /// 中心服务器 /1/restaurant/authorize.json 的反馈
    /// </summary>
    public class r_restaurant_expire : R
    {
    }
}
