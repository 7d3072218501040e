using System;
using System.ComponentModel;

namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// 数据节点的数据类型
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Double
        /// </summary>
        Double,
        /// <summary>
        /// Boolean
        /// </summary>
        Boolean,
        /// <summary>
        /// Int16
        /// </summary>
        Int16,
        /// <summary>
        /// Int32
        /// </summary>
        Int32,
        /// <summary>
        /// Int64
        /// </summary>
        Int64,
        /// <summary>
        /// UInt16
        /// </summary>
        UInt16,
        /// <summary>
        /// UInt32
        /// </summary>
        UInt32,
        /// <summary>
        /// UInt64
        /// </summary>
        UInt64,
        /// <summary>
        /// Float
        /// </summary>
        [Description("Single")]
        Float,
        /// <summary>
        /// SByte
        /// </summary>
        SByte,
        /// <summary>
        /// Byte
        /// </summary>
        Byte,
        /// <summary>
        /// DateTime
        /// </summary>
        DateTime,
        /// <summary>
        /// String
        /// </summary>
        String
    }

}
