// Stand-in for the OPC UA stack (not served by any registry here): the server side. Master listens
// on TCP at the given port and answers each request of the stand-in's own protocol (see Wire.cs)
// through the Application's handlers: endpoints, session creation and validation, user check,
// read, write and close; monitored values are sampled and pushed to the client when they change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Logging;

namespace OpcUaGateway.Core
{
    /// <summary> One client connection; the application sees it as the session. </summary>
    public class SLChannel
    {
        internal readonly TcpClient Tcp;
        internal readonly object WriteLock = new object();
        internal readonly Dictionary<uint, Subscription> Subscriptions = new Dictionary<uint, Subscription>();
        internal Timer Sampler;
        internal bool SessionCreated;
        internal bool Activated;

        public EndPoint Endpoint { get; }
        public uint ChannelID { get; }

        internal SLChannel(TcpClient tcp, uint channelId)
        {
            Tcp = tcp;
            Endpoint = tcp.Client.RemoteEndPoint;
            ChannelID = channelId;
        }
    }

    internal class Subscription
    {
        public uint Id;
        public bool Enabled;
        public double PublishingInterval;
        public readonly List<MonitoredItem> Items = new List<MonitoredItem>();
    }

    internal class MonitoredItem
    {
        public uint Id;
        public uint ClientHandle;
        public NodeId NodeId;
        public bool Sent;
        public object LastValue;
    }

}

namespace OpcUaGateway.Server
{
    using OpcUaGateway.Core;

    /// <summary> The OPC UA server: the listener and its channels (in the namespace ServerViewModel uses). </summary>
    public class Master
    {
        private const int SamplingInterval = 100;
        private readonly Application app;
        private readonly int port;
        private readonly int timeoutSeconds;
        private readonly int backlog;
        private readonly int maxClients;
        private readonly ILogger logger;
        private readonly int maxMessageSize;
        private readonly List<SLChannel> channels = new List<SLChannel>();
        private TcpListener listener;
        private uint nextChannelId;
        private uint nextId;

        public Master(Application app, int port, int timeoutSeconds, int backlog, int maxClients, ILogger logger, int maxMessageSize)
        {
            this.app = app;
            this.port = port;
            this.timeoutSeconds = timeoutSeconds;
            this.backlog = backlog;
            this.maxClients = maxClients;
            this.logger = logger;
            this.maxMessageSize = maxMessageSize;
        }

        public void Start()
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start(backlog);
            new Thread(() => AcceptLoop(listener)) { IsBackground = true }.Start();
        }

        /// <summary> Closes the listener and every connection, so the port can be bound again. </summary>
        public void Stop()
        {
            listener?.Stop();
            lock (channels)
            {
                foreach (SLChannel channel in channels)
                {
                    channel.Tcp.Close();
                }
            }
        }

        private void AcceptLoop(TcpListener listening)
        {
            while (true)
            {
                TcpClient tcp;
                try
                {
                    tcp = listening.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (channels)
                {
                    // A connection over maxClients is closed at once with no error message, where
                    // an OPC UA server answers such a client with an error status.
                    if (channels.Count >= maxClients)
                    {
                        tcp.Close();
                        continue;
                    }
                    tcp.SendTimeout = timeoutSeconds * 1000;
                    var channel = new SLChannel(tcp, ++nextChannelId);
                    channels.Add(channel);
                    new Thread(() => Serve(channel)) { IsBackground = true }.Start();
                }
            }
        }

        private void Serve(SLChannel channel)
        {
            try
            {
                NetworkStream stream = channel.Tcp.GetStream();
                byte[] frame;
                while ((frame = Wire.ReadFrame(stream, maxMessageSize)) != null)
                {
                    var reader = new BinaryReader(new MemoryStream(frame));
                    reader.ReadByte();
                    uint requestId = reader.ReadUInt32();
                    var service = (Service)reader.ReadByte();
                    byte[] response = Wire.Build(writer =>
                    {
                        writer.Write((byte)FrameKind.Response);
                        writer.Write(requestId);
                        Answer(channel, service, reader, writer);
                    });
                    Send(channel, response);
                    if (service == Service.CloseSession)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (channel.Tcp.Connected)
                {
                    logger?.LogError("OPC UA channel " + channel.ChannelID + ": " + ex.Message);
                }
            }
            Close(channel);
        }

        private void Close(SLChannel channel)
        {
            lock (channels)
            {
                if (!channels.Remove(channel))
                {
                    return;
                }
            }
            channel.Sampler?.Dispose();
            if (channel.SessionCreated)
            {
                app.SessionCloseClient(channel);
            }
            channel.Tcp.Close();
        }

        private static void Send(SLChannel channel, byte[] payload)
        {
            lock (channel.WriteLock)
            {
                Wire.WriteFrame(channel.Tcp.GetStream(), payload);
            }
        }

        private string EndpointUrl(SLChannel channel)
        {
            return "opc.tcp://" + channel.Tcp.Client.LocalEndPoint;
        }

        /// <summary> Writes the status of the request and, when Good, its results. </summary>
        private void Answer(SLChannel channel, Service service, BinaryReader reader, BinaryWriter writer)
        {
            if (service > Service.CreateSession && service != Service.CloseSession && !channel.SessionCreated)
            {
                writer.Write((uint)StatusCode.BadSessionIdInvalid);
                return;
            }
            if (service > Service.ActivateSession && service != Service.CloseSession && !channel.Activated)
            {
                writer.Write((uint)StatusCode.BadSessionNotActivated);
                return;
            }
            switch (service)
            {
                case Service.OpenSecureChannel:
                case Service.CloseSession:
                    writer.Write((uint)StatusCode.Good);
                    break;
                case Service.FindServers:
                    writer.Write((uint)StatusCode.Good);
                    writer.Write(1);
                    writer.WriteApplicationDescription(app.GetApplicationDescription(EndpointUrl(channel)));
                    break;
                case Service.GetEndpoints:
                    IList<EndpointDescription> endpoints = app.GetEndpointDescriptions(EndpointUrl(channel));
                    writer.Write((uint)StatusCode.Good);
                    writer.Write(endpoints.Count);
                    foreach (EndpointDescription endpoint in endpoints)
                    {
                        writer.WriteNullableString(endpoint.EndpointUrl);
                        writer.Write((int)endpoint.SecurityMode);
                        writer.WriteNullableString(endpoint.SecurityPolicyUri);
                        writer.Write(endpoint.UserIdentityTokens.Length);
                        foreach (UserTokenPolicy policy in endpoint.UserIdentityTokens)
                        {
                            writer.WriteNullableString(policy.PolicyId);
                            writer.Write((int)policy.TokenType);
                            writer.WriteNullableString(policy.SecurityPolicyUri);
                        }
                    }
                    break;
                case Service.CreateSession:
                    ApplicationDescription client = reader.ReadApplicationDescription();
                    string sessionName = reader.ReadNullableString();
                    // The object SessionCreate returns is discarded and it gets an empty
                    // SessionCreationInfo; the client certificate reaches
                    // SessionValidateClientApplication as null, and no session id, nonce or server
                    // signature is returned, unlike OPC UA CreateSession.
                    app.SessionCreate(new SessionCreationInfo());
                    channel.SessionCreated = app.SessionValidateClientApplication(channel, client, null, sessionName);
                    writer.Write((uint)(channel.SessionCreated ? StatusCode.Good : StatusCode.BadApplicationSignatureInvalid));
                    break;
                case Service.ActivateSession:
                    writer.Write((uint)ActivateSession(channel, reader));
                    break;
                case Service.Read:
                    DataValue[] values = new DataValue[reader.ReadInt32()];
                    for (int i = 0; i < values.Length; i++)
                    {
                        NodeId id = reader.ReadNodeId();
                        // Only the Value attribute can be read; any other attribute gives
                        // BadAttributeIdInvalid, where an OPC UA server also answers attributes
                        // such as BrowseName, DisplayName or DataType.
                        values[i] = (NodeAttribute)reader.ReadUInt32() == NodeAttribute.Value ? app.Read(id) : new DataValue(null, StatusCode.BadAttributeIdInvalid);
                    }
                    writer.Write((uint)StatusCode.Good);
                    writer.Write(values.Length);
                    foreach (DataValue value in values)
                    {
                        writer.WriteDataValue(value);
                    }
                    break;
                case Service.Write:
                    uint[] statuses = new uint[reader.ReadInt32()];
                    for (int i = 0; i < statuses.Length; i++)
                    {
                        statuses[i] = (uint)app.Write(new WriteValue(reader.ReadNodeId(), (NodeAttribute)reader.ReadUInt32(), null, reader.ReadDataValue()));
                    }
                    writer.Write((uint)StatusCode.Good);
                    writer.WriteUInts(statuses);
                    break;
                default:
                    lock (channel.Subscriptions)
                    {
                        AnswerSubscription(channel, service, reader, writer);
                    }
                    break;
            }
        }

        private StatusCode ActivateSession(SLChannel channel, BinaryReader reader)
        {
            object token = reader.ReadByte() == 1
                ? new UserIdentityAnonymousToken(reader.ReadNullableString())
                : new UserIdentityUsernameToken(reader.ReadNullableString(), reader.ReadNullableString(), reader.ReadBytes(reader.ReadInt32()), reader.ReadNullableString());
            try
            {
                channel.Activated = app.SessionValidateClientUser(channel, token);
            }
            catch (Exception ex)
            {
                logger?.LogError(ex.Message);
                channel.Activated = false;
                return StatusCode.BadIdentityTokenInvalid;
            }
            return channel.Activated ? StatusCode.Good : StatusCode.BadIdentityTokenRejected;
        }

        private void AnswerSubscription(SLChannel channel, Service service, BinaryReader reader, BinaryWriter writer)
        {
            Subscription subscription;
            switch (service)
            {
                case Service.CreateSubscription:
                    subscription = new Subscription { Id = ++nextId, PublishingInterval = reader.ReadDouble() };
                    reader.ReadUInt32();
                    subscription.Enabled = reader.ReadBoolean();
                    channel.Subscriptions.Add(subscription.Id, subscription);
                    // One 100 ms timer per channel drives every subscription, whatever its
                    // publishing interval; an OPC UA server publishes at each subscription's own
                    // interval and sends keep-alives when nothing changed, which this stub never
                    // does.
                    channel.Sampler ??= new Timer(_ => Sample(channel), null, SamplingInterval, SamplingInterval);
                    writer.Write((uint)StatusCode.Good);
                    writer.Write(subscription.Id);
                    break;
                case Service.SetPublishingMode:
                    bool enabled = reader.ReadBoolean();
                    uint[] results = reader.ReadUInts().Select(id => (uint)(channel.Subscriptions.TryGetValue(id, out Subscription found)
                        ? SetEnabled(found, enabled) : StatusCode.BadSubscriptionIdInvalid)).ToArray();
                    writer.Write((uint)StatusCode.Good);
                    writer.WriteUInts(results);
                    break;
                case Service.ModifySubscription:
                    if (!channel.Subscriptions.TryGetValue(reader.ReadUInt32(), out subscription))
                    {
                        writer.Write((uint)StatusCode.BadSubscriptionIdInvalid);
                        break;
                    }
                    // Only ModifySubscription clamps the interval to SamplingInterval;
                    // CreateSubscription keeps the requested value, and neither value changes how
                    // often values are sent.
                    subscription.PublishingInterval = Math.Max(reader.ReadDouble(), SamplingInterval);
                    reader.ReadUInt32();
                    subscription.Enabled = reader.ReadBoolean();
                    writer.Write((uint)StatusCode.Good);
                    writer.Write((uint)subscription.PublishingInterval);
                    break;
                case Service.CreateMonitoredItems:
                    if (!channel.Subscriptions.TryGetValue(reader.ReadUInt32(), out subscription))
                    {
                        writer.Write((uint)StatusCode.BadSubscriptionIdInvalid);
                        break;
                    }
                    int count = reader.ReadInt32();
                    writer.Write((uint)StatusCode.Good);
                    writer.Write(count);
                    for (int i = 0; i < count; i++)
                    {
                        var item = new MonitoredItem { Id = ++nextId, NodeId = reader.ReadNodeId(), ClientHandle = reader.ReadUInt32() };
                        // A monitored item is accepted only if its node reads Good at this moment;
                        // an item that fails is answered BadNodeIdUnknown but still uses up an id
                        // from nextId.
                        bool known = app.Read(item.NodeId).StatusCode == StatusCode.Good;
                        if (known)
                        {
                            subscription.Items.Add(item);
                        }
                        writer.Write((uint)(known ? StatusCode.Good : StatusCode.BadNodeIdUnknown));
                        writer.Write(item.Id);
                    }
                    break;
                case Service.DeleteSubscription:
                    uint[] deleted = reader.ReadUInts().Select(id => (uint)(channel.Subscriptions.Remove(id) ? StatusCode.Good : StatusCode.BadSubscriptionIdInvalid)).ToArray();
                    writer.Write((uint)StatusCode.Good);
                    writer.WriteUInts(deleted);
                    break;
                default:
                    writer.Write((uint)StatusCode.BadServiceUnsupported);
                    break;
            }
        }

        private static StatusCode SetEnabled(Subscription subscription, bool enabled)
        {
            subscription.Enabled = enabled;
            return StatusCode.Good;
        }

        /// <summary> Sends each enabled subscription's changed values, with the client handles it was given. </summary>
        private void Sample(SLChannel channel)
        {
            if (!Monitor.TryEnter(channel.Subscriptions))
            {
                return;
            }
            try
            {
                foreach (Subscription subscription in channel.Subscriptions.Values.Where(s => s.Enabled))
                {
                    var items = new List<MonitoredItem>();
                    var values = new List<DataValue>();
                    foreach (MonitoredItem item in subscription.Items)
                    {
                        DataValue value = app.Read(item.NodeId);
                        // A change is detected on the value alone, so a change of status or
                        // timestamp with the same value is not reported, unlike the OPC UA default
                        // data change trigger, which also reports status changes.
                        if (!item.Sent || !StructuralComparisons.StructuralEqualityComparer.Equals(item.LastValue, value.Value))
                        {
                            items.Add(item);
                            values.Add(value);
                        }
                    }
                    if (items.Count > 0)
                    {
                        Send(channel, Wire.Build(writer =>
                        {
                            writer.Write((byte)FrameKind.Notification);
                            writer.Write(subscription.Id);
                            writer.WriteUInts(items.Select(item => item.ClientHandle).ToArray());
                            values.ForEach(writer.WriteDataValue);
                        }));
                        // Marked sent only once the frame has gone.
                        for (int i = 0; i < items.Count; i++)
                        {
                            items[i].Sent = true;
                            items[i].LastValue = values[i].Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.LogError("OPC UA sampling: " + ex.Message);
            }
            finally
            {
                Monitor.Exit(channel.Subscriptions);
            }
        }
    }
}
