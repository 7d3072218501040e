namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// 节点地址的类型：OPC UA 用字符串id，Modbus 用数字地址
    /// </summary>
    public enum NodeIdentifierType
    {
        Numeric = 0,
        String = 1
    }
}
