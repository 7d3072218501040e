/*
 * Groups the fixed strings shared by the gateway window and the device pages: the file and element
 * names of the XML node file, the node-id prefix and path separator, the settings for connecting
 * to the local OPC UA server, the registry names used for authorization, and the Chinese texts of
 * the Modbus device dialogs. The two server-state texts are properties rather than constants, so
 * they are read from the current language resources on every access and follow a language change.
 */
namespace OpcUaGateway.Common
{
    /// <summary>
    /// 网关（MainViewModel）与设备管理使用的常量
    /// </summary>
    public static class BConstants
    {
        #region 节点文件（与 Resource.opcServerNodeXml、Consts.ConfigTagFilePath 一致）
        public const string PathXML = "OpcUaNodes.xml";
        public const string RootName = "OpcUaNodes";
        public const string TopElementName = "TopElement";
        public const string FolderName = "Folder";
        public const string ElementName = "Element";
        /// <summary> 服务器节点id前缀：命名空间2的字符串id </summary>
        public const string NodeIdPrefix = "ns=2;s=";
        /// <summary> 节点路径分隔符（与 Consts.SeparatorOpc 一致） </summary>
        public const string PathSeparator = ".";
        #endregion

        #region 网关连接本机OPC UA服务
        /// <summary> 端口配置项（与 Cons.OpcUaServerPort 一致） </summary>
        public const string OpcUaPort = "OpcUaServerPort";
        public const string DefaultIpAddress = "127.0.0.1";
        /// <summary> 服务器的root用户（与 Consts.ServerRootUsername/ServerRootPassword 一致） </summary>
        public const string OpcUaUserName = "root";
        public const string OpcUaPassword = "root";
        public const string UpstreamOpcUa = "OpcUaServer";
        public const string DevicePreName = "Modbus_";
        public const string WriteDataError = "写入数据失败：";
        #endregion

        #region 服务状态（与 ServerViewModel 设置的状态文字一致）
        public static string StartServer => Language.Strings.ServerViewModel_2;
        public static string PauseServer => Language.Strings.ServerViewModel_6;
        #endregion

        #region 授权（注册表）
        /// <summary>
        /// SubKey, AuthInfoKey and the two value names below together locate the authorization data
        /// in the registry.
        /// </summary>
        public const string SubKey = "SOFTWARE";
        public const string AuthInfoKey = "OblaRexLib";
        public const string ModbusInfoValueName = "OblaRex";
        public const string AuthInfoValueName = "OblaRexAction";
        /// <summary>
        /// Gives a fixed-width 14-digit timestamp with 24-hour hours, so such strings sort in time
        /// order when compared as text.
        /// </summary>
        public const string DateFormat = "yyyyMMddHHmmss";
        public const string async = "OpcUaGateway";
        #endregion

        #region Modbus设备页
        public const string Hint = "提示";
        public const string LoadModbusFailed = "加载Modbus设备失败：";
        public const string DeleteModbusFailed = "删除Modbus设备失败：";
        public const string DeleteTitle = "删除设备";
        public const string DeleteConfirm = "确定删除该设备吗？";
        public const string OK = "确定";
        public const string Cancel = "取消";
        #endregion
    }
}
