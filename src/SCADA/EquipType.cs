namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// 设备类型枚举.
    /// </summary>
    public enum EquipType
    {
        /// <summary>
        /// The beckhoff plc
        /// </summary>
        BeckhoffPLC = 0,
        /// <summary>
        /// The modbus TCP
        /// </summary>
        ModbusTcp = 1,
        /// <summary>
        /// The modbus UDP
        /// </summary>
        ModbusUDP = 2,
        /// <summary>
        /// The modbus RTU
        /// </summary>
        ModbusRTU = 3,
        /// <summary>
        /// The opc ua
        /// </summary>
        OpcUa = 4,
        /// <summary>
        /// The fins TCP
        /// </summary>
        FinsTcp = 5,
        /// <summary>
        /// The shared memory
        /// </summary>
        SharedMemory = 6,
        /// <summary>
        /// The ini file
        /// </summary>
        IniFile = 7,
        /// <summary>
        /// The siemens S7-200 plc
        /// </summary>
        Siemens200 = 8
    }

}
