namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// 数据采集方式枚举
    /// </summary>
    public enum CollectDataType
    {
        /// <summary>
        /// 轮询
        /// </summary>
        Polling = 0,
        /// <summary>
        /// 订阅
        /// </summary>
        Subscribe = 1,
        /// <summary>
        /// 客户端无数据采集功能（或者数据采集功能未开启）
        /// </summary>
        None = 2

    }

}
