/*
 * Models a tree of nodes read from XML elements, plus the NodeData table row. NodeClass carries
 * the common node fields and a NodeList of children, and ObjectClass adds nothing to it. Element
 * overrides LoadByXmlElement so that it also reads the value attributes and the Modbus mapping.
 * Most fields are strings taken straight from XML attribute text, while ModbusId, ModbusAddress
 * and StringLength are parsed to integers. NodeData is a separate flat record that holds a node id
 * with its value, data type and array flag as strings.
 */
using OpcUaGateway.ViewModel;
using SQLiteSugar;
using System;
using System.Collections.ObjectModel;
using System.Xml.Linq;

namespace OpcUaGateway.Entity
{
    /// <summary>
    /// 节点对象
    /// </summary>
    public class NodeClass:ViewModelBase
    {
        
        private string name;

        /// <summary>
        /// 节点名称
        /// </summary>
        public  string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private string description;

        /// <summary>
        /// 节点描述
        /// </summary>
        public  string Description
        {
            get { return description; }
            set { SetProperty(ref description, value); }
        }

        private string dataType;

        /// <summary>
        /// 地址数据类型
        /// </summary>
        public  string DataType
        {
            get { return dataType; }
            set { SetProperty(ref dataType, value); }
        }

        private string writable;

        /// <summary>
        /// 是否可写
        /// </summary>
        public  string Writable
        {
            get { return writable; }
            set { SetProperty(ref writable, value); }
        }

        /// <summary>
        /// Kept as text exactly as read from the Array attribute, so any numeric check on it needs
        /// a parse first.
        /// </summary>
        private string array;

        /// <summary>
        /// 数组长度（0 为非数组）
        /// </summary>
        public  string Array
        {
            get { return array; }
            set { SetProperty(ref array, value); }
        }

        private string isSaveToDB;

        /// <summary>
        /// 值是否需要保存
        /// </summary>
        public string IsSaveToDB
        {
            get { return isSaveToDB; }
            set { SetProperty(ref isSaveToDB, value); }
        }

        private string defaultValue;

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue
        {
            get { return defaultValue; }
            set { SetProperty(ref defaultValue, value); }
        }


        private int modbusId;

        /// <summary>
        /// Modbus映射的 ModbusId
        /// </summary>
        public int ModbusId
        {
            get { return modbusId; }
            set { SetProperty(ref modbusId, value); }
        }


        /// <summary>
        /// A fresh Element keeps the enum's default here when the XML names no known register type.
        /// </summary>
        private ModbusRegisterType modbusRegisterType;

        /// <summary>
        /// Modbus 寄存器类型
        /// </summary>
        public ModbusRegisterType ModbusRegisterType
        {
            get { return modbusRegisterType; }
            set { SetProperty(ref modbusRegisterType, value); }
        }

        private int stringLength;


        /// <summary>
        /// 字符串长度
        /// </summary>
        public int StringLength
        {
            get { return stringLength; }
            set { SetProperty(ref stringLength, value); }
        }

        private int modbusAddress;

        /// <summary>
        /// Modbus地址
        /// </summary>
        public int ModbusAddress { get => modbusAddress;
            set => SetProperty(ref modbusAddress, value); }

        /// <summary>
        /// 数据类型下拉
        /// </summary>
        public string[] DataTypeItems
        {
            // Builds a new array on every read, so each binding or caller gets its own copy of the
            // thirteen type names.
            get => new string[] { "Boolean", "Byte", "ByteString", "DateTime", "Double", "Float", "Int16", "Int32", "Int64", "SByte", "String", "UInt16", "UInt32" };
        }

        /// <summary>
        /// 子节点
        /// </summary>
        private ObservableCollection<NodeClass> nodeList;

        /// <summary>
        /// Stays null until something assigns a collection, because loading from XML here creates
        /// no children.
        /// </summary>
        public ObservableCollection<NodeClass> NodeList
        {
            get { return nodeList; }
            set { SetProperty(ref nodeList, value); }
        }

        /// <summary>
        /// Reads only Name and Description; a missing Name attribute throws NullReferenceException,
        /// while a missing Description becomes an empty string.
        /// </summary>
        public virtual void LoadByXmlElement(XElement element)
        {
           
          
            Name = element.Attribute("Name").Value;
            var desc = element.Attribute("Description");
            Description = desc == null ? string.Empty : desc.Value;
        }

  
    }



    /// <summary>
    /// 对象类型
    /// </summary>
    public class ObjectClass : NodeClass
    {

    }
  
    /// <summary>
    /// 变量类型
    /// </summary>
    public class Element : NodeClass
    {

        /// <summary>
        /// Reads all node attributes. Name, DataType, Writable and Array are required, and a
        /// missing one throws before the try block is reached, while Description and DefaultValue
        /// fall back to empty strings.
        /// </summary>
        public override void LoadByXmlElement(XElement element)
        {
            Name = element.Attribute("Name").Value;
            var desc = element.Attribute("Description");
            Description = desc == null ? string.Empty : element.Attribute("Description").Value;
            DataType = element.Attribute("DataType").Value;
            Writable = element.Attribute("Writable").Value;
            Array = element.Attribute("Array").Value;
            var dvalue = element.Attribute("DefaultValue");
            DefaultValue = dvalue == null ? string.Empty : element.Attribute("DefaultValue").Value;
            // The Modbus attributes are parsed in order inside one try block. The first missing or
            // non-numeric value ends the block silently and leaves every later property at its
            // previous value; for example, a missing ModbusId leaves register type, address and
            // string length untouched.
            try
            {
                ModbusId = int.Parse(element.Attribute("ModbusId")?.Value);
                // Compared against the ModbusRegisterTypeString constants; an unmatched or absent
                // value assigns nothing, so the property keeps whatever it held.
                if (element.Attribute("ModbusRegisterType")?.Value == ModbusRegisterTypeString.Coil)
                {
                    ModbusRegisterType = ModbusRegisterType.Coil;
                }
                else if (element.Attribute("ModbusRegisterType")?.Value == ModbusRegisterTypeString.HoldingRegister)
                {
                    ModbusRegisterType = ModbusRegisterType.HoldingRegister;
                }
                else if (element.Attribute("ModbusRegisterType")?.Value == ModbusRegisterTypeString.InputRegister)
                {
                    ModbusRegisterType = ModbusRegisterType.InputRegister;
                }
                else if (element.Attribute("ModbusRegisterType")?.Value == ModbusRegisterTypeString.DiscreteInput)
                {
                    ModbusRegisterType = ModbusRegisterType.DiscreteInput;
                }
                this.ModbusAddress = int.Parse(element.Attribute("ModbusAddress")?.Value);
                // The XML attribute is named StringLen, not StringLength.
                this.StringLength = int.Parse(element.Attribute("StringLen")?.Value);
            }
            catch(Exception)
            {
            }

        }
    }




    /// <summary>
    /// A flat table row for a node's value, where every value column is a string and the Arrary
    /// column keeps that spelling in both property and column name.
    /// </summary>
    [SugarMapping(TableName = "NodeData")]
    public class NodeData
    {
        /// <summary>
        /// 主键ID
        /// </summary>
        [SugarMapping(ColumnName = "Id")]
        public int Id { get; set; }
        /// <summary>
        /// 节点id
        /// </summary>
        [SugarMapping(ColumnName = "NodeId")]
        public string NodeId { get; set; }

        /// <summary>
        /// 值
        /// </summary>
        [SugarMapping(ColumnName = "Value")]
        public string Value { get; set; }

        /// <summary>
        /// 数据类型
        /// </summary>
        [SugarMapping(ColumnName = "DataType")]
        public string DataType { get; set; }

        /// <summary>
        /// 是否数组
        /// </summary>
        [SugarMapping(ColumnName = "Arrary")]
        public string Arrary { get; set; }
    }
}
