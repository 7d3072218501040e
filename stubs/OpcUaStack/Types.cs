// Stand-in for the OPC UA stack (not served by any registry here): the plain value types,
// identifiers, enumerations and constants that the gateway's server, client and src/Core call.
// Numbers follow the OPC UA specification; only the members the project uses are here.
using System;
using System.Linq;

namespace OpcUaGateway.Core
{
    public enum StatusCode : uint
    {
        Good = 0,
        BadInternalError = 0x80020000,
        BadCommunicationError = 0x80050000,
        BadEncodingError = 0x80060000,
        BadTimeout = 0x800A0000,
        BadServiceUnsupported = 0x800B0000,
        BadIdentityTokenInvalid = 0x80200000,
        BadIdentityTokenRejected = 0x80210000,
        BadSessionIdInvalid = 0x80250000,
        BadSessionNotActivated = 0x80270000,
        BadSubscriptionIdInvalid = 0x80280000,
        BadNodeIdUnknown = 0x80340000,
        BadAttributeIdInvalid = 0x80350000,
        BadNotWritable = 0x803B0000,
        BadApplicationSignatureInvalid = 0x80580000,
        BadHistoryOperationUnsupported = 0x80710000,
        BadTypeMismatch = 0x80740000,
        BadNotConnected = 0x808A0000
    }

    public static class StatusCodes
    {
        public const uint Good = (uint)StatusCode.Good;
        public const uint BadHistoryOperationUnsupported = (uint)StatusCode.BadHistoryOperationUnsupported;
    }

    public enum NodeAttribute : uint
    {
        NodeId = 1,
        Value = 13
    }

    public enum ApplicationType
    {
        Server = 0,
        Client = 1
    }

    public enum MessageSecurityMode
    {
        None = 1,
        Sign = 2,
        SignAndEncrypt = 3
    }

    public enum SecurityPolicy
    {
        None
    }

    public enum TimestampsToReturn
    {
        Both = 2
    }

    public enum MonitoringMode
    {
        Reporting = 2
    }

    [Flags]
    public enum AccessLevel : byte
    {
        CurrentRead = 1,
        CurrentWrite = 2,
        CurrentReadOrWrite = CurrentRead | CurrentWrite
    }

    public enum BuiltInTypeId : uint
    {
        BoolId = 1,
        SByteId = 2,
        ByteId = 3,
        Int16Id = 4,
        UInt16Id = 5,
        Int32Id = 6,
        UInt32Id = 7,
        Int64Id = 8,
        UInt64Id = 9,
        FloatId = 10,
        DoubleId = 11,
        StringId = 12,
        DateTimeId = 13
    }

    /// <summary> Data type node ids, looked up by name from the node file's DataType. </summary>
    public static class DataTypes
    {
        public const uint Boolean = 1;
        public const uint SByte = 2;
        public const uint Byte = 3;
        public const uint Int16 = 4;
        public const uint UInt16 = 5;
        public const uint Int32 = 6;
        public const uint UInt32 = 7;
        public const uint Int64 = 8;
        public const uint UInt64 = 9;
        public const uint Float = 10;
        public const uint Double = 11;
        public const uint String = 12;
        public const uint DateTime = 13;
        public const uint ByteString = 15;
    }

    public static class UAConst
    {
        public const uint Organizes = 35;
        public const uint HasTypeDefinition = 40;
        public const uint FolderType = 61;
        public const uint BaseDataVariableType = 63;
        public const uint ObjectsFolder = 85;
        public const uint ExclusiveLevelAlarmType = 9482;
    }

    public static class EventNotifiers
    {
        public const byte SubscribeToEvents = 1;
    }

    public static class Types
    {
        public static readonly string[] SLSecurityPolicyUris =
        {
            string.Empty,
            "http://opcfoundation.org/UA/SecurityPolicy#None",
            "http://opcfoundation.org/UA/SecurityPolicy#Basic128Rsa15",
            "http://opcfoundation.org/UA/SecurityPolicy#Basic256",
            "http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256",
            "http://opcfoundation.org/UA/SecurityPolicy#Aes128_Sha256_RsaOaep",
            "http://opcfoundation.org/UA/SecurityPolicy#Aes256_Sha256_RsaPss"
        };
    }

    /// <summary> A node id: numeric or string, in a namespace; "ns=2;s=A.B" as text. </summary>
    public class NodeId : IEquatable<NodeId>
    {
        public static readonly NodeId Zero = new NodeId(0, 0u);

        public ushort NamespaceIndex { get; }
        public uint NumericIdentifier { get; }
        public string StringIdentifier { get; }

        public NodeId(uint numericIdentifier) : this(0, numericIdentifier)
        {
        }

        public NodeId(ushort namespaceIndex, uint numericIdentifier)
        {
            NamespaceIndex = namespaceIndex;
            NumericIdentifier = numericIdentifier;
        }

        public NodeId(ushort namespaceIndex, string stringIdentifier)
        {
            NamespaceIndex = namespaceIndex;
            StringIdentifier = stringIdentifier ?? string.Empty;
        }

        /// <summary> Reads "ns=2;s=Name", "ns=0;i=85", "s=Name" or "i=85"; null for anything else. </summary>
        public static NodeId TryParse(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }
            ushort ns = 0;
            string rest = text;
            if (rest.StartsWith("ns=", StringComparison.Ordinal))
            {
                int semicolon = rest.IndexOf(';');
                if (semicolon < 0 || !ushort.TryParse(rest.Substring(3, semicolon - 3), out ns))
                {
                    return null;
                }
                rest = rest.Substring(semicolon + 1);
            }
            // Only the s= and i= forms are read here, and the text forms g= (GUID) and b= (opaque)
            // give null. This stub's NodeId has no such identifier kinds, unlike OPC UA node ids,
            // which have four: numeric, string, GUID and opaque.
            if (rest.StartsWith("s=", StringComparison.Ordinal))
            {
                return new NodeId(ns, rest.Substring(2));
            }
            if (rest.StartsWith("i=", StringComparison.Ordinal) && uint.TryParse(rest.Substring(2), out uint numeric))
            {
                return new NodeId(ns, numeric);
            }
            return null;
        }

        public bool Equals(NodeId other)
        {
            return other != null && NamespaceIndex == other.NamespaceIndex && NumericIdentifier == other.NumericIdentifier && StringIdentifier == other.StringIdentifier;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NodeId);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(NamespaceIndex, NumericIdentifier, StringIdentifier);
        }

        public override string ToString()
        {
            return StringIdentifier != null ? $"ns={NamespaceIndex};s={StringIdentifier}" : $"ns={NamespaceIndex};i={NumericIdentifier}";
        }
    }

    public class QualifiedName
    {
        public ushort NamespaceIndex { get; }
        public string Name { get; }

        public QualifiedName() : this(0, null)
        {
        }

        public QualifiedName(string name) : this(0, name)
        {
        }

        public QualifiedName(ushort namespaceIndex, string name)
        {
            NamespaceIndex = namespaceIndex;
            Name = name;
        }

        public override bool Equals(object obj)
        {
            return obj is QualifiedName other && other.NamespaceIndex == NamespaceIndex && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(NamespaceIndex, Name);
        }
    }

    public class LocalizedText
    {
        public string Text { get; }
        public string Locale { get; }

        public LocalizedText(string text) : this(text, null)
        {
        }

        public LocalizedText(string text, string locale)
        {
            Text = text;
            Locale = locale;
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public class DataValue
    {
        public object Value { get; }
        public StatusCode? StatusCode { get; }
        public DateTime? SourceTimestamp { get; }
        public DateTime? ServerTimestamp { get; }

        public DataValue(object value, StatusCode? statusCode = null, DateTime? sourceTimestamp = null, DateTime? serverTimestamp = null)
        {
            Value = value;
            StatusCode = statusCode;
            SourceTimestamp = sourceTimestamp;
            ServerTimestamp = serverTimestamp;
        }
    }

    public class ReadValueId
    {
        public NodeId NodeId { get; }
        public NodeAttribute AttributeId { get; }

        /// <summary>
        /// indexRange and dataEncoding are dropped, so only the node and attribute are kept. The
        /// OPC UA ReadValueId carries IndexRange and DataEncoding as well.
        /// </summary>
        public ReadValueId(NodeId nodeId, NodeAttribute attributeId, string indexRange, QualifiedName dataEncoding)
        {
            NodeId = nodeId;
            AttributeId = attributeId;
        }
    }

    public class WriteValue
    {
        public NodeId NodeId { get; }
        public NodeAttribute AttributeId { get; }
        public DataValue Value { get; }

        /// <summary>
        /// indexRange is dropped here. The OPC UA WriteValue also carries an IndexRange next to the
        /// node, attribute and value.
        /// </summary>
        public WriteValue(NodeId nodeId, NodeAttribute attributeId, string indexRange, DataValue value)
        {
            NodeId = nodeId;
            AttributeId = attributeId;
            Value = value;
        }
    }

    public class ApplicationDescription
    {
        public string ApplicationUri { get; }
        public string ProductUri { get; }
        public LocalizedText ApplicationName { get; }
        public ApplicationType Type { get; }
        public string GatewayServerUri { get; }
        public string DiscoveryProfileUri { get; }
        public string[] DiscoveryUrls { get; }

        public ApplicationDescription(string applicationUri, string productUri, LocalizedText applicationName, ApplicationType type, string gatewayServerUri, string discoveryProfileUri, string[] discoveryUrls)
        {
            ApplicationUri = applicationUri;
            ProductUri = productUri;
            ApplicationName = applicationName;
            Type = type;
            GatewayServerUri = gatewayServerUri;
            DiscoveryProfileUri = discoveryProfileUri;
            DiscoveryUrls = discoveryUrls;
        }
    }

    public class UserTokenPolicy
    {
        public string PolicyId { get; }
        public UserTokenType TokenType { get; }
        public string SecurityPolicyUri { get; }

        /// <summary>
        /// issuedTokenType and issuerEndpointUrl are dropped. The OPC UA UserTokenPolicy carries
        /// both alongside the policy id, token type and security policy URI.
        /// </summary>
        public UserTokenPolicy(string policyId, UserTokenType tokenType, string issuedTokenType, string issuerEndpointUrl, string securityPolicyUri)
        {
            PolicyId = policyId;
            TokenType = tokenType;
            SecurityPolicyUri = securityPolicyUri;
        }
    }

    public class EndpointDescription
    {
        public string EndpointUrl { get; }
        public MessageSecurityMode SecurityMode { get; }
        public string SecurityPolicyUri { get; }
        public UserTokenPolicy[] UserIdentityTokens { get; }

        /// <summary>
        /// server, serverCertificate, transportProfileUri and securityLevel are dropped, so only
        /// the URL, security mode, policy URI and token policies are kept. The OPC UA
        /// EndpointDescription carries all of them.
        /// </summary>
        public EndpointDescription(string endpointUrl, ApplicationDescription server, byte[] serverCertificate, MessageSecurityMode securityMode, string securityPolicyUri, UserTokenPolicy[] userIdentityTokens, string transportProfileUri, byte securityLevel)
        {
            EndpointUrl = endpointUrl;
            SecurityMode = securityMode;
            SecurityPolicyUri = securityPolicyUri;
            UserIdentityTokens = userIdentityTokens;
        }
    }

    public class UserIdentityAnonymousToken
    {
        public string PolicyId { get; }

        public UserIdentityAnonymousToken(string policyId)
        {
            PolicyId = policyId;
        }
    }

    public class UserIdentityUsernameToken
    {
        public string PolicyId { get; }
        public string Username { get; }
        public byte[] PasswordHash { get; }
        public string Algorithm { get; }

        public UserIdentityUsernameToken(string policyId, string username, byte[] passwordHash, string algorithm)
        {
            PolicyId = policyId;
            Username = username;
            PasswordHash = passwordHash;
            Algorithm = algorithm;
        }
    }

    /// <summary> Passed to Application.SessionCreate when a session is created. </summary>
    public class SessionCreationInfo
    {
    }

    public class MonitoringParameters
    {
        public uint ClientHandle { get; }

        /// <summary>
        /// samplingInterval, filter, queueSize and discardOldest are dropped, and only ClientHandle
        /// is kept. The OPC UA MonitoringParameters carries every one of these.
        /// </summary>
        public MonitoringParameters(uint clientHandle, double samplingInterval, object filter, uint queueSize, bool discardOldest)
        {
            ClientHandle = clientHandle;
        }
    }

    public class MonitoredItemCreateRequest
    {
        public ReadValueId ItemToMonitor { get; }
        public MonitoringParameters RequestedParameters { get; }

        /// <summary>
        /// monitoringMode is dropped. The OPC UA MonitoredItemCreateRequest carries a
        /// MonitoringMode along with the item to monitor and its parameters.
        /// </summary>
        public MonitoredItemCreateRequest(ReadValueId itemToMonitor, MonitoringMode monitoringMode, MonitoringParameters requestedParameters)
        {
            ItemToMonitor = itemToMonitor;
            RequestedParameters = requestedParameters;
        }
    }

    public class MonitoredItemCreateResult
    {
        public StatusCode StatusCode { get; }
        public uint MonitoredItemId { get; }

        public MonitoredItemCreateResult(StatusCode statusCode, uint monitoredItemId)
        {
            StatusCode = statusCode;
            MonitoredItemId = monitoredItemId;
        }
    }

    /// <summary> Names one value of a history read; the server only passes it on. </summary>
    public class HistoryReadValueId
    {
    }

    /// <summary> Names one browse; the server only passes it on. </summary>
    public class BrowseDescription
    {
    }

    public class SimpleAttributeOperand
    {
        public QualifiedName[] BrowsePath { get; }
        public NodeAttribute AttributeId { get; }

        public SimpleAttributeOperand(QualifiedName[] browsePath) : this(NodeId.Zero, browsePath, NodeAttribute.Value, null)
        {
        }

        /// <summary>
        /// typeId and indexRange are dropped, so every operand looks the same whatever its type
        /// definition. The OPC UA SimpleAttributeOperand carries a TypeDefinitionId and an
        /// IndexRange as well as the browse path and attribute.
        /// </summary>
        public SimpleAttributeOperand(NodeId typeId, QualifiedName[] browsePath, NodeAttribute attributeId, string indexRange)
        {
            BrowsePath = browsePath;
            AttributeId = attributeId;
        }
    }

    public class ReadEventDetails
    {
        public DateTime StartTime { get; set; }
        public SimpleAttributeOperand[] SelectClauses { get; set; }
    }

    public class EventNotification
    {
        public class Field
        {
            public SimpleAttributeOperand Operand { get; set; }
            public object Value { get; set; }
        }

        public Field[] Fields { get; }

        public EventNotification(Field[] fields)
        {
            Fields = fields;
        }
    }

    public static class NetDispatcher
    {
        /// <summary> The event's value for each select clause (matched by browse path and attribute), null where it has none. </summary>
        public static object[] MatchFilterClauses(SimpleAttributeOperand[] selectClauses, EventNotification notification)
        {
            return selectClauses.Select(clause => notification.Fields.FirstOrDefault(field =>
                field.Operand.AttributeId == clause.AttributeId && field.Operand.BrowsePath.SequenceEqual(clause.BrowsePath))?.Value).ToArray();
        }
    }
}

namespace Opc.Ua
{
    public static class BrowseNames
    {
        public const string EventId = "EventId";
        public const string EventType = "EventType";
        public const string Message = "Message";
        public const string Time = "Time";
        public const string Severity = "Severity";
        public const string LocalTime = "LocalTime";
        public const string ConditionClassName = "ConditionClassName";
        public const string ConditionName = "ConditionName";
        public const string SourceName = "SourceName";
    }
}
