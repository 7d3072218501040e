using OpcUaGateway.Entity;
using System;
using System.Collections.Generic;

namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// 设备通信接口.
    /// </summary>
    /// <seealso cref="System.IDisposable" />
    public interface ICommunicationClient : IDisposable
    {
        /// <summary>
        /// 方法尝试连接目标.
        /// </summary>
        void Connect();

        /// <summary>
        /// 属性反应通信状态
        /// </summary>
        bool Connected { get; }

        /// <summary>
        /// 属性自动重连时间
        /// </summary>
        int ReconnectTime { get; set; }

        /// <summary>
        /// 方法读取一个节点的值 并且广播到所有接收方( ValueChanged事件)
        /// </summary>
        void ReadValue(Node node);

        /// <summary>
        /// 方法添加需要持续的数据节点（仅 <see cref="CollectDataType.Subscribe"/> 模式有效）
        /// </summary>
        void ReceiveNotifications(List<Node> nodes);

        /// <summary>
        /// 方法尝试写入
        /// </summary>
        void Write<T>(Node node, T value);
        /// <summary>
        /// Generic read addressed by a string identifier plus integer arguments; it returns the
        /// value and stores nothing in a node.
        /// </summary>
        T ReadValue<T>(string stringIdentifier, int[] args);
    }
}
