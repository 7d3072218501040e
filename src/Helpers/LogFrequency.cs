/*
 * Four rollover periods, from a day up to a year.
 */
namespace OpcUaGateway.Helpers
{
    /// <summary>
    /// 日志文件的切分周期
    /// </summary>
    public enum LogFrequency
    {
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
