namespace RalneLio.CE
{
    /// <summary>
    /// 数据库执行出错时的处理方式
    /// </summary>
    public enum ExceptionalHandling
    {
        /// <summary>
        /// 不做处理
        /// </summary>
        None,
        /// <summary>
        /// 回滚事务
        /// </summary>
        Rollback,
        /// <summary>
        /// 关闭并释放连接
        /// </summary>
        CloseAndDispose
    }
}
