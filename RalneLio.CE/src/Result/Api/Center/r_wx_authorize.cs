namespace RalneLio.CE.Result.Api.Center
{
    /// <summary>
    /// 中心服务器 /1/wx/authorize.json 的反馈
    /// </summary>
    public class r_wx_authorize : R
    {
    }
}
