// Stand-in for the server of the Unified Automation OPC UA SDK, which no registry serves. The address
// space is held in memory, with the Objects folder present from the start; node managers add folders
// and variables to it, and the internal client browses it and passes reads and writes of variable
// values to the node manager that owns the variable. No network, no sessions (nothing raises the
// session events), no subscriptions, no references but parent to child, no attributes but Value.
using System;
using System.Collections.Generic;
using System.Linq;
using UnifiedAutomation.UaBase;

namespace UnifiedAutomation.UaServer
{
    public class ServerManager : IDisposable
    {
        internal readonly List<string> NamespaceUris = new List<string> { "http://opcfoundation.org/UA/" };
        internal readonly Dictionary<NodeId, InstanceNode> Nodes = new Dictionary<NodeId, InstanceNode>();

        public ServerManager()
        {
            Nodes.Add(ObjectIds.ObjectsFolder, new ObjectNode(ObjectIds.ObjectsFolder, new LocalizedText("Objects"), null));
            SessionManager = new SessionManager();
            InternalClient = new ServerInternalClient(this);
            DefaultRequestContext = new RequestContext(this, new RequestHeader(), ServiceType.Unknown);
        }

        public event EventHandler ServerStarted;
        public event EventHandler ServerStopped;

        public SessionManager SessionManager { get; }
        public ServerInternalClient InternalClient { get; }
        public RequestContext DefaultRequestContext { get; }

        /// <summary>
        /// The server never runs (Start refuses without a licence), so there is nothing to stop.
        /// </summary>
        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }

    public enum ServiceType
    {
        Unknown,
        Browse,
        Read
    }

    /// <summary>
    /// The stand-in keeps no state per request, so the context holds nothing.
    /// </summary>
    public class RequestContext
    {
        public RequestContext(ServerManager server, RequestHeader requestHeader, ServiceType serviceType)
        {
        }
    }

    public class ViewHandle
    {
    }

    public enum AttributesToSave
    {
        All
    }

    /// <summary>
    /// A folder or variable of the address space, with its children.
    /// </summary>
    public abstract class InstanceNode
    {
        internal InstanceNode(NodeId nodeId, LocalizedText displayName, BaseNodeManager nodeManager)
        {
            NodeId = nodeId;
            DisplayName = displayName;
            NodeManager = nodeManager;
        }

        public NodeId NodeId { get; }
        internal LocalizedText DisplayName { get; }
        internal BaseNodeManager NodeManager { get; }
        internal NodeHandle Handle { get; } = new NodeHandle();
        internal InstanceNode Parent { get; set; }
        internal List<InstanceNode> Children { get; } = new List<InstanceNode>();
        internal abstract NodeClass NodeClass { get; }
    }

    public class ObjectNode : InstanceNode
    {
        internal ObjectNode(NodeId nodeId, LocalizedText displayName, BaseNodeManager nodeManager) : base(nodeId, displayName, nodeManager)
        {
        }

        internal override NodeClass NodeClass => NodeClass.Object;
    }

    public class VariableNode : InstanceNode
    {
        internal VariableNode(NodeId nodeId, LocalizedText displayName, BaseNodeManager nodeManager) : base(nodeId, displayName, nodeManager)
        {
        }

        internal override NodeClass NodeClass => NodeClass.Variable;
    }

    public class ServerInternalClient
    {
        private readonly ServerManager server;

        internal ServerInternalClient(ServerManager server)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns the children of the node.
        /// </summary>
        public List<ReferenceDescription> Browse(RequestContext context, ViewHandle view, BrowseDescription description)
        {
            if (!server.Nodes.TryGetValue(description.NodeId, out var node))
            {
                throw new ArgumentException($"{StatusCodes.BadNodeIdUnknown.Message}: {description.NodeId}");
            }
            return node.Children.Select(child => new ReferenceDescription { NodeId = child.NodeId, DisplayName = child.DisplayName, NodeClass = child.NodeClass }).ToList();
        }

        /// <summary>
        /// Reads through the node managers' Read; the server timestamp is set when it is asked for.
        /// </summary>
        public List<DataValue> Read(RequestContext context, TimestampsToReturn timestampsToReturn, List<ReadValueId> nodesToRead)
        {
            var results = new DataValue[nodesToRead.Count];
            var byManager = GroupByNodeManager(nodesToRead.Select(x => x.NodeId).ToList(), nodesToRead.Select(x => x.AttributeId).ToList(), (index, status) => results[index] = new DataValue(status));
            ReadCompleteEventHandler callback = (operation, callbackData, value, doNotBlockThread) => results[operation.Index] = value;
            foreach (var operations in byManager)
            {
                operations.Key.Read(context, new TransactionHandle(callback), operations.Value, operations.Value.Select(x => nodesToRead[x.Index]).ToList());
            }
            if (timestampsToReturn == TimestampsToReturn.Server || timestampsToReturn == TimestampsToReturn.Both)
            {
                var now = DateTime.UtcNow;
                foreach (var result in results.Where(x => x != null))
                {
                    result.ServerTimestamp = now;
                }
            }
            return results.ToList();
        }

        /// <summary>
        /// Writes through the node managers' Write, the way a client's write reaches them.
        /// </summary>
        public List<StatusCode> Write(RequestContext context, List<WriteValue> nodesToWrite)
        {
            var results = new StatusCode[nodesToWrite.Count];
            var byManager = GroupByNodeManager(nodesToWrite.Select(x => x.NodeId).ToList(), nodesToWrite.Select(x => x.AttributeId).ToList(), (index, status) => results[index] = status);
            WriteCompleteEventHandler callback = (operation, callbackData, status, doNotBlockThread) => results[operation.Index] = status;
            foreach (var operations in byManager)
            {
                operations.Key.Write(context, new TransactionHandle(callback), operations.Value, operations.Value.Select(x => nodesToWrite[x.Index]).ToList());
            }
            return results.ToList();
        }

        /// <summary>
        /// Groups the operations on variable values by the node manager that owns the variable; an
        /// unknown node or another attribute gets its bad status at once through reject.
        /// </summary>
        private Dictionary<BaseNodeManager, List<NodeAttributeOperationHandle>> GroupByNodeManager(List<NodeId> nodeIds, List<uint> attributeIds, Action<int, StatusCode> reject)
        {
            var byManager = new Dictionary<BaseNodeManager, List<NodeAttributeOperationHandle>>();
            for (int index = 0; index < nodeIds.Count; index++)
            {
                if (nodeIds[index] == null || !server.Nodes.TryGetValue(nodeIds[index], out var node))
                {
                    reject(index, StatusCodes.BadNodeIdUnknown);
                }
                else if (node.NodeClass != NodeClass.Variable || attributeIds[index] != Attributes.Value)
                {
                    reject(index, StatusCodes.BadAttributeIdInvalid);
                }
                else
                {
                    if (!byManager.TryGetValue(node.NodeManager, out var operations))
                    {
                        byManager[node.NodeManager] = operations = new List<NodeAttributeOperationHandle>();
                    }
                    operations.Add(new NodeAttributeOperationHandle(node.Handle, index));
                }
            }
            return byManager;
        }
    }
}
