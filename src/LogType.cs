/*
 * Distinguishes three categories of log.
 */
namespace OpcUaGateway
{
    /// <summary>
    /// 日志类型，每种类型写入自己的目录
    /// </summary>
    public enum LogType
    {
        Info,
        Error,
        System
    }
}
