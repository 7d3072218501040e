/*
 * Describes one Modbus device both as a row of the ModbusInfo table and as a bindable view-model
 * object. Each property keeps a private backing field and writes it through the base class's
 * SetProperty. Its SugarMapping attribute names the column it is stored in. TCP settings (IP,
 * Port) and serial settings (Com, BaudRate, Parity, StopBits) sit on the same record, with
 * ModbusType and EndianType set per device.
 */
using OpcUaGateway.ViewModel;
using SQLiteSugar;
using System.IO.Ports;

namespace OpcUaGateway.Entity
{
    /// <summary>
    /// Modbus 设备配置
    /// </summary>
    [SugarMapping(TableName = "ModbusInfo")]
    public class ModbusInfo:ViewModelBase
    {
        private int id;

        [SugarMapping(ColumnName = "id")]
        public int Id
        {
            get { return id;}
            set{ SetProperty(ref id,value); }
        }

        private string equipName;

        /// <summary>
        /// 设备名称
        /// </summary>
        [SugarMapping(ColumnName = "equipName")]
        public string EquipName
        {
            get { return equipName; }
            set { SetProperty(ref equipName, value); }
        }

        private string ip;

        /// <summary>
        /// IP地址
        /// </summary>
        [SugarMapping(ColumnName = "ip")]
        public string IP
        {
            get { return ip; }
            set { SetProperty(ref ip, value); }
        }

        private int port;

        /// <summary>
        /// 端口
        /// </summary>
        [SugarMapping(ColumnName = "port")]
        public int Port
        {
            get { return port; }
            set { SetProperty(ref port, value); }
        }

        /// <summary>
        /// A new device starts with 1000 until a stored or entered value replaces it.
        /// </summary>
        private int refreshInterval = 1000;

        /// <summary>
        /// 刷新周期
        /// </summary>
        [SugarMapping(ColumnName = "refreshInterval")]
        public int RefreshInterval
        {
            get { return refreshInterval; }
            set { SetProperty(ref refreshInterval, value); }
        }

        private string com;

        /// <summary>
        /// COM
        /// </summary>
        [SugarMapping(ColumnName = "com")]
        public string Com
        {
            get { return com; }
            set { SetProperty(ref com, value); }
        }


        /// <summary>
        /// Holds the value kept in the ModbusType column, and a new object keeps the enum's default
        /// until it is set.
        /// </summary>
        private ModbusType modbusType;

        /// <summary>
        /// Modbus设备映射类型
        /// </summary>
        [SugarMapping(ColumnName = "ModbusType")]
        public ModbusType ModbusType
        {
            get { return modbusType; }
            set { SetProperty(ref modbusType, value); }
        }


        /// <summary>
        /// Left at the enum's default value until it is assigned or loaded.
        /// </summary>
        private ModbusEndianType endianType;

        /// <summary>
        /// Modbus消息编码格式
        /// </summary>
        [SugarMapping(ColumnName = "endianType")]
        public ModbusEndianType EndianType
        {
            get { return endianType; }
            set { SetProperty(ref endianType, value); }
        }

        /// <summary>
        /// A new device starts with 9600 baud, slave id 1, even parity and one stop bit, as set by
        /// this field initializer and the ones below.
        /// </summary>
        private int baudRate = 9600;

        /// <summary>
        /// 串口波特率
        /// </summary>
        [SugarMapping(ColumnName = "baudRate")]
        public int BaudRate
        {
            get { return baudRate; }
            set { SetProperty(ref baudRate, value); }
        }


        private int slaveId = 1;

        /// <summary>
        /// Modbus从站id
        /// </summary>
        [SugarMapping(ColumnName = "slaveId")]
        public int SlaveId
        {
            get { return slaveId; }
            set { SetProperty(ref slaveId, value); }
        }

        private Parity parity = Parity.Even;

        /// <summary>
        /// 奇偶校验位
        /// </summary>
        [SugarMapping(ColumnName = "Parity")]
        public Parity Parity
        {
            get { return parity; }
            set { SetProperty(ref parity, value); }
        }

        private StopBits stopBits = StopBits.One;

        /// <summary>
        /// 停止位
        /// </summary>
        [SugarMapping(ColumnName = "StopBits")]
        public StopBits StopBits
        {
            get { return stopBits; }
            set { SetProperty(ref stopBits, value); }
        }

        /// <summary>
        /// Nullable, so the property can hold null as well as true and false; a new object starts
        /// as true.
        /// </summary>
        private bool? isEnabled = true;

        /// <summary>
        /// 是否启用
        /// </summary>
        [SugarMapping(ColumnName = "isEnabled")]
        public bool? IsEnabled
        {
            get { return isEnabled; }
            set { SetProperty(ref isEnabled, value); }
        }

        /// <summary>
        /// Carries a column mapping like the settings above, so the connection state is part of the
        /// mapped row too.
        /// </summary>
        private bool connected;

        /// <summary>
        /// 是否连接
        /// </summary>
        [SugarMapping(ColumnName = "Connected")]
        public bool Connected{
            get { return connected;}
            set { SetProperty(ref connected, value); }
        }

        /// <summary>
        /// Returns EquipName, so wherever the device is shown through ToString it appears by name;
        /// the result is null while EquipName is unset.
        /// </summary>
        public override string ToString()
        {
            return EquipName;
        }



     }
}
