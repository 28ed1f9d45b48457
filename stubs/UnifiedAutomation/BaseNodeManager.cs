// Stand-in for the node manager of the Unified Automation OPC UA SDK, which no registry serves. It adds
// folders and variables under an existing parent of the server's in-memory address space, keeps a
// variable's configuration as the user data of its handle, and leaves Read and Write of variable
// values to the derived class. Left out: methods, events, types, history and monitored items.
using System;
using System.Collections.Generic;
using System.Linq;
using UnifiedAutomation.UaBase;

namespace UnifiedAutomation.UaServer
{
    public delegate void ReadCompleteEventHandler(NodeAttributeOperationHandle operationHandle, object callbackData, DataValue value, bool doNotBlockThread);

    public delegate void WriteCompleteEventHandler(NodeAttributeOperationHandle operationHandle, object callbackData, StatusCode result, bool doNotBlockThread);

    public class NodeHandle
    {
        public object UserData { get; internal set; }
    }

    public class NodeAttributeOperationHandle
    {
        internal NodeAttributeOperationHandle(NodeHandle nodeHandle, int index)
        {
            NodeHandle = nodeHandle;
            Index = index;
        }

        public NodeHandle NodeHandle { get; }

        /// <summary>
        /// The position of the operation in the client's request.
        /// </summary>
        internal int Index { get; }
    }

    public class TransactionHandle
    {
        internal TransactionHandle(Delegate callback)
        {
            Callback = callback;
        }

        public Delegate Callback { get; }
        public object CallbackData { get; }
    }

    public class CreateObjectSettings
    {
        public NodeId ParentNodeId { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public NodeId RequestedNodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public NodeId TypeDefinitionId { get; set; }
    }

    public class CreateVariableSettings
    {
        public NodeId ParentNodeId { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public NodeId RequestedNodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public bool ParentAsOwner { get; set; }
        public byte AccessLevel { get; set; }
        public NodeId TypeDefinitionId { get; set; }
        public int ValueRank { get; set; }
        public NodeId DataType { get; set; }
    }

    public abstract class BaseNodeManager : IDisposable
    {
        protected BaseNodeManager(ServerManager server, params string[] namespaceUris)
        {
            Server = server;
            foreach (var namespaceUri in namespaceUris)
            {
                AddNamespaceUri(namespaceUri);
            }
        }

        public ServerManager Server { get; }

        /// <summary>
        /// Returns the index of the namespace in the server's table, adding it when it is new.
        /// </summary>
        public ushort AddNamespaceUri(string namespaceUri)
        {
            if (!Server.NamespaceUris.Contains(namespaceUri))
            {
                Server.NamespaceUris.Add(namespaceUri);
            }
            return (ushort)Server.NamespaceUris.IndexOf(namespaceUri);
        }

        public void GetViewHandle(RequestContext context, ViewDescription view, out ViewHandle viewHandle)
        {
            viewHandle = new ViewHandle();
        }

        public ObjectNode CreateObject(RequestContext context, CreateObjectSettings settings)
        {
            return AddNode(settings.ParentNodeId, new ObjectNode(settings.RequestedNodeId, new LocalizedText(settings.BrowseName.Name), this));
        }

        /// <summary>
        /// This stub keeps only the node id, the display name (or the browse name's text) and the
        /// parent; AccessLevel, DataType, ValueRank, TypeDefinitionId and ReferenceTypeId are
        /// ignored, while an OPC UA server's variable node carries them as attributes that clients
        /// can read.
        /// </summary>
        public VariableNode CreateVariable(RequestContext context, CreateVariableSettings settings)
        {
            return AddNode(settings.ParentNodeId, new VariableNode(settings.RequestedNodeId, settings.DisplayName ?? new LocalizedText(settings.BrowseName.Name), this));
        }

        public void SetVariableConfiguration(NodeId nodeId, AttributesToSave attributesToSave, object configuration)
        {
            if (!Server.Nodes.TryGetValue(nodeId, out var node) || node.NodeManager != this)
            {
                throw new ArgumentException($"{StatusCodes.BadNodeIdUnknown.Message}: {nodeId}");
            }
            node.Handle.UserData = configuration;
        }

        /// <summary>
        /// Takes the nodes of this manager out of the address space.
        /// </summary>
        public void Shutdown()
        {
            foreach (var node in Server.Nodes.Values.Where(x => x.NodeManager == this).ToList())
            {
                node.Parent.Children.Remove(node);
                Server.Nodes.Remove(node.NodeId);
            }
        }

        public void Dispose()
        {
        }

        protected internal abstract void Read(RequestContext context, TransactionHandle transaction, IList<NodeAttributeOperationHandle> operationHandles, IList<ReadValueId> settings);

        protected internal abstract void Write(RequestContext context, TransactionHandle transaction, IList<NodeAttributeOperationHandle> operationHandles, IList<WriteValue> settings);

        private T AddNode<T>(NodeId parentNodeId, T node) where T : InstanceNode
        {
            if (parentNodeId == null || !Server.Nodes.TryGetValue(parentNodeId, out var parent))
            {
                throw new ArgumentException($"The parent node {parentNodeId} does not exist.");
            }
            if (Server.Nodes.ContainsKey(node.NodeId))
            {
                throw new ArgumentException($"A node with the id {node.NodeId} exists already.");
            }
            Server.Nodes.Add(node.NodeId, node);
            node.Parent = parent;
            parent.Children.Add(node);
            return node;
        }
    }
}
