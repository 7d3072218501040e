// Stand-in for the OPC UA stack (not served by any registry here): the nodes of a server's
// address space, as the gateway's SampleApplication builds them.
using System.Collections.Generic;

namespace OpcUaGateway.Core
{
    public abstract class NodeBase
    {
        public NodeId Id { get; }
        public QualifiedName BrowseName { get; }
        public LocalizedText DisplayName { get; }
        public LocalizedText Description { get; }
        public List<ReferenceNode> References { get; } = new List<ReferenceNode>();

        protected NodeBase(NodeId id, QualifiedName browseName, LocalizedText displayName, LocalizedText description)
        {
            Id = id;
            BrowseName = browseName;
            DisplayName = displayName;
            Description = description;
        }
    }

    public class NodeObject : NodeBase
    {
        public byte EventNotifier { get; }

        public NodeObject(NodeId id, QualifiedName browseName, LocalizedText displayName, LocalizedText description, uint writeMask, uint userWriteMask, byte eventNotifier)
            : base(id, browseName, displayName, description)
        {
            EventNotifier = eventNotifier;
        }
    }

    public class NodeVariable : NodeBase
    {
        public AccessLevel AccessLevel { get; }
        public NodeId DataType { get; }
        public ValueRank ValueRank { get; }

        public NodeVariable(NodeId id, QualifiedName browseName, LocalizedText displayName, LocalizedText description, uint writeMask, uint userWriteMask,
            AccessLevel accessLevel, AccessLevel userAccessLevel, double minimumSamplingInterval, bool historizing, NodeId dataType, ValueRank valueRank)
            : base(id, browseName, displayName, description)
        {
            AccessLevel = accessLevel;
            DataType = dataType;
            ValueRank = valueRank;
        }
    }

    public class ReferenceNode
    {
        public NodeId ReferenceType { get; }
        public NodeId Target { get; }
        public bool IsInverse { get; }

        public ReferenceNode(NodeId referenceType, NodeId target, bool isInverse)
        {
            ReferenceType = referenceType;
            Target = target;
            IsInverse = isInverse;
        }
    }
}
