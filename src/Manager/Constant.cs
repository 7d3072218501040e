namespace OpcUaGateway.Manager
{
    /// <summary>
    /// 服务器读取的配置项
    /// </summary>
    public static class Constant
    {
        /// <summary> 与 Cons.OpcUaServerPort 相同 </summary>
        public const string OpcUaPort = Cons.OpcUaServerPort;
    }
}
