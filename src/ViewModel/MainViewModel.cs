/*
 * Runs the gateway's main screen logic: it bridges each enabled Modbus device to one upstream OPC
 * UA equipment, keeps their paired nodes in step, and handles activation against a remote HTTP
 * service. StartGateway builds Modbus equipment from the enabled configurations and adds the OPC
 * UA equipment. It then walks an XML tree, so that every element bound to an enabled device yields
 * one node on each side, linked both ways in dicNode. Node_PropertyChanged uses that map to copy a
 * changed value onto the partner node. Separately, a background loop reports status every three
 * minutes, and the timer polls for an activation code, verifies it with Login and records the
 * result in the registry.
 */
using CommonServiceLocator;
using Microsoft.Win32;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using OpcUaGateway.Common;
using OpcUaGateway.Entity;
using OpcUaGateway.Manager;
using OpcUaGateway.Pages;
using OpcUaGateway.SCADA;
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Wpf.Ui.Appearance;
using Wpf.Ui.Extensions;
using System.Xml.Linq;

namespace OpcUaGateway.ViewModel
{
    /// <summary>
    /// app, modbuses, otrEquipment and dicNode are filled by StartGateway and read by Recursion and
    /// Node_PropertyChanged, so those two depend on StartGateway having run first.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        readonly Logger log = new Logger();
        /// <summary>
        /// Enabled Modbus configurations captured by StartGateway; Recursion creates node pairs
        /// only for XML elements whose ModbusId matches one of these.
        /// </summary>
        IList<ModbusInfo>
        modbuses;

        /// <summary>
        /// Set at the end of StartGateway so that a second call returns without adding equipment or
        /// subscribing the change handler again.
        /// </summary>
        bool
        isAccomplish ;
        /// <summary>
        /// The upstream OPC UA equipment; Recursion adds one OPC UA node to it for each XML element
        /// bound to an enabled device.
        /// </summary>
        Equipment
        otrEquipment ;
        Application
        app ;

        /// <summary>
        /// Maps each generated node name to its partner's name in both directions, e.g. Modbus node
        /// "a" to OPC UA node "b" and "b" to "a", so a change on either side can find where to
        /// write.
        /// </summary>
        Dictionary<string, string>
            dicNode = new Dictionary<string, string>();

        bool
       isLogin = false;

        /// <summary>
        /// Machine identity read from ComputerInfo and then encrypted; set once in the constructor.
        /// </summary>
        public string EquipKey { get; }
        private string _activationCode;

        public string ActivationCode
        {
            get { return _activationCode; }
            set { SetProperty(ref _activationCode, value); }
        }
        /// <summary>
        /// Path of the status report sent by the background loop; query parameters are appended to
        /// it.
        /// </summary>
        private const string reqTimeOut = "/api/EquipRegistered/ReqTimeOut";
        /// <summary>
        /// Path polled by Timer_Elapsed for an activation code.
        /// </summary>
        readonly static string reqData = "/api/EquipRegistered/ReqData";
        /// <summary>
        /// Activation poll timer, created stopped with a 2000 ms interval; this class only stops
        /// it, so starting it is up to other code.
        /// </summary>
        internal System.Timers.Timer timer;
        public bool IsLogin
        {
            get { return isLogin; }
            set
            {
                SetProperty(ref isLogin, value);
            }
        }

        /// <summary>
        /// Builds the encrypted EquipKey, prepares the stopped poll timer and starts an endless
        /// background reporting task.
        /// </summary>
        public MainViewModel()
        {

            EquipKey = ComputerInfo.GetComputerInfo();
            EncryptionHelper encryption = new EncryptionHelper();
            EquipKey = encryption.EncryptString(EquipKey);
            timer = new System.Timers.Timer(2000);
            timer.Elapsed += Timer_Elapsed;
            timer.Stop();
            // Resolved once here; the loop reads their EquipKey and IsActive on each pass, so
            // every report carries the current values.
            ActiveViewModel viewModel = ServiceLocator.Current.GetInstance<ActiveViewModel>();
            AboutViewModel aboutViewModel = ServiceLocator.Current.GetInstance<AboutViewModel>();
            string mac= ComputerInfo.GetMACInfo();
            Task.Run(async () =>
            {
                while (true) { 
                    try
                    {
                        // Waits 180000 ms (three minutes) before each report, so the first report
                        // goes out three minutes after construction.
                        Thread.Sleep(180000);
                        string url = $"{reqTimeOut}?equipKey={viewModel.EquipKey}&mac={mac}&status={aboutViewModel.IsActive}&id={BConstants.async}";
                        // The response is discarded, and any exception from the request is caught,
                        // so the loop carries on to the next cycle.
                        SendDataHttpGet(url);
                    }
                    catch (Exception) { 
                    
                    }
                }
            });
        }

        /// <summary>
        /// Handles a timer tick. It asks the server for an activation code and verifies it with
        /// Login. On success it records a long expiry, marks the app active, restarts a running or
        /// paused OPC UA server and tells the user.
        /// </summary>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            ActiveViewModel viewModel = ServiceLocator.Current.GetInstance<ActiveViewModel>();
            try
            { 
                // Adds a further 2 s wait on top of the timer interval before each request.
                Thread.Sleep(2000);
                string url = $"{reqData}?equipKey={viewModel.EquipKey}";
     
                string response = SendDataHttpGet(url);
                if (!string.IsNullOrEmpty(response))
                {
                    ActivationResponse activationResponse = JsonConvert.DeserializeObject<ActivationResponse>(response);

                    // Only code 0 with a non-empty activation code goes on; anything else waits
                    // for the next tick.
                    if (activationResponse.code == 0 && !string.IsNullOrEmpty(activationResponse.activationcode))
                    { 
                       bool ret= Login(viewModel.EquipKey, activationResponse.activationcode);
                        if (ret)
                        {
                            // Stops polling as soon as the code verifies, before the registry and
                            // UI work.
                            timer.Stop();
                             RegistryKey root = Registry.CurrentUser.OpenSubKey(BConstants.SubKey, true);
                            RegistryKey subKey;
                            EncryptionHelper encryption = new EncryptionHelper(EncryptionKeyEnum.KeyA);
                            // The expiry is now plus 100 years, formatted with
                            // BConstants.DateFormat and encrypted with KeyA; Login has already
                            // written this value, and this writes it again.
                            string expireTime = DateTime.Now.AddYears(100).ToString(BConstants.DateFormat);
                            // Opens the auth subkey for writing, creating it first if it is
                            // absent, and sets the expiry value in either case.
                            if ((subKey = root.OpenSubKey(BConstants.AuthInfoKey, true)) == null)
                            {
                                root.CreateSubKey(BConstants.AuthInfoKey);
                                subKey = root.OpenSubKey(BConstants.AuthInfoKey, true);
                                subKey.SetValue(BConstants.AuthInfoValueName, encryption.EncryptString(expireTime));
                            }
                            else
                                subKey.SetValue(BConstants.AuthInfoValueName, encryption.EncryptString(expireTime));

                            AboutViewModel aboutViewModel = ServiceLocator.Current.GetInstance<AboutViewModel>();
                            // If the app was already active, it returns here, so the server
                            // restart, the message and closing the activation view are all
                            // skipped.
                            if (aboutViewModel.IsActive)
                            {
                                return;
                            }

                            aboutViewModel.IsActive = true;
                            ServerViewModel serverViewModel = ServiceLocator.Current.GetInstance<ServerViewModel>();
                            // The server is restarted only when its status equals the start or
                            // pause constant.
                            if (serverViewModel.OpcUaStatus == BConstants.StartServer || serverViewModel.OpcUaStatus == BConstants.PauseServer)
                                serverViewModel.StartServer();
                            // The message box is a UI object, so it is created on the dispatcher
                            // thread; ShowDialogAsync is not awaited.
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                new Wpf.Ui.Controls.MessageBox
                                {
                                    Title = Resource.Success,
                                    Content = Resource.Warning2,
                                    CloseButtonText = Resource.Close,

                                }.ShowDialogAsync();
                            });                               
                            viewModel.IsViewOpen = false;
                        }
                    }
                }
               
            }
            catch (Exception)
            {
                
            }
           
        }

        /// <summary>
        /// Builds and starts the gateway: equipment for each enabled Modbus configuration, then the
        /// upstream OPC UA equipment, then node pairs from XML, then collection. If there is no
        /// enabled configuration, nothing is built but isAccomplish still becomes true, so later
        /// calls also do nothing.
        /// </summary>
        internal void StartGateway()
        {
            if (isAccomplish)
            {
                return;
            }
            ModbusManager modbusManager = new ModbusManager();
            ModbusConfigurationViewModel viewModel = ServiceLocator.Current.GetInstance<ModbusConfigurationViewModel>();
            modbuses = modbusManager.GetEnabledModbuses();

            if (modbuses != null && modbuses.Count > 0)
            {
                app = Application.Instance();

                foreach (ModbusInfo modbus in modbuses)
                {

                    // Any type other than RTU or UDP becomes Modbus TCP.
                    EquipType equipType = EquipType.ModbusTcp;
                    if (modbus.ModbusType == ModbusType.ModbusRtu)
                        equipType = EquipType.ModbusRTU;
                    else if (modbus.ModbusType == ModbusType.ModbusUdp)
                        equipType = EquipType.ModbusUDP;
                    // Name is the device prefix plus the configuration Id; Recursion later finds
                    // this equipment by that same name. HighLowBit is 1 for any endian type other
                    // than the enum default, otherwise 0.
                    var equipment = new Equipment
                    {
                        Name = BConstants.DevicePreName + modbus.Id.ToString(),
                        EquipType = equipType,
                        IP = modbus.IP,
                        Port = modbus.Port,
                        SlaveId = (byte)modbus.SlaveId,
                        SerialPort = modbus.Com,
                        Parity = modbus.Parity,
                        StopBits = modbus.StopBits,
                        BaudRate = modbus.BaudRate,
                        HighLowBit = (modbus.EndianType != default(ModbusEndianType) ? 1 : 0),
                        RefreshInterval = modbus.RefreshInterval,
                    };
                    // Mirrors connection changes onto the matching entry in the configuration list
                    // by Id, so the list shows the status; any error, such as no entry having that
                    // Id, is caught and ignored.
                    equipment.ConnectedStatusChanged += (sender, connected) => {
                        try
                        {
                            ModbusInfo info = viewModel.ModbusInfoList.Where(x => x.Id == modbus.Id).First();
                            if (info != null)
                            {
                                info.Connected = connected;

                            }
                        }catch(Exception) { 
                            
                        }
                    };
                    app.AddEquipment(equipment);


                }
                ConfigManager configManager = new ConfigManager();
                // The OPC UA port falls back to 7718 when the saved value is missing or not an
                // integer; e.g. "4840" gives 4840 and "abc" keeps 7718.
                int defaultPort = 7718;
                string port = configManager.GetConfigValue(BConstants.OpcUaPort);
                if (!string.IsNullOrEmpty(port) && int.TryParse(port, out int savedPort))
                {
                    defaultPort = savedPort;
                }

                // The upstream OPC UA equipment logs in with a user token and uses a refresh
                // interval of 300, whose unit is defined by Equipment.
                otrEquipment = new Equipment
                {
                    Name = BConstants.UpstreamOpcUa,
                    IP = BConstants.DefaultIpAddress,
                    Port = defaultPort,
                    EquipType = EquipType.OpcUa,
                    RefreshInterval = 300,
                    IsUserToken = true,
                    UserName = BConstants.OpcUaUserName,
                    Password = BConstants.OpcUaPassword

                };
                app.AddEquipment(otrEquipment);

                // 先停下设备的采集循环，直到下面的 Collect 挂上变化事件，节点的第一个值才不会在此之前被读走
                app.GetEquipmentList().ForEach(item => item.oldCts.Cancel());
                //加载otr的数据
                LoadOptData();

                // Subscribes before Collect starts, so changes raised during collection reach
                // Node_PropertyChanged, which treats the sender as the changed Node.
                app.PropertyChanged += Node_PropertyChanged;
                app.Collect();
            }

            isAccomplish = true;
        }

        /// <summary>
        /// Copies a changed value to the partner node named in dicNode. PropertyName carries the
        /// changed node's generated name, and names not in the map are ignored.
        /// </summary>
        private void Node_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!dicNode.ContainsKey(e.PropertyName))
                return;

            try
            {
                string targetName = dicNode[e.PropertyName];
                Node node = (Node)sender;
                // Reads the partner's current value and skips the write when it already matches.
                // This also stops echoes: after A is copied to B, B's change finds A equal and
                // ends there.
                object current = app.ReadData(targetName);
                // Single values are compared with Equals, and arrays with
                // StructuralEqualityComparer, because array Equals compares references. A null
                // current value always leads to a write.
                if (current != null && !node.IsArrary)
                {
                    if (current.Equals(node.Value))
                        return;
                }
                else if (current != null && node.IsArrary && StructuralComparisons.StructuralEqualityComparer.Equals(current, node.Value))
                {
                    return;
                }

                // Writes with the generic type that matches DataType. The cast throws if Value has
                // a different runtime type, e.g. an int[] on a node marked Int16, and the catch
                // logs it. A DataType not listed writes nothing.
                if (node.IsArrary)
                {
                    switch (node.DataType)
                    {
                        case DataType.String:
                            app.Write<string[]>(targetName, (string[])node.Value);
                            break;
                        case DataType.Boolean:
                            app.Write<bool[]>(targetName, (bool[])node.Value);
                            break;
                        case DataType.Byte:
                            app.Write<byte[]>(targetName, (byte[])node.Value);
                            break;
                        case DataType.Double:
                            app.Write<double[]>(targetName, (double[])node.Value);
                            break;
                        case DataType.Float:
                            app.Write<float[]>(targetName, (float[])node.Value);
                            break;
                        case DataType.Int16:
                            app.Write<short[]>(targetName, (short[])node.Value);
                            break;
                        case DataType.Int32:
                            app.Write<int[]>(targetName, (int[])node.Value);
                            break;
                        case DataType.Int64:
                            app.Write<long[]>(targetName, (long[])node.Value);
                            break;
                        case DataType.SByte:
                            app.Write<sbyte[]>(targetName, (sbyte[])node.Value);
                            break;
                        case DataType.UInt16:
                            app.Write<ushort[]>(targetName, (ushort[])node.Value);
                            break;
                        case DataType.UInt32:
                            app.Write<uint[]>(targetName, (uint[])node.Value);
                            break;
                        case DataType.UInt64:
                            app.Write<ulong[]>(targetName, (ulong[])node.Value);
                            break;
                    }
                }
                else
                {
                    switch (node.DataType)
                    {
                        case DataType.String:
                            app.Write<string>(targetName, (string)node.Value);
                            break;
                        case DataType.Boolean:
                            app.Write<bool>(targetName, (bool)node.Value);
                            break;
                        case DataType.Byte:
                            app.Write<byte>(targetName, (byte)node.Value);
                            break;
                        case DataType.Double:
                            app.Write<double>(targetName, (double)node.Value);
                            break;
                        case DataType.Float:
                            app.Write<float>(targetName, (float)node.Value);
                            break;
                        case DataType.Int16:
                            app.Write<short>(targetName, (short)node.Value);
                            break;
                        case DataType.Int32:
                            app.Write<int>(targetName, (int)node.Value);
                            break;
                        case DataType.Int64:
                            app.Write<long>(targetName, (long)node.Value);
                            break;
                        case DataType.SByte:
                            app.Write<sbyte>(targetName, (sbyte)node.Value);
                            break;
                        case DataType.UInt16:
                            app.Write<ushort>(targetName, (ushort)node.Value);
                            break;
                        case DataType.UInt32:
                            app.Write<uint>(targetName, (uint)node.Value);
                            break;
                        case DataType.UInt64:
                            app.Write<ulong>(targetName, (ulong)node.Value);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Write failures are logged and not rethrown, so one bad node does not stop later
                // changes from being handled.
                log.Write(BConstants.WriteDataError + ex.Message, LogLevel.Error);
            }
        }

        /// <summary>
        /// Loads the node tree from BConstants.PathXML and walks it only when the root element has
        /// the expected name; otherwise no node pairs are made.
        /// </summary>
        private void LoadOptData()
        {
            XElement xElement = XElement.Load(BConstants.PathXML);
            if (xElement.Name != BConstants.RootName)
                return;

            Recursion(null, xElement);

        }

        /// <summary>
        /// Walks child elements depth first. Folder and top elements extend the path: at the top
        /// level it is the NodeId prefix plus the name, and deeper down it is the parent path, the
        /// separator and the name.
        /// </summary>
        private void Recursion(string preNodeName, XElement rootXElement)
        {

            foreach (XElement element in rootXElement.Elements())
            {
                if (element.Name == BConstants.FolderName || element.Name == BConstants.TopElementName)
                {
                    NodeClass nodeClass = new NodeClass();
                    nodeClass.LoadByXmlElement(element);
                    if (preNodeName == null)
                    {
                        Recursion(BConstants.NodeIdPrefix + nodeClass.Name, element);
                        continue;
                    }
                    else
                    {
                        Recursion(preNodeName + BConstants.PathSeparator + nodeClass.Name, element);
                    }
                }
                else if (element.Name == BConstants.ElementName)
                {
                    Element node = new Element();
                    node.LoadByXmlElement(element);
                    // Only elements whose ModbusId belongs to an enabled configuration produce a
                    // pair; all others are skipped.
                    if (modbuses.Where(x => x.Id == node.ModbusId).Count() > 0)
                    {
                        // The OPC UA side gets a string NodeId built from the folder path, the
                        // separator and the element name, is writable and has FirstNotTriggerEvent
                        // set.
                        var opctuaNode = new Node();
                        opctuaNode.StringIdentifier = preNodeName + BConstants.PathSeparator + node.Name;
                        opctuaNode.NodeIdentifierType = NodeIdentifierType.String;
                        opctuaNode.IsWritable = true;
                        opctuaNode.FirstNotTriggerEvent = true;
                        // Enum.Parse throws on a type name that DataType lacks, and nothing in
                        // this method catches it.
                        opctuaNode.DataType = (DataType)Enum.Parse(typeof(DataType), node.DataType);
                        opctuaNode.StringLength = node.StringLength;
                        int arryLength;
                        // A missing or non-numeric Array value parses as 0, which gives a single
                        // value; e.g. "10" gives a 10-element array.
                        int.TryParse(node.Array, out arryLength);
                        opctuaNode.IsArrary = arryLength > 0;
                        opctuaNode.ArraryLength = arryLength;
                        // Each node gets a fresh GUID as its name, and that name is the key used
                        // in dicNode and in PropertyChanged.
                        opctuaNode.Name = Guid.NewGuid().ToString();
                        otrEquipment.Nodes.Add(opctuaNode);

                        // The Modbus side uses a numeric address and copies the OPC UA node's
                        // type, array and string lengths, so a value casts the same way on both
                        // sides.
                        var modNode = new Node();
                        modNode.NodeIdentifierType = NodeIdentifierType.Numeric;
                        modNode.IsWritable = true;
                        modNode.NumericIdentifier = node.ModbusAddress;
                        // Converts the entity register type to the SCADA one; a value not listed
                        // leaves the Node's default.
                        if (node.ModbusRegisterType == Entity.ModbusRegisterType.Coil)
                            modNode.ModbusRegisterType = SCADA.ModbusRegisterType.Coil;
                        else if (node.ModbusRegisterType == Entity.ModbusRegisterType.HoldingRegister)
                            modNode.ModbusRegisterType = SCADA.ModbusRegisterType.HoldingRegister;
                        else if (node.ModbusRegisterType == Entity.ModbusRegisterType.DiscreteInput)
                            modNode.ModbusRegisterType = SCADA.ModbusRegisterType.DiscreteInput;
                        else if (node.ModbusRegisterType == Entity.ModbusRegisterType.InputRegister)
                            modNode.ModbusRegisterType = SCADA.ModbusRegisterType.InputRegister;
                        modNode.DataType = opctuaNode.DataType;
                        modNode.IsArrary = opctuaNode.IsArrary;
                        modNode.Name = Guid.NewGuid().ToString();
                        modNode.ArraryLength = opctuaNode.ArraryLength;
                        modNode.StringLength = opctuaNode.StringLength;
                        // Looks up the device built in StartGateway by the same prefix-plus-Id
                        // name; if none is found, the Modbus node is not attached but the map
                        // entries are still added.
                        var modbusEquipment = app.GetEquipment(BConstants.DevicePreName + node.ModbusId.ToString());
                        modbusEquipment?.Nodes?.Add(modNode);
                        // Both directions are recorded, and the GUID names keep the keys distinct.
                        dicNode.Add(modNode.Name, opctuaNode.Name);
                        dicNode.Add(opctuaNode.Name, modNode.Name);
                    }
                }
            }

        }

        /// <summary>
        /// Accepts the code when decrypting it with KeyA gives the MD5 string of equipKey. On
        /// success it stores the raw code, and then an encrypted expiry 100 years ahead, under the
        /// auth subkey in the current user's registry, creating the subkey if needed. Otherwise it
        /// writes nothing and returns false.
        /// </summary>
        private bool Login(string equipKey, string activationCode)
        {
            EncryptionHelper encryption = new EncryptionHelper(EncryptionKeyEnum.KeyA);
            string mm = encryption.GetMD5String(equipKey);
            string activationCodeStr = encryption.DecryptString(activationCode);
            if (mm == activationCodeStr)
            {
                RegistryKey root = Registry.CurrentUser.OpenSubKey(BConstants.SubKey, true);
                RegistryKey subKey;
                {
                    if ((subKey = root.OpenSubKey(BConstants.AuthInfoKey, true)) == null)
                    {
                        root.CreateSubKey(BConstants.AuthInfoKey);
                        subKey = root.OpenSubKey(BConstants.AuthInfoKey, true);

                        subKey.SetValue(BConstants.ModbusInfoValueName, activationCode);
                    }
                    else
                        subKey.SetValue(BConstants.ModbusInfoValueName, activationCode);
                }
                // Reopens the root key, and below it the subkey, before writing the expiry.
                root = Registry.CurrentUser.OpenSubKey(BConstants.SubKey, true);


                string expireTime = DateTime.Now.AddYears(100).ToString(BConstants.DateFormat);
                if ((subKey = root.OpenSubKey(BConstants.AuthInfoKey, true)) == null)
                {
                    root.CreateSubKey(BConstants.AuthInfoKey);
                    subKey = root.OpenSubKey(BConstants.AuthInfoKey, true);
                    subKey.SetValue(BConstants.AuthInfoValueName, encryption.EncryptString(expireTime));
                }
                else
                    subKey.SetValue(BConstants.AuthInfoValueName, encryption.EncryptString(expireTime));
                return true;
            }
            return false;

        }

        /// <summary>
        /// Sends a GET to the URL and returns the body decoded as UTF-8. Request failures,
        /// including an HTTP error status, come back as exceptions; both callers catch them.
        /// </summary>
        private string SendDataHttpGet(string url)
        {
            HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            httpWebRequest.Method = "GET";
            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            Stream stream = httpWebResponse.GetResponseStream();
            StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding("utf-8"));
            string resultStr = streamReader.ReadToEnd();
            streamReader.Close();
            stream.Close();
            stream.Dispose();
            httpWebRequest.Abort();
            return resultStr;
        }


    }
}
