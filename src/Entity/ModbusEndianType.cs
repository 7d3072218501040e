/*
 * Names the two byte orders Modbus data may use, valued 0 and 1.
 */
namespace OpcUaGateway.Entity
{
    /// <summary>
    /// modbus数据的字节序
    /// </summary>
    public enum ModbusEndianType
    {
        LittleEndian = 0,
        BigEndian = 1
    }
}
