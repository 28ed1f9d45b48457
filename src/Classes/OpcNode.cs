/*
 * Acts as the node manager for the simulator's address space. It registers the simulator
 * namespace, whose index ConnectionInfo assigns to every folder and variable it creates, and
 * serves reads and writes from the Variable objects attached to nodes as user data. Reads answer
 * with the Variable's current Value and a fresh UTC timestamp, and writes replace that Value with
 * what the client sent.
 */
using UnifiedAutomation.UaBase;
using UnifiedAutomation.UaServer;
using OPCUASimulator.Classes.XmlParser;
using System.Collections.Generic;

namespace OPCUASimulator.Classes
{
    internal class OpcNode : BaseNodeManager
    {
        private ServerManager Server;
        
        public ushort SimulatorAttributesNamespaceIndex { get; private set; }
        
       
        public OpcNode(ServerManager server, params string[] args)
            : base(server, args)
        {
            Server = server;
            
            SimulatorAttributesNamespaceIndex = AddNamespaceUri("http://uasim.example/SimulatedTags");
        }

        /// <summary>
        /// Each operation handle gets its own result through the transaction's read-complete
        /// callback. A node without a Variable, or whose Variable has a null Value, reports
        /// BadNodeIdUnknown instead of a value.
        /// </summary>
        protected override void Read(
             RequestContext context,
             TransactionHandle transaction,
             IList<NodeAttributeOperationHandle> operationHandles,
             IList<ReadValueId> settings)
        {

            // process all of the nodes.
            for (int ii = 0; ii < operationHandles.Count; ii++)
            {
                DataValue value = null;

                // get the configuration information.
                Variable configuration = operationHandles[ii].NodeHandle.UserData as Variable;

                // return a bad status if no configuration or no value.
                if (configuration == null || configuration.Value == null)
                {
                    value = new DataValue(StatusCodes.BadNodeIdUnknown);
                }
                else
                {
                    value = new DataValue(new Variant(configuration.Value), System.DateTime.UtcNow);
                }

                // return the value to the caller.
                ((ReadCompleteEventHandler)transaction.Callback)(operationHandles[ii], transaction.CallbackData, value, false);
            }
        }

        /// <summary>
        /// Settings and operationHandles are paired by index. The client's value object is stored
        /// in Variable.Value as received and reported Good, while nodes without a Variable report
        /// BadNodeIdUnknown.
        /// </summary>
        protected override void Write(
            RequestContext context,
            TransactionHandle transaction,
            IList<NodeAttributeOperationHandle> operationHandles,
            IList<WriteValue> settings)
        {
            // process the nodes.
            for (int ii = 0; ii < operationHandles.Count; ii++)
            {
                StatusCode statusCode = StatusCodes.Good;

                // get the configuration information.
                Variable configuration = operationHandles[ii].NodeHandle.UserData as Variable;

                // return a bad status if no configuration, otherwise update configuration
                if (configuration == null)
                {
                    statusCode = StatusCodes.BadNodeIdUnknown;
                }
                else
                {
                    configuration.Value = settings[ii].Value.Value;
                }


                // Send write result to client
                ((WriteCompleteEventHandler)transaction.Callback)(operationHandles[ii], transaction.CallbackData, statusCode, false);
            }
        }
    }
}
