namespace RalneLio.CE.Result.Api.City
{
    /// <summary>
    /// 城市服务器的餐厅信息反馈
    /// </summary>
    public class r_restaurant_info : R
    {
    }
}
