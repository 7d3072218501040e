// Stand-in for the OPC UA stack (not served by any registry here): the nodes of a server's
// address space, as the gateway's SampleApplication builds them. Only what the project and the
// stand-in read is kept: the id, the references and a variable's access level.
using System.Collections.Generic;

namespace OpcUaGateway.Core
{
    public abstract class NodeBase
    {
        public NodeId Id { get; }
        public List<ReferenceNode> References { get; } = new List<ReferenceNode>();

        protected NodeBase(NodeId id)
        {
            Id = id;
        }
    }

    public class NodeObject : NodeBase
    {
        public NodeObject(NodeId id, QualifiedName browseName, LocalizedText displayName, LocalizedText description, uint writeMask, uint userWriteMask, byte eventNotifier)
            : base(id)
        {
        }
    }

    public class NodeVariable : NodeBase
    {
        public AccessLevel AccessLevel { get; }

        public NodeVariable(NodeId id, QualifiedName browseName, LocalizedText displayName, LocalizedText description, uint writeMask, uint userWriteMask,
            AccessLevel accessLevel, AccessLevel userAccessLevel, double minimumSamplingInterval, bool historizing, NodeId dataType, ValueRank valueRank)
            : base(id)
        {
            AccessLevel = accessLevel;
        }
    }

    /// <summary> A reference from a node to another; the server only keeps it. </summary>
    public class ReferenceNode
    {
        public ReferenceNode(NodeId referenceType, NodeId target, bool isInverse)
        {
        }
    }
}
