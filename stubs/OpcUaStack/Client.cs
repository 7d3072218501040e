// Stand-in for the OPC UA stack (not served by any registry here): the client side. Each service
// call is a request of the stand-in's own protocol (see Wire.cs) answered by Master; data change
// notifications of monitored items arrive on the connection and reach NotifyDataChangeNotifications.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace OpcUaGateway.Core
{
    public class Client
    {
        private readonly string target;
        private readonly int port;
        private readonly int timeoutSeconds;
        private readonly int maxMessageSize;
        private readonly ConcurrentDictionary<uint, TaskCompletionSource<BinaryReader>> pending = new ConcurrentDictionary<uint, TaskCompletionSource<BinaryReader>>();
        private readonly object writeLock = new object();
        private TcpClient tcp;
        private volatile bool connected;
        private int nextRequestId;

        public Client(string target, int port, int timeoutSeconds, int maxMessageSize)
        {
            this.target = target;
            this.port = port;
            this.timeoutSeconds = timeoutSeconds;
            this.maxMessageSize = maxMessageSize;
        }

        public bool IsConnected => connected;

        public StatusCode Connect()
        {
            Disconnect();
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(target, port).Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                {
                    client.Close();
                    return StatusCode.BadTimeout;
                }
            }
            catch (AggregateException)
            {
                client.Close();
                return StatusCode.BadNotConnected;
            }
            tcp = client;
            connected = true;
            new Thread(() => Receive(client)) { IsBackground = true }.Start();
            return StatusCode.Good;
        }

        public StatusCode Disconnect()
        {
            if (connected)
            {
                Request(Service.CloseSession, writer => { });
            }
            connected = false;
            tcp?.Close();
            return StatusCode.Good;
        }

        /// <summary>
        /// The serverCertificate argument is ignored and only the mode and policy numbers are sent,
        /// so no certificate exchange, signing or encryption happens here, unlike an OPC UA secure
        /// channel, which uses them for its handshake and message security.
        /// </summary>
        public StatusCode OpenSecureChannel(MessageSecurityMode securityMode, SecurityPolicy securityPolicy, byte[] serverCertificate)
        {
            return Request(Service.OpenSecureChannel, writer =>
            {
                writer.Write((int)securityMode);
                writer.Write((int)securityPolicy);
            }).Status;
        }

        public StatusCode FindServers(out ApplicationDescription[] results, string[] localeIds)
        {
            var response = Request(Service.FindServers, writer => writer.WriteStrings(localeIds));
            results = response.Status == StatusCode.Good ? ReadArray(response.Reader, r => r.ReadApplicationDescription()) : null;
            return response.Status;
        }

        public StatusCode GetEndpoints(out EndpointDescription[] endpointDescriptions, string[] localeIds)
        {
            var response = Request(Service.GetEndpoints, writer => writer.WriteStrings(localeIds));
            endpointDescriptions = response.Status == StatusCode.Good ? ReadArray(response.Reader, r => new EndpointDescription(r.ReadNullableString(), null, null,
                (MessageSecurityMode)r.ReadInt32(), r.ReadNullableString(), ReadArray(r, t => new UserTokenPolicy(t.ReadNullableString(), (UserTokenType)t.ReadInt32(), null, null, t.ReadNullableString())), null, 0)) : null;
            return response.Status;
        }

        /// <summary>
        /// The requestedSessionTimeout is not sent, and no session id or authentication token comes
        /// back, whereas OPC UA CreateSession negotiates a timeout and returns both.
        /// </summary>
        public StatusCode CreateSession(ApplicationDescription clientDescription, string sessionName, int requestedSessionTimeout)
        {
            return Request(Service.CreateSession, writer =>
            {
                writer.WriteApplicationDescription(clientDescription);
                writer.WriteNullableString(sessionName);
            }).Status;
        }

        public StatusCode ActivateSession(object identityToken, string[] localeIds)
        {
            return Request(Service.ActivateSession, writer =>
            {
                if (identityToken is UserIdentityUsernameToken user)
                {
                    writer.Write((byte)2);
                    writer.WriteNullableString(user.PolicyId);
                    writer.WriteNullableString(user.Username);
                    writer.Write(user.PasswordHash?.Length ?? 0);
                    writer.Write(user.PasswordHash ?? Array.Empty<byte>());
                    writer.WriteNullableString(user.Algorithm);
                }
                else
                {
                    writer.Write((byte)1);
                    writer.WriteNullableString((identityToken as UserIdentityAnonymousToken)?.PolicyId);
                }
            }).Status;
        }

        public StatusCode Read(ReadValueId[] readValueIds, out DataValue[] results)
        {
            var response = Request(Service.Read, writer =>
            {
                writer.Write(readValueIds.Length);
                foreach (ReadValueId id in readValueIds)
                {
                    writer.WriteNodeId(id.NodeId);
                    writer.Write((uint)id.AttributeId);
                }
            });
            results = response.Status == StatusCode.Good ? ReadArray(response.Reader, r => r.ReadDataValue()) : null;
            return response.Status;
        }

        public StatusCode Write(WriteValue[] writeValues, out uint[] results)
        {
            var response = Request(Service.Write, writer =>
            {
                writer.Write(writeValues.Length);
                foreach (WriteValue value in writeValues)
                {
                    writer.WriteNodeId(value.NodeId);
                    writer.Write((uint)value.AttributeId);
                    writer.WriteDataValue(value.Value);
                }
            });
            results = response.Status == StatusCode.Good ? response.Reader.ReadUInts() : null;
            return response.Status;
        }

        /// <summary>
        /// The priority is dropped, and Master discards maxNotificationsPerPublish; in this stub
        /// the publishing interval does not pace notifications either.
        /// </summary>
        public StatusCode CreateSubscription(double publishingInterval, uint maxNotificationsPerPublish, bool publishingEnabled, byte priority, out uint subscriptionId)
        {
            var response = Request(Service.CreateSubscription, writer =>
            {
                writer.Write(publishingInterval);
                writer.Write(maxNotificationsPerPublish);
                writer.Write(publishingEnabled);
            });
            subscriptionId = response.Status == StatusCode.Good ? response.Reader.ReadUInt32() : 0;
            return response.Status;
        }

        public StatusCode SetPublishingMode(bool publishingEnabled, uint[] subscriptionIds, out uint[] results)
        {
            var response = Request(Service.SetPublishingMode, writer =>
            {
                writer.Write(publishingEnabled);
                writer.WriteUInts(subscriptionIds);
            });
            results = response.Status == StatusCode.Good ? response.Reader.ReadUInts() : null;
            return response.Status;
        }

        public StatusCode ModifySubscription(uint subscriptionId, double publishingInterval, uint maxNotificationsPerPublish, bool publishingEnabled, byte priority, out uint revisedPublishingInterval)
        {
            var response = Request(Service.ModifySubscription, writer =>
            {
                writer.Write(subscriptionId);
                writer.Write(publishingInterval);
                writer.Write(maxNotificationsPerPublish);
                writer.Write(publishingEnabled);
            });
            revisedPublishingInterval = response.Status == StatusCode.Good ? response.Reader.ReadUInt32() : 0;
            return response.Status;
        }

        /// <summary>
        /// The timestampsToReturn and every monitoring parameter but ClientHandle (sampling
        /// interval, queue size, filter) are ignored; Master samples every item at its own fixed
        /// 100 ms.
        /// </summary>
        public StatusCode CreateMonitoredItems(uint subscriptionId, TimestampsToReturn timestampsToReturn, MonitoredItemCreateRequest[] requests, out MonitoredItemCreateResult[] results)
        {
            var response = Request(Service.CreateMonitoredItems, writer =>
            {
                writer.Write(subscriptionId);
                writer.Write(requests.Length);
                foreach (MonitoredItemCreateRequest request in requests)
                {
                    writer.WriteNodeId(request.ItemToMonitor.NodeId);
                    writer.Write(request.RequestedParameters.ClientHandle);
                }
            });
            results = response.Status == StatusCode.Good ? ReadArray(response.Reader, r => new MonitoredItemCreateResult((StatusCode)r.ReadUInt32(), r.ReadUInt32())) : null;
            return response.Status;
        }

        public StatusCode DeleteSubscription(uint[] subscriptionIds, out uint[] results)
        {
            var response = Request(Service.DeleteSubscription, writer => writer.WriteUInts(subscriptionIds));
            results = response.Status == StatusCode.Good ? response.Reader.ReadUInts() : null;
            return response.Status;
        }

        public virtual void NotifyDataChangeNotifications(uint subscriptionId, uint[] clientHandles, DataValue[] notifications)
        {
        }

        /// <summary>
        /// This stub never calls NotifyEventNotifications, so no event notifications are delivered,
        /// unlike the OPC UA stack.
        /// </summary>
        public virtual void NotifyEventNotifications(uint subscriptionId, uint[] clientHandles, object[][] notifications)
        {
        }

        private static T[] ReadArray<T>(BinaryReader reader, Func<BinaryReader, T> read)
        {
            T[] items = new T[reader.ReadInt32()];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = read(reader);
            }
            return items;
        }

        /// <summary> Sends one request and waits for its answer: the status, and a reader of the results. </summary>
        private (StatusCode Status, BinaryReader Reader) Request(Service service, Action<BinaryWriter> writeArguments)
        {
            if (!connected)
            {
                return (StatusCode.BadNotConnected, null);
            }
            uint requestId = (uint)Interlocked.Increment(ref nextRequestId);
            var answer = new TaskCompletionSource<BinaryReader>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[requestId] = answer;
            try
            {
                byte[] payload = Wire.Build(writer =>
                {
                    writer.Write((byte)FrameKind.Request);
                    writer.Write(requestId);
                    writer.Write((byte)service);
                    writeArguments(writer);
                });
                lock (writeLock)
                {
                    Wire.WriteFrame(tcp.GetStream(), payload);
                }
                if (!answer.Task.Wait(TimeSpan.FromSeconds(timeoutSeconds)))
                {
                    return (StatusCode.BadTimeout, null);
                }
                BinaryReader reader = answer.Task.Result;
                return reader == null ? (StatusCode.BadCommunicationError, null) : ((StatusCode)reader.ReadUInt32(), reader);
            }
            catch (Exception)
            {
                return (StatusCode.BadCommunicationError, null);
            }
            finally
            {
                pending.TryRemove(requestId, out _);
            }
        }

        private void Receive(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] frame;
                while ((frame = Wire.ReadFrame(stream, maxMessageSize)) != null)
                {
                    var reader = new BinaryReader(new MemoryStream(frame));
                    uint id = reader.ReadByte() == (byte)FrameKind.Response ? reader.ReadUInt32() : 0;
                    if (id != 0)
                    {
                        if (pending.TryGetValue(id, out var answer))
                        {
                            answer.TrySetResult(reader);
                        }
                        continue;
                    }
                    // Notifications are pushed by the server unasked, rather than returned in
                    // answer to Publish requests as in OPC UA; they carry no sequence number and
                    // need no acknowledgement.
                    uint subscriptionId = reader.ReadUInt32();
                    uint[] handles = reader.ReadUInts();
                    DataValue[] values = new DataValue[handles.Length];
                    for (int i = 0; i < values.Length; i++)
                    {
                        values[i] = reader.ReadDataValue();
                    }
                    try
                    {
                        NotifyDataChangeNotifications(subscriptionId, handles, values);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
            client.Close();
            if (client == tcp)
            {
                connected = false;
                foreach (var answer in pending.Values)
                {
                    answer.TrySetResult(null);
                }
            }
        }
    }
}
