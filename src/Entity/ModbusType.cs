/*
 * Names the three Modbus transports, TCP, RTU and UDP, valued 0 to 2.
 */
namespace OpcUaGateway.Entity
{
    /// <summary>
    /// 通信类型
    /// </summary>
    public enum ModbusType
    {
        ModbusTcp=0,
        ModbusRtu=1,
        ModbusUdp=2
    }
}
