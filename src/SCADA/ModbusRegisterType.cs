namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// Modbus 寄存器类型
    /// </summary>
    public enum ModbusRegisterType
    {
        /// <summary> 可读取写入 </summary>
        Coil = 1,
        /// <summary> 可读取写入 </summary>
        HoldingRegister = 0,
        /// <summary> 只读 </summary>
        DiscreteInput = 2,
        //输入寄存器
        /// <summary> 只读 </summary>
        InputRegister = 3,
    }
}
