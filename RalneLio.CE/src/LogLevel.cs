/*
 * Log severities, valued 0 (Info) to 4 (Fatal) in declaration order.
 */
namespace RalneLio.CE
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum LogLevel
    {
        Info,
        Exception,
        Debug,
        Warn,
        Fatal
    }
}
