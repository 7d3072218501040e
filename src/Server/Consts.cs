/*
 * Collects the strings the OPC UA server uses: the node file's element and attribute names, login
 * settings for users and anonymous sessions, application URIs and certificate files, the fields of
 * the level alarm event, and Chinese log texts.
 */
namespace OpcUaGateway.Server
{
    /// <summary>
    /// OPC UA 服务器（SampleApplication）使用的常量
    /// </summary>
    public static class Consts
    {
        #region 节点文件（与 Resource.opcServerNodeXml、BConstants.PathXML 一致）
        public const string ConfigTagFilePath = "OpcUaNodes.xml";
        public const string TopElementName = "TopElement";
        public const string FolderName = "Folder";
        public const string ElementName = "Element";
        /// <summary> 节点id的路径分隔符 </summary>
        public const string SeparatorOpc = ".";

        /// <summary>
        /// Attribute names of one Element entry in the node file; they must match whatever writes
        /// that file, or the attributes are not found when it is read.
        /// </summary>
        public const string TagName = "Name";
        public const string TagDescription = "Description";
        public const string TagType = "DataType";
        public const string TagAreaAccess = "Writable";
        public const string TagArrayDimensions = "Array";
        public const string TagDefaultValue = "DefaultValue";
        /// <summary> 可写（也是 ConfigViewModel 保存的“是”） </summary>
        public const string ReadWrite = "1";
        #endregion

        #region 用户与匿名
        /// <summary> 匿名登录配置项（与 Cons.AnonymousToken 一致） </summary>
        public const string ServerAnonymousTag = "AnonymousToken";
        public const string ServerAnonymousUsername = "Anonymous";
        public const string ServerRootUsername = "root";
        public const string ServerRootPassword = "root";
        #endregion

        #region 应用与证书
        public const string UriApplicationDescription = "urn:localhost:OpcUaGateway";
        public const string UriProduct = "urn:OpcUaGateway";
        public const string ProgramName = "OPC UA Gateway";
        public const string Locale = "en-US";
        public const string SubjectName = "CN=OpcUaGateway;O=OpcUaGateway";
        public const string ServerCertificatePath = "ServerCertificate.pem";
        public const string ServerKeyPath = "ServerPrivateKey.pem";
        public const string DefaultCertPassword = "OpcUaGateway";
        /// <summary>
        /// Object identifiers for X.509 extended key usage: server authentication, client
        /// authentication, code signing, Kerberos KDC authentication, and any extended key usage.
        /// </summary>
        public const string OIDServerAuth = "1.3.6.1.5.5.7.3.1";
        public const string OIDClientAuth = "1.3.6.1.5.5.7.3.2";
        public const string OIDCodeSignatureKey = "1.3.6.1.5.5.7.3.3";
        public const string OIDKdcKeyAuthentication = "1.3.6.1.5.2.3.5";
        public const string OIDAnyExtendedKeyUsage = "2.5.29.37.0";
        #endregion

        #region 报警事件
        public const string ExclusiveLevelAlarmMessage = "Level exceeded";
        /// <summary>
        /// Kept as a string; OPC UA severities run from 1 to 1000, so 500 sits in the middle of
        /// that range.
        /// </summary>
        public const string ExclusiveLevelAlarmSeverity = "500";
        public const string ExclusiveLevelAlarmClassName = "LevelAlarm";
        public const string ExclusiveLevelAlarmConditionName = "Level";
        public const string ExclusiveLevelAlarmSourceName = "Gateway";
        public const string ExclusiveLevelAlarmActiveActive = "Active";
        #endregion

        #region 日志
        public const string TagInvalid = "变量";
        public const string TagTypeInvalid = "没有数据类型";
        public const string ErrorLoadDefaultValue = "默认值解析失败：";
        public const string WatchPointExcluidoSessao = "删除超时会话：";
        public const string WatchPointSessionFalha = "会话检查失败：";
        public const string ErrorSessionCreate = "查找会话失败：";
        public const string ErrorSessionValidate = "登记会话失败：";
        public const string ErrorSessionClose = "关闭会话失败：";
        public const string ErrorUserNotAnonymousPermission = "不允许匿名登录";
        /// <summary>
        /// Starts with a full-width colon, so it is meant to follow the user name in the message,
        /// in the form user name then this text.
        /// </summary>
        public const string ErrorUserNameOrPasswordNoMatch = "：用户名或密码错误";
        /// <summary>
        /// Like ErrorUserNameOrPasswordNoMatch, this begins with a colon and follows the user name.
        /// </summary>
        public const string ErrorUserOnlyRead = "：只读用户不能登录";
        public const string ErrorUserNoPermission = "不支持的身份令牌";
        #endregion
    }
}
