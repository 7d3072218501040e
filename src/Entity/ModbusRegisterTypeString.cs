/*
 * Turns each ModbusRegisterType member into its name through nameof, so these strings change with
 * the enum if a member is renamed.
 */
namespace OpcUaGateway.Entity
{
    /// <summary>
    /// 节点文件中 ModbusRegisterType 属性的值（NodeManageViewModel 写入的枚举名）
    /// </summary>
    public static class ModbusRegisterTypeString
    {
        public const string HoldingRegister = nameof(ModbusRegisterType.HoldingRegister);
        public const string Coil = nameof(ModbusRegisterType.Coil);
        public const string DiscreteInput = nameof(ModbusRegisterType.DiscreteInput);
        public const string InputRegister = nameof(ModbusRegisterType.InputRegister);
    }
}
