// Stand-in for the OPC UA stack (not served by any registry here): the server application base
// class. Master calls its session, endpoint, read and write handlers for each client request;
// SampleApplication overrides the ones it needs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using OpcUaGateway.Server;

namespace OpcUaGateway.Core
{
    public abstract class Application
    {
        private readonly ConcurrentDictionary<NodeId, object> values = new ConcurrentDictionary<NodeId, object>();

        protected ConcurrentDictionary<NodeId, NodeBase> AddressSpaceTable { get; } = new ConcurrentDictionary<NodeId, NodeBase>();

        protected Application()
        {
            var objectsFolder = new NodeObject(new NodeId(UAConst.ObjectsFolder), new QualifiedName("Objects"), new LocalizedText("Objects"), new LocalizedText("Objects"), 0, 0, 0);
            AddressSpaceTable.TryAdd(objectsFolder.Id, objectsFolder);
        }

        public virtual X509Certificate2 ApplicationCertificate => null;

        public virtual RSA ApplicationPrivateKey => null;

        public virtual object SessionCreate(SessionCreationInfo sessionInfo)
        {
            return null;
        }

        public virtual void SessionRelease(object session)
        {
        }

        public virtual bool SessionValidateClientApplication(object session, ApplicationDescription clientApplicationDescription, byte[] clientCertificate, string sessionName)
        {
            return true;
        }

        public virtual bool SessionValidateClientUser(object session, object userIdentityToken)
        {
            return false;
        }

        public virtual void SessionCloseClient(SLChannel channel)
        {
        }

        public virtual IList<EndpointDescription> GetEndpointDescriptions(string endpointUrlHint)
        {
            return new List<EndpointDescription>();
        }

        public virtual ApplicationDescription GetApplicationDescription(string endpointUrlHint)
        {
            return null;
        }

        public virtual uint HandleHistoryReadRequest(object session, object readDetails, HistoryReadValueId id, ContinuationPointHistory continuationPoint, List<DataValue> results, ref int? offsetContinueFit)
        {
            return StatusCodes.BadHistoryOperationUnsupported;
        }

        public virtual uint HandleHistoryEventReadRequest(object session, object readDetails, HistoryReadValueId id, ContinuationPointHistory continuationPoint, List<object[]> results)
        {
            return StatusCodes.BadHistoryOperationUnsupported;
        }

        /// <summary> The held value of a variable, Good; BadNodeIdUnknown for a node that holds none. </summary>
        protected virtual DataValue HandleReadRequestInternal(NodeId id)
        {
            if (id != null && values.TryGetValue(id, out object value))
            {
                return new DataValue(value, StatusCode.Good, DateTime.Now, DateTime.Now);
            }
            return new DataValue(null, StatusCode.BadNodeIdUnknown);
        }

        protected void AddAddressSpaceValue(NodeId id, object value)
        {
            values[id] = value;
        }

        internal DataValue Read(NodeId id)
        {
            return HandleReadRequestInternal(id);
        }

        /// <summary> Stores a client's value in a writable variable of the same type. </summary>
        internal StatusCode Write(WriteValue writeValue)
        {
            if (writeValue.NodeId == null || !values.TryGetValue(writeValue.NodeId, out object current))
            {
                return StatusCode.BadNodeIdUnknown;
            }
            // Only the Value attribute can be written here; an OPC UA server can also accept
            // writes to other attributes that a node's write mask allows, and the writeMask given
            // to NodeObject and NodeVariable is dropped.
            if (writeValue.AttributeId != NodeAttribute.Value)
            {
                return StatusCode.BadAttributeIdInvalid;
            }
            // The user access level is not checked, unlike OPC UA, where it limits writes per
            // user; a value added with AddAddressSpaceValue but no NodeVariable in
            // AddressSpaceTable can be written by any client.
            if (AddressSpaceTable.TryGetValue(writeValue.NodeId, out NodeBase node) && node is NodeVariable variable && !variable.AccessLevel.HasFlag(AccessLevel.CurrentWrite))
            {
                return StatusCode.BadNotWritable;
            }
            object value = writeValue.Value?.Value;
            if (current != null && (value == null || value.GetType() != current.GetType()))
            {
                return StatusCode.BadTypeMismatch;
            }
            values[writeValue.NodeId] = value;
            return StatusCode.Good;
        }
    }
}
