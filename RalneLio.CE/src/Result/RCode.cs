namespace RalneLio.CE
{
    /// <summary>
    /// 业务处理结果代码（服务器反馈的 result 字段）
    /// </summary>
    public enum RCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// 失败
        /// </summary>
        Failure = 1,
        /// <summary>
        /// 发生异常
        /// </summary>
        Exception = 2,
        /// <summary>
        /// 解析失败
        /// </summary>
        AnalyzeFail = 3,
        /// <summary>
        /// 参数为空
        /// </summary>
        ArgumentNull = 4,
        /// <summary>
        /// 设置错误
        /// </summary>
        Setting = 5,
        /// <summary>
        /// 在线授权失败
        /// </summary>
        Onlie_Authorize = 6,
        R008 = 8,
        R200 = 200
    }
}
