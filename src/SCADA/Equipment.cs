/*
 * Describes one field device read from XML attributes, and runs the polling loop that keeps its
 * connection alive and refreshes its nodes through an ICommunicationClient. CommunicationClient is
 * marked XmlIgnore and must be assigned before Update runs, because Update uses it at the start of
 * every pass. Each pass copies the client's connection state into Connected, which raises
 * ConnectedStatusChanged and logs only on a change. Then it reads every Polling node in order and
 * sleeps RefreshInterval. Read failures bump the client's ReconnectTime, trigger a reconnect
 * depending on the exception message or after repeated failures, and are logged once per failure
 * streak of each node.
 */
using OpcUaGateway.Helpers;
using OpcUaGateway.SCADA;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace OpcUaGateway.SCADA
{
    /// <summary>
    /// 通讯设备
    /// </summary>
    public class Equipment
    {
        #region 属性

        /// <summary>
        /// 设备名称
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }
        /// <summary>
        /// 设备类型
        /// </summary>
        [XmlAttribute("EquipType")]
        public EquipType EquipType { get; set; }

        /// <summary>
        /// Ip地址
        /// </summary>
        [XmlAttribute("IP")]
        public string IP { get; set; }
        /// <summary>
        /// 端口
        /// </summary>
        [XmlAttribute("Port")]
        public int Port { get; set; }
        /// <summary>
        /// 串口号
        /// </summary>
        [XmlAttribute("SerialPort")]
        public string SerialPort { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        [XmlAttribute("Description")]
        public string Description { get; set; }
        /// <summary>
        /// Each device owns a Log instance, but Log keeps its queue and settings in static fields,
        /// so all devices write through the same writer thread and directory.
        /// </summary>
        private readonly Log log = new Log(LogFrequency.Daily);
        /// <summary>
        /// Modbus站号
        /// </summary>
        [XmlAttribute("SlaveId")]
        public byte SlaveId { get; set; } = 1;
        /// <summary>
        /// 波特率
        /// </summary>
        [XmlAttribute("BaudRate")]
        public int BaudRate { get; set; } = 9600;
        /// <summary>
        /// 奇偶校验
        /// </summary>
        [XmlAttribute("Parity")]
        public Parity Parity { get; set; } = Parity.Even;
        /// <summary>
        /// 停止位
        /// </summary>
        [XmlAttribute("StopBits")]
        public StopBits StopBits { get; set; } = StopBits.One;
        /// <summary>
        /// 是否需要指定用户令牌
        /// True-使用指定用户令牌访问OPCUA服务，False-使用匿名用户访问OPCUA服务
        /// </summary>
        [XmlAttribute("IsUserToken")]
        public bool IsUserToken { get; set; }
        /// <summary>
        /// 用户名
        /// </summary>
        [XmlAttribute("UserName")]
        public string UserName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        [XmlAttribute("Password")]
        public string Password { get; set; }
        /// <summary>
        /// 高低位
        /// </summary>
        [XmlAttribute("HighLowBit")]
        public int HighLowBit { get; set; }

        /// <summary>
        /// 是否连接
        /// </summary>
        [XmlIgnore]
        public bool Connected
        {
            // Returns the cached flag; it only follows the client when Update assigns it at the
            // start of each pass.
            get => IsConnect;
            set
            {
                // The event and log line fire only on a real change and before the field is
                // updated. Setting true while false raises (this, true), logs the connection, then
                // stores true. Setting true again only reassigns.
                if (IsConnect != value)
                {
                    ConnectedStatusChanged?.Invoke(this, value);

                    if (value)
                    {
                        log.Info(Strings.Device + Name + Strings.ConnectedSuccess);
                    }
                    else
                    {
                        log.Info(Strings.Device + Name + Strings.LostConnect);
                    }
                }

                IsConnect = value;
            }
        }
        /// <summary>
        /// 是否连接字段
        /// </summary>
        private bool IsConnect;
        internal CancellationTokenSource oldCts = new CancellationTokenSource();
        internal TaskFactory taskFactory = new TaskFactory();

        /// <summary>
        /// 连接状态改变事件
        /// </summary>
        public event Action<object, bool> ConnectedStatusChanged;
        /// <summary>
        /// 更新数据
        /// </summary>
        internal void Update(CancellationToken token)
        {
            // Cancellation is checked only at the top of each pass and between nodes, so stopping
            // can take up to one node read plus RefreshInterval.
            while (true)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                // Pulling the state from the client here is what raises ConnectedStatusChanged
                // when a connection drops or comes back between passes.
                Connected = CommunicationClient.Connected;

                if (Connected == true)
                {
                    if (Nodes != null && Nodes.Count > 0)
                    {
                        foreach (Node node in Nodes)
                        {
                            if (token.IsCancellationRequested)
                            {
                                // This break leaves only the node loop; the outer loop still
                                // sleeps RefreshInterval before it sees the token again.
                                break;
                            }

                            try
                            {
                                switch (node.CollectDataType)
                                {
                                    case CollectDataType.Polling:
                                        CommunicationClient.ReadValue(node);
                                        // Adds 10 ms after every successful read, so a pass over
                                        // 20 nodes takes at least 200 ms plus RefreshInterval.
                                        Thread.Sleep(10);
                                        // IsCollectSuccess false marks a node that failed earlier,
                                        // so recovery is logged once and the flag is restored.
                                        if (node.IsCollectSuccess == false)
                                        {
                                            node.IsCollectSuccess = true;
                                            log.Info(Strings.CollectionNode + node.Name + Strings.Recover);
                                        }

                                        // Any successful read resets the counter, so ReconnectTime
                                        // counts consecutive failures across all nodes, not
                                        // failures per node.
                                        CommunicationClient.ReconnectTime = 0;
                                        break;
                                    default: break; //收集的数据类型错误
                                }
                            }
                            catch (Exception e)
                            {
                                if (CommunicationClient != null)
                                    CommunicationClient.ReconnectTime++;

                                // Reconnect choices depend on matching the exception message text
                                // against the Strings resources, so messages worded differently
                                // fall through to the counter check below. Connect errors are
                                // swallowed, and the next pass retries.
                                if (e.Message.Contains(Strings.ForciblyClosed) == true)
                                {
                                    Connected = false;
                                    try
                                    {
                                        CommunicationClient.Connect();
                                    }
                                    catch { }
                                }
                                else if (e.Message.Contains(Strings.TimeOutException) == true)
                                {
                                    Connected = false;
                                    try
                                    {
                                        // Only ModbusTcp clients are thrown away and rebuilt from
                                        // the configured IP, Port, SlaveId and HighLowBit; other
                                        // device types reconnect the existing client.
                                        if (this.EquipType == EquipType.ModbusTcp)
                                        {
                                            CommunicationClient?.Dispose();
                                            CommunicationClient = new ModbusCommunicationClient(IP, Port, SlaveId, HighLowBit, false);
                                        }

                                        CommunicationClient.Connect();
                                    }
                                    catch { }
                                }
                                else if (e.Message.Contains(Strings.TimeOutException) || e.Message.Contains(Strings.NotReadUsefulNumberOfBytesException))
                                {
                                    // Same rebuild-and-connect steps as above, here reached for a
                                    // message containing NotReadUsefulNumberOfBytesException.
                                    Connected = false;
                                    try
                                    {
                                        if (this.EquipType == EquipType.ModbusTcp)
                                        {
                                            CommunicationClient?.Dispose();
                                            CommunicationClient = new ModbusCommunicationClient(IP, Port, SlaveId, HighLowBit, false);
                                        }

                                        CommunicationClient.Connect();
                                    }
                                    catch { }
                                }


                                // Forces a reconnect on the third consecutive failure, when the
                                // counter goes 1, 2, 3. The counter is a property of the client
                                // object, so after a ModbusTcp client is replaced above, this
                                // reads the new object's counter.
                                if (CommunicationClient.ReconnectTime > 2)
                                {
                                    Connected = false;
                                    try
                                    {
                                        if (this.EquipType == EquipType.ModbusTcp)
                                        {
                                            CommunicationClient?.Dispose();
                                            CommunicationClient = new ModbusCommunicationClient(IP, Port, SlaveId, HighLowBit, false);
                                        }

                                        CommunicationClient.Connect();
                                    }
                                    catch { }
                                }

                                // Logs the first failure of a node and then sets IsPushed true and
                                // IsCollectSuccess false. Further failures stay silent until a
                                // successful read sets IsCollectSuccess true again, after which
                                // the next failure is logged.
                                if (node.IsCollectSuccess || node.IsPushed == false)
                                {
                                    node.IsPushed = true;
                                    node.IsCollectSuccess = false;
                                    log.Error(Strings.CollectionNode + node.Name + Strings.Exception + e.Message + e.StackTrace);
                                }
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        // While disconnected, no nodes are read; each pass only tries to connect
                        // and ignores failures, then waits RefreshInterval.
                        CommunicationClient.Connect();
                    }
                    catch { }
                }

                // With no RefreshInterval attribute the value stays 0, and the loop runs again
                // without a pause when disconnected.
                Thread.Sleep(RefreshInterval);
            }
        }
        /// <summary>
        /// 刷新间隔
        /// </summary>
        [XmlAttribute("RefreshInterval")]
        public int RefreshInterval { get; set; }
        /// <summary>
        /// 节点集合
        /// </summary>
        public List<Node> Nodes { get; set; } = new List<Node>();

        /// <summary>
        /// 连接客户端
        /// </summary>
        [XmlIgnore]
        public ICommunicationClient CommunicationClient { get; set; }

        #endregion
    }
}
