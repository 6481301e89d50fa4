namespace RalneLio.CE.Server.Internet.Node
{
    /// <summary>
    /// 断开连接的特有反馈
    /// </summary>
    public class disconnect : R
    {
    }
}
