/*
 * Keeps a single shared list of equipment and their named variables (nodes), filled from an XML
 * file or by AddEquipment, and routes reads and writes to each equipment's communication client.
 * Collect is the step that brings equipment online: it rebuilds a client per equipment from its
 * EquipType, connects it, subscribes nodes for notifications on Siemens200 and OpcUa, wires node
 * change events to PropertyChanged and restarts each equipment's Update loop on a task. Node
 * lookups search every equipment by exact name, so node names are kept unique across all
 * equipment. Most methods walk _equips without a null check, so LoadConfig or AddEquipment must
 * run before them.
 */
using SCADA.Communication.CommunicationClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace OpcUaGateway.SCADA
{
    public class Application : IDisposable
    {
        /// <summary>
        /// Stays null until LoadConfig or the first AddEquipment; lookups such as GetEquipment,
        /// AddNode or Write throw NullReferenceException while it is null.
        /// </summary>
        private List<Equipment> _equips;

        private static Application app;

        /// <summary>
        /// Collect adds this event's current delegate to every node, so only handlers already
        /// subscribed when Collect runs receive node changes; later subscribers are not attached
        /// until Collect runs again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used by Connect and Collect to report a device's connection failure, so one failing
        /// device does not stop the loop from reaching the others.
        /// </summary>
        private readonly MessageBoxWindow msg = new MessageBoxWindow(MessageBoxType.Info);

        private Application() { }

        /// <summary>
        /// Creates the single instance on first call and returns the same object afterwards, even
        /// after Dispose has cleared its equipment list.
        /// </summary>
        public static Application Instance()
        {
            if (app == null)
            {
                app = new Application();

            }
            return app;
        }

        public List<Equipment> GetEquipmentList()
        {
            return _equips;
        }

        /// <summary>
        /// Returns the first equipment whose name matches exactly (case-sensitive), or null when
        /// none does.
        /// </summary>
        public Equipment GetEquipment(string name)
        {
            foreach (Equipment item in _equips)
            {
                if (item.Name == name)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The first add creates the list and needs no duplicate check; later adds compare the name
        /// against every entry and throw before anything is added.
        /// </summary>
        public void AddEquipment(Equipment equip)
        {
            if (_equips == null)
            {
                _equips = new List<Equipment>();
            }
            else
            {
                foreach (var item in _equips)
                {
                    if (item.Name == equip.Name)
                    {
                        throw new Exception($"设备名称{equip.Name}重复，请检查");
                    }
                }
            }
            _equips.Add(equip);
            // Collect disposes and reconnects all equipment, not only the new one, and restarts
            // all update loops.
            Collect();
        }

        /// <summary>
        /// Matches by name and copies the configuration fields onto the existing object; Name and
        /// the Nodes list are left as they were. Returns false when the list is null or no name
        /// matches.
        /// </summary>
        public bool UpdateEquipment(Equipment equip)
        {
            if (_equips != null)
            {
                foreach (var item in _equips)
                {
                    if (item.Name == equip.Name)
                    {
                        item.Port = equip.Port;
                        item.IP = equip.IP;
                        item.EquipType = equip.EquipType;
                        item.RefreshInterval = equip.RefreshInterval;
                        item.Description = equip.Description;
                        item.IsUserToken = equip.IsUserToken;
                        item.UserName = equip.UserName;
                        item.Password = equip.Password;
                        item.HighLowBit = equip.HighLowBit;
                        item.SerialPort = equip.SerialPort;
                        item.SlaveId = equip.SlaveId;
                        item.BaudRate = equip.BaudRate;
                        item.Parity = equip.Parity;
                        item.StopBits = equip.StopBits;
                        // Reconnecting here makes the copied address, port and serial settings
                        // take effect for every equipment at once.
                        Collect();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Stops the equipment's update loop and releases its client before removing it, so no loop
        /// or connection is left running for a removed entry.
        /// </summary>
        public bool DeleteEquipment(string name)
        {
            foreach (var item in _equips)
            {
                if (item.Name == name)
                {
                    if (item.oldCts != null)
                    {
                        item.oldCts.Cancel();
                    }
                    item.oldCts = null;
                    if (item.CommunicationClient != null)
                    {
                        item.CommunicationClient.Dispose();
                    }
                    _equips.Remove(item);
                    // Returning right after Remove avoids advancing the foreach enumerator over a
                    // changed list, which would throw InvalidOperationException.
                    return true;
                }
            }
            return false;
        }

        public bool AddNode(string equipName, Node node)
        {
            // Runs before the equipment lookup, so a duplicate name throws even when equipName
            // matches no equipment.
            CheckNodeName(node.Name);
            foreach (var item in _equips)
            {
                if (item.Name == equipName)
                {
                    // Collect is not called, so the new node gets no notification subscription or
                    // PropertyChanged wiring until Collect runs again.
                    item.Nodes.Add(node);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches every equipment; the immediate return after Remove keeps the inner enumerator
        /// from running on the changed Nodes list.
        /// </summary>
        public bool DeleteNode(string nodeName)
        {
            foreach (var item in _equips)
            {
                foreach (var node in item.Nodes)
                {
                    if (node.Name == nodeName)
                    {
                        item.Nodes.Remove(node);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Copies fields onto each node with the same name without stopping at the first match;
        /// with unique names that is at most one node. Name and the current value are not copied,
        /// and nothing happens if no name matches.
        /// </summary>
        public void UpdateNode(Node node)
        {
            foreach (var item in _equips)
            {
                foreach (var nd in item.Nodes)
                {
                    if (nd.Name == node.Name)
                    {
                        nd.DataJob = node.DataJob;
                        nd.ModbusRegisterType = node.ModbusRegisterType;
                        nd.CollectDataType = node.CollectDataType;
                        nd.IsCollectSuccess = node.IsCollectSuccess;
                        nd.IsArrary = node.IsArrary;
                        nd.IsWritable = node.IsWritable;
                        nd.NodeIdentifierType = node.NodeIdentifierType;
                        nd.StringIdentifier = node.StringIdentifier;
                        nd.NumericIdentifier = node.NumericIdentifier;
                        nd.StringLength = node.StringLength;
                        nd.Description = node.Description;
                        nd.ArraryLength = node.ArraryLength;
                        nd.DataType = node.DataType;
                        nd.FirstNotTriggerEvent = node.FirstNotTriggerEvent;
                    }

                }
            }
        }

        /// <summary>
        /// 从Xml文件中加载设备集合Equips
        /// </summary>
        /// <param name="xmlPath"></param>
        public void LoadConfig(string xmlPath = null)
        {
            if (string.IsNullOrEmpty(xmlPath))
            {
                // With no path given, reads setting.xml from the process's current working
                // directory.
                xmlPath = $@"{Environment.CurrentDirectory}\setting.xml";
            }

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<Equipment>));
            // FileMode.Open throws if the file does not exist.
            using (FileStream fileStream = new FileStream(xmlPath, FileMode.Open, FileAccess.Read))
            {
                _equips = (List<Equipment>)xmlSerializer.Deserialize(fileStream);
            }
            // If validation throws, _equips still holds the list just loaded.
            CheckNodeNames();
        }

        /// <summary>
        /// Throws when any node in any equipment already uses the name, keeping node names unique
        /// across all equipment.
        /// </summary>
        private void CheckNodeName(string name)
        {
            foreach (var equip in _equips)
            {
                foreach (var item in equip.Nodes)
                {
                    if (item.Name == name)
                    {
                        throw new Exception($"变量名称{name}重复，请检查");
                    }
                }
            }
        }

        /// <summary>
        /// Validates the loaded configuration and throws on the first problem found; the only value
        /// it changes is a non-positive RefreshInterval.
        /// </summary>
        private void CheckNodeNames()
        {
            if (_equips != null && _equips.Count > 0)
            {
                // Groups equipment by name and keeps keys seen more than once; two entries named
                // PLC1 give ["PLC1"] and the method throws.
                List<string> duplicateEquipNames = _equips.GroupBy(x => x.Name).Where(x => x.Count() > 1).Select(x => x.Key).ToList();
                if (duplicateEquipNames.Count() > 0)
                {
                    throw new Exception("通讯设备名称不能有重复，请检查");
                }

                IList<Node> allNodes = new List<Node>();
                foreach (var item in _equips)
                {
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        throw new Exception("通讯设备名称不能为Null或者空字符串");
                    }
                    // An IP address is required only for Siemens200, OpcUa, ModbusTcp and FinsTcp;
                    // ModbusUDP is not checked here.
                    if ((item.EquipType == EquipType.Siemens200 || item.EquipType == EquipType.OpcUa || item.EquipType == EquipType.ModbusTcp || item.EquipType == EquipType.FinsTcp) && string.IsNullOrEmpty(item.IP))
                    {
                        throw new Exception($"设备:{item.Name}的IP地址不能为null或者空字符串");
                    }
                    if ((item.EquipType == EquipType.Siemens200 || item.EquipType == EquipType.OpcUa || item.EquipType == EquipType.ModbusTcp || item.EquipType == EquipType.FinsTcp) && item.Port <= 0)
                    {
                        throw new Exception($"设备:{item.Name}的端口号不能为负数或者0");
                    }
                    if (item.EquipType == EquipType.ModbusRTU && string.IsNullOrEmpty(item.SerialPort))
                    {
                        throw new Exception($"设备:{item.Name}串口号不能为null");
                    }
                    if (item.RefreshInterval <= 0)
                    {
                        // A missing or non-positive interval, including the XML default of 0,
                        // becomes 100.
                        item.RefreshInterval = 100;
                    }
                    if (item.Nodes != null && item.Nodes.Count > 0)
                    {
                        foreach (var node in item.Nodes)
                        {
                            if (string.IsNullOrEmpty(node.Name))
                            {
                                throw new Exception("变量名称不能为null或者空字符串");
                            }
                            // Zero is accepted as a numeric address; only negatives are rejected.
                            if (node.NodeIdentifierType == NodeIdentifierType.Numeric && node.NumericIdentifier < 0)
                            {
                                throw new Exception($"变量{node.Name}的数字地址不能为负数");
                            }
                            if (node.NodeIdentifierType == NodeIdentifierType.String && string.IsNullOrEmpty(node.StringIdentifier))
                            {
                                throw new Exception($"变量{node.Name}是字符串格式的地址，不能为null或者空字符串");
                            }
                            if (node.IsArrary && node.ArraryLength <= 0)
                            {
                                throw new Exception($"变量{node.Name}为数组，长度为小于1");
                            }
                            allNodes.Add(node);
                        }

                    }

                    // allNodes collects nodes from every equipment seen so far, so this check
                    // catches duplicates across equipment: if A has T1 and B has T1, the pass for
                    // B groups T1 with a count of 2 and throws.
                    if (allNodes != null && allNodes.Count > 1)
                    {
                        List<string> duplicateNodeNames = allNodes.GroupBy(x => x.Name).Where(x => x.Count() > 1).Select(x => x.Key).ToList();
                        if (duplicateNodeNames.Count() >= 1)
                        {
                            throw new Exception("变量名称不能有重复，请检查");
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Checks run in this order: writability, value type against DataType, then client
        /// existence and connection, so a type mismatch is reported even for a disconnected device.
        /// Returns false when no node has the name.
        /// </summary>
        public bool Write<T>(string name, T value)
        {
            bool result = false;
            foreach (var item in _equips)
            {
                foreach (Node node in item.Nodes)
                {
                    if (node.Name == name)
                    {
                        if (!node.IsWritable)
                        {
                            throw new Exception("变量只读，不能写入值，请检查变量");
                        }
                        // The generic type must match exactly; writing an int to a Float node
                        // throws here.
                        CheckWriteDataType(node, value);
                        if (item.CommunicationClient == null)
                        {
                            throw new Exception("请先连接设备再写入值");
                        }
                        if (!item.CommunicationClient.Connected)
                        {
                            throw new Exception($"设备{item.Name}连接失败，请检查通讯地址配置是否正确");
                        }
                        item.CommunicationClient.Write(node, value);
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Requires the owning equipment to have a client from Collect or Connect; the value
        /// returned is node.Value after ReadValue has been called on that node.
        /// </summary>
        public object ReadData(string name)
        {
            foreach (var item in _equips)
            {
                foreach (Node node in item.Nodes)
                {
                    if (node.Name == name)
                    {
                        item.CommunicationClient.ReadValue(node);
                        return node.Value;
                    }
                }
            }
            throw new Exception("没有找到" + name + "的变量");
        }

        /// <summary>
        /// Reads by raw address within one named equipment, passing args through to the client
        /// unchanged; throws when the equipment name is not found.
        /// </summary>
        public T ReadData<T>(string stringIdentifier, string equipName, int[] args = null)
        {
            foreach (var item in _equips)
            {
                if (item.Name == equipName)
                {
                    return item.CommunicationClient.ReadValue<T>(stringIdentifier, args);
                }
            }
            throw new Exception("没有找到" + equipName + "的变量");
        }

        /// <summary>
        /// The node's DataType enum name names a System type (Float names System.Single), e.g. Int32 gives
        /// System.Int32. Matching is exact, so writing an int to a node whose type is not Int32
        /// throws. An array node of Int32 needs an int[] value.
        /// </summary>
        private void CheckWriteDataType<T>(Node node, T value)
        {
            string typeName = node.DataType.ToString();
            typeName = typeName == "Float" ? "Single" : typeName;
            // Type.GetType with a namespace-qualified name resolves types in mscorlib, so Int32
            // gives System.Int32; a name it cannot resolve yields null and the comparisons below
            // then throw NullReferenceException.
            Type systemType = Type.GetType("System." + typeName);
            if (!node.IsArrary)
            {
                if (!systemType.IsEquivalentTo(typeof(T)))
                {
                    throw new Exception("写入的值类型和变量的数据类型不匹配，请检查");
                }
            }
            else
            {
                // For array nodes the element type is turned into an array type, so Int32 becomes
                // System.Int32[] and the value must be an int[].
                if (!systemType.MakeArrayType().IsEquivalentTo(typeof(T)))
                {
                    throw new Exception("写入的值类型和变量的数据类型不匹配，请检查");
                }
            }
        }

        /// <summary>
        /// Unlike Collect, reuses an existing client, does not subscribe notifications and starts
        /// no update loop.
        /// </summary>
        public void Connect()
        {
            if (_equips == null)
            {
                return;
            }

            foreach (var item in _equips)
            {
                // Types with no branch here, such as Siemens200 or FinsTcp, leave the client null
                // unless it was set elsewhere; the Connect call then throws and the catch below
                // shows the message.
                if (item.CommunicationClient == null)
                {
                    if (item.EquipType == EquipType.ModbusTcp)
                    {
                        item.CommunicationClient = new ModbusCommunicationClient(item.IP, item.Port, item.SlaveId, item.HighLowBit, false);
                    }
                    else if (item.EquipType == EquipType.ModbusUDP)
                    {
                        item.CommunicationClient = new ModbusCommunicationClient(item.IP, item.Port, item.SlaveId, item.HighLowBit, true);
                    }
                    else if (item.EquipType == EquipType.ModbusRTU)
                    {
                        item.CommunicationClient = new ModbusCommunicationClient(item.SerialPort, item.SlaveId, item.BaudRate, item.StopBits, item.Parity, item.HighLowBit);
                    }
                    else if (item.EquipType == EquipType.OpcUa)
                    {
                        item.CommunicationClient = new OpcUaCommunicationClient(item.IP, item.Port, item.IsUserToken, item.UserName, item.Password);
                    }
                }

                try
                {
                    item.CommunicationClient.Connect();
                    // Copies the client's connection state to the equipment only after a
                    // successful Connect; on failure the old value stays.
                    item.Connected = item.CommunicationClient.Connected;

                }
                catch (Exception ex)
                {
                    msg.ShowMessage($"设备{item.Name}连接失败。" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Disposes and recreates every client before connecting, so each call resets all
        /// connections, including ones that were working.
        /// </summary>
        public void Collect()
        {
            if (_equips == null)
            {
                return;
            }
            foreach (var item in _equips)
            {
                if (item.CommunicationClient != null)
                {
                    item.CommunicationClient.Dispose();
                }
                if (item.EquipType == EquipType.ModbusTcp)
                {
                    item.CommunicationClient = new ModbusCommunicationClient(item.IP, item.Port, item.SlaveId, item.HighLowBit, false);
                }
                else if (item.EquipType == EquipType.ModbusUDP)
                {
                    item.CommunicationClient = new ModbusCommunicationClient(item.IP, item.Port, item.SlaveId, item.HighLowBit, true);
                }
                else if (item.EquipType == EquipType.ModbusRTU)
                {
                    item.CommunicationClient = new ModbusCommunicationClient(item.SerialPort, item.SlaveId, item.BaudRate, item.StopBits, item.Parity, item.HighLowBit);
                }
                else if (item.EquipType == EquipType.OpcUa)
                {
                    item.CommunicationClient = new OpcUaCommunicationClient(item.IP, item.Port, item.IsUserToken, item.UserName, item.Password);
                }

                try
                {
                    item.CommunicationClient.Connect();
                    if (item.EquipType == EquipType.Siemens200 || item.EquipType == EquipType.OpcUa)
                    {
                        // Node notifications are subscribed only for Siemens200 and OpcUa
                        // equipment.
                        item.CommunicationClient.ReceiveNotifications(item.Nodes);
                    }

                }
                catch (Exception ex)
                {
                    msg.ShowMessage($"设备{item.Name}连接失败。" + ex.Message);
                }
            }
            foreach (var item in _equips)
            {
                if (item.Nodes != null)
                {
                    foreach (var node in item.Nodes)
                    {
                        // Adds the event's delegate as it is now; if nothing subscribed yet, null
                        // is added and has no effect.
                        node.PropertyChanged += PropertyChanged;
                    }
                }
                // Cancels the previous update loop before a new one starts, so each equipment runs
                // one loop; oldCts must be non-null here, which it is not after DeleteEquipment or
                // Dispose.
                item.oldCts.Cancel();
                item.oldCts = null;
                item.oldCts = new CancellationTokenSource();
                // The token is passed to StartNew as well, so a cancellation before the task
                // starts keeps Update from running; the returned task is discarded and not
                // awaited.
                _ = item.taskFactory.StartNew(() => item.Update(item.oldCts.Token), item.oldCts.Token);
            }
        }

        /// <summary>
        /// Cancels every update loop and disposes every client, then drops the list; LoadConfig or
        /// AddEquipment can fill it again on the same instance.
        /// </summary>
        public void Dispose()
        {
            if (_equips != null)
            {
                foreach (var item in _equips)
                {
                    item.oldCts?.Cancel();
                    item.oldCts = null;
                    item.CommunicationClient?.Dispose();
                }

                _equips = null;
            }


        }
    }
}
