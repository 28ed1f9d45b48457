/*
 * Hosts the simulator's OPC UA server and the address space it exposes. InitializeVariables builds
 * the application instance and server manager. StartServer starts them, hooks session events and
 * only then creates the OpcNode node manager, so CreateFolder and CreateVariable return false with
 * an error message until the server is started. Created variables are kept in ListOfVariables,
 * which SimulateValues steps with one shared Random, while browsing and reading go through the
 * server's internal client. Session activation and closing keep ListOfClients current and raise
 * OnClientConnectionUpdate, and Dispose releases everything so a later StartServer builds a fresh
 * application and server.
 */
using UnifiedAutomation.UaBase;
using UnifiedAutomation.UaServer;
using OPCUASimulator.Classes.XmlParser;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using OPCUASimulator.Classes.TreeGrid;
using T.Library;
using System.Reflection;
using Node = OPCUASimulator.Classes.XmlParser.Node;
using NodeClass = UnifiedAutomation.UaBase.NodeClass;

namespace OPCUASimulator.Classes
{
    /// <summary>
    /// Application and OpcServer exist from construction, while OpcNode and ServerInternalClient
    /// appear only after StartServer; DisposeConnection sets Application, OpcServer and OpcNode
    /// back to null.
    /// </summary>
    class ConnectionInfo
    {
        #region COmmon Attributes
        public static String OBJECTS_ATTRIBUTES_ID = "i=85";
        #endregion
        #region Events
        public delegate void ClientConnectionUpdateHandled(List<OpcClientConnectionInfo> clients);
        /// <summary>
        /// Raised after every session activation and closing with the live ListOfClients list
        /// itself rather than a snapshot, and invoked on whichever thread raised the session event.
        /// </summary>
        public event ClientConnectionUpdateHandled OnClientConnectionUpdate;
        protected virtual void RaiseEventOnClientConnectionUpdate(List<OpcClientConnectionInfo> clients)
        {
            OnClientConnectionUpdate?.Invoke(clients);
        }
        public delegate void NewClientCertificateHandled(ICertificate certificate);
        public event NewClientCertificateHandled OnNewClientCertificate;
        protected virtual void RaiseEventOnNewClientCertificate(ICertificate certificate)
        {
            OnNewClientCertificate?.Invoke(certificate);
        }


        #endregion
        #region Private Members
        OpcApplicationInstance Application;
        ServerManager OpcServer;
        OpcNode OpcNode;
        ServerInternalClient ServerInternalClient;
        Random Random;
        /// <summary>
        /// Used to marshal certificate prompts onto the UI thread; when it is null the dialog is
        /// shown on the calling thread.
        /// </summary>
        Dispatcher Dispatcher; 
        SimulatorControl simulatorControl;
        /// <summary>
        /// Copied from SimulatorControl in the constructor and in SetSimulatorControl; when true,
        /// every untrusted client certificate is accepted and persisted without a prompt.
        /// </summary>
        bool autoTrustClientCertificates;

        #endregion

        /// <summary>
        /// Holds each Variable created through CreateVariableNode once; SimulateValues iterates it
        /// and DisposeConnection empties it.
        /// </summary>
        public List<Variable> ListOfVariables { get; private set; }

        /// <summary>
        /// Holds one entry per session name, with the most recently activated session at the end;
        /// closed sessions stay listed with a DisconnectedAtTime.
        /// </summary>
        public List<OpcClientConnectionInfo> ListOfClients { get; private set; }

        public bool IsRunning { get; set; }

        /// <summary>
        /// Creates the application instance and server manager right away through
        /// InitializeVariables, which does not touch the lists assigned after it; the server itself
        /// only starts in StartServer.
        /// </summary>
        public ConnectionInfo(Dispatcher dispatcher, SimulatorControl simulatorControl)
        {
            Dispatcher = dispatcher;
            this.simulatorControl = simulatorControl;
            InitializeVariables();
            ListOfClients = new List<OpcClientConnectionInfo>();
            ListOfVariables = new List<Variable>();
            autoTrustClientCertificates = simulatorControl.AutoTrustClientCertificates;
            Random = new Random();
        }

        /// <summary>
        /// Returns true once the application runs with OpcServer as its server and the node manager
        /// exists. Any exception is reported only through error, and IsRunning is then left as it
        /// was.
        /// </summary>
        public bool StartServer(out String error)
        {
            error = String.Empty;
            try
            {
                // After a Dispose, Application and OpcServer are null, so this rebuilds them
                // before starting.
                InitializeVariables();
                Application.Start(OpcServer, null, OpcServer, false);

                // DisposeConnection removes exactly these handlers before stopping the server.
                OpcServer.ServerStarted += OpcServer_ServerStarted;
                OpcServer.ServerStopped += OpcServer_ServerStopped;

                // ServerInternalClient, which GetChildrenElements and ReadNodeId use, is taken
                // from the server only when a session manager exists.
                if (OpcServer.SessionManager != null)
                {
                    OpcServer.SessionManager.SessionActivated += SessionManager_SessionActivated;
                    OpcServer.SessionManager.SessionCreated += SessionManager_SessionCreated;
                    OpcServer.SessionManager.SessionClosing += SessionManager_SessionClosing;
                    OpcServer.SessionManager.ImpersonateUser += SessionManager_ImpersonateUser;
                    ServerInternalClient = OpcServer.InternalClient;

                }

                // The node manager is created on the started server; its constructor registers the
                // simulator namespace, whose index CreateObjectFolder and CreateVariableNode stamp
                // onto new nodes.
                OpcNode = new OpcNode(OpcServer);
                IsRunning = true;
                return true;

            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns the first configured base address, or an empty string when there is no
        /// application, no settings or no base addresses.
        /// </summary>
        public String GetOPCServerUrl()
        {
            if (Application == null)
            {
                return String.Empty;
            }

            if (Application.ApplicationSettings == null || Application.ApplicationSettings.BaseAddresses == null || Application.ApplicationSettings.BaseAddresses.Count < 1)
            {
                return String.Empty;
            }

            return Application.ApplicationSettings.BaseAddresses.ToList()[0];
        }
        /// <summary>
        /// Same as the overload below, but the created ObjectNode is discarded.
        /// </summary>
        public bool CreateFolder(Node node, out String error, bool shouldAddToRootFolder = false)
        {
            try
            {
                ObjectNode objectNode;
                return CreateFolder(node, out error, out objectNode, shouldAddToRootFolder);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns false with an empty error when no node comes back. It returns false with the
        /// exception message when creation throws, for example before StartServer has created the
        /// node manager.
        /// </summary>
        public bool CreateFolder(Node node, out String error, out ObjectNode objectNode, bool shouldAddToRootFolder = false)
        {
            error = String.Empty;
            objectNode = null;
            try
            {
                objectNode = CreateObjectFolder(node, shouldAddToRootFolder);
                return objectNode != null;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Same as the overload below, but the created VariableNode is discarded.
        /// </summary>
        public bool CreateVariable(Variable variable, out String error)
        {
            try
            {
                VariableNode variableNode;
                return CreateVariable(variable, out error, out variableNode);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// On success the Variable has its NodeId set and is in ListOfVariables; on failure error
        /// carries the exception message.
        /// </summary>
        public bool CreateVariable(Variable variable, out String error, out VariableNode variableNode)
        {
            error = String.Empty;
            variableNode = null;
            try
            {
                variableNode = CreateVariableNode(variable);
                return variableNode != null;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return false;
        }

        /// <summary>
        /// Stops the simulator server; DisposeConnection holds the teardown order.
        /// </summary>
        public void Dispose()
        {
            DisposeConnection();
        }

        public void SimulateValues()
        {
            RunSimulation();
        }

        /// <summary>
        /// Lists a node's children for the tree view by browsing forward along hierarchical
        /// references, subtypes included. Returns null with an empty error while no internal client
        /// exists. Returns null with the exception message when parsing or browsing fails, with the
        /// inner exception's message appended after a comma.
        /// </summary>
        public List<TreeGridObject> GetChildrenElements(string elementNodeId, out String error)
        {
            error = String.Empty;
            if (ServerInternalClient == null)
            {
                return null;
            }

            List<ReferenceDescription> references = new List<ReferenceDescription>();
            RequestContext requestContext = new RequestContext(OpcServer, new RequestHeader(), ServiceType.Browse);

            try
            {
                NodeId nodeId = NodeId.Parse(elementNodeId);
                ViewHandle viewHandle;
                // An empty ViewDescription selects the default view, so the browse is not limited
                // to a view.
                OpcNode.GetViewHandle(requestContext, new ViewDescription(), out viewHandle);

                BrowseDescription browseDescription = new BrowseDescription
                {
                    BrowseDirection = BrowseDirection.Forward,
                    ReferenceTypeId = ReferenceTypeIds.HierarchicalReferences,
                    IncludeSubtypes = true,
                    NodeClassMask = 0,
                    ResultMask = 63,
                    NodeId = nodeId
                };

                // Converting the references also issues one Read per child to find its data type.
                references = ServerInternalClient.Browse(requestContext, viewHandle, browseDescription);
                return GetOPCTreeViewItemsFromReferenceDescriptions(references);
            }
            catch (Exception e)
            {
                error = e.Message;
                if (e.InnerException != null && !String.IsNullOrEmpty(e.InnerException.Message))
                {
                    error += ", " + e.InnerException.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads one attribute of one node through the internal client, with server timestamps. The
        /// DataValue is returned only when its status is Good. An empty result or a non-Good status
        /// gives null with a message naming the node, and an exception, such as a malformed node id
        /// string, gives null with the exception text.
        /// </summary>
        public DataValue ReadNodeId(String nodeIdString, uint attributeToRead, out String error)
        {
            error = String.Empty;
            try
            {
                NodeId nodeId = NodeId.Parse(nodeIdString);


                RequestContext requestContext = new RequestContext(OpcServer, new RequestHeader(), ServiceType.Read);

                List<ReadValueId> aReadValueIdCollection = new List<ReadValueId>
                {
                    new ReadValueId
                    {
                        NodeId = nodeId,
                        AttributeId = attributeToRead
                    }
                };

                List<DataValue> dataValues = ServerInternalClient.Read(requestContext, TimestampsToReturn.Server, aReadValueIdCollection);
                if (dataValues == null || dataValues.Count <= 0)
                {
                    error = "Failed to read node :: " + nodeIdString + " || Unknow issue";
                    return null;
                }

                DataValue dataValue = dataValues[0];
                if (dataValue.StatusCode != StatusCodes.Good)
                {
                    error = "Failed to read node '" + nodeIdString + "' :: " + dataValue.StatusCode.Message;
                    return null;
                }
                return dataValues[0];
            }
            catch (Exception e)
            {
                error = e.Message;
                if (e.InnerException != null && !String.IsNullOrEmpty(e.InnerException.Message))
                {
                    error += ", " + e.InnerException.Message;
                }
            }
            return null;
        }

        /// <summary>
        /// The new auto-trust flag applies to the next untrusted certificate, and an existing
        /// application is handed the settings and reloads its configuration. After Dispose the
        /// application is null, so only the fields change, and the next StartServer builds the
        /// application from this simulatorControl.
        /// </summary>
        public void SetSimulatorControl(SimulatorControl simulatorControl)
        {
            this.simulatorControl = simulatorControl;
            autoTrustClientCertificates = simulatorControl.AutoTrustClientCertificates;
            if (Application != null)
            {
                Application.SetSimulatorControl(simulatorControl);
                Application.LoadConfiguration(true, true);
            }
        }

        #region PROTECTED METHODS

        /// <summary>
        /// The requested NodeId is the node's FullName as a string id, and the browse name is its
        /// short Name, both in InstanceNamespaceIndex, so that index must be set first, as
        /// CreateObjectFolder does. For folder Line1 under Plant, the id is Plant, the separator,
        /// then Line1, while the browse name is just Line1.
        /// </summary>
        public static CreateObjectSettings NewObjectSettings(Node node)
        {
            CreateObjectSettings objectSettings = new CreateObjectSettings
            {
                ParentNodeId = node.ParentNodeId,
                ReferenceTypeId = node.ReferenceTypeId,
                RequestedNodeId = new NodeId(node.FullName, node.InstanceNamespaceIndex),
                BrowseName = new QualifiedName(node.Name, node.InstanceNamespaceIndex), //is the name
                TypeDefinitionId = ObjectTypeIds.FolderType //Setting the type of the new folder
            };

            return objectSettings;
        }

        /// <summary>
        /// Uses the same scheme for variables: FullName becomes the requested string NodeId, and
        /// Name becomes both the browse name and the display name. The node gets DataItemType as
        /// its type definition and the variable's DataTypeId as its data type. Two variables with
        /// the same FullName request the same NodeId.
        /// </summary>
        public static CreateVariableSettings NewVariableSettings(Variable variable)
        {
            CreateVariableSettings variableSettings = new CreateVariableSettings
            {
                ParentNodeId = variable.ParentNodeId,
                ReferenceTypeId = variable.ReferenceTypeId,
                RequestedNodeId = new NodeId(variable.FullName, variable.InstanceNamespaceIndex),
                BrowseName = new QualifiedName(variable.Name, variable.InstanceNamespaceIndex), //is the name
                DisplayName = new LocalizedText(variable.Name), //is the name

                ParentAsOwner = true,
                AccessLevel = 3,
                TypeDefinitionId = VariableTypeIds.DataItemType,
                ValueRank = -1,
                DataType = variable.DataTypeId

            };

            return variableSettings;
        }

        #endregion
        #region PRIVATE METHODS
        /// <summary>
        /// Creates only what is missing, so it can run both in the constructor and at every
        /// StartServer. The application gets its licence from the embedded resource, loads its
        /// configuration, has AutoCreateCertificate switched on and routes certificate events here.
        /// A ServerManager is made only when none exists.
        /// </summary>
        private void InitializeVariables()
        {
            if (Application == null)
            {
                Application = new OpcApplicationInstance(simulatorControl);
                ApplicationLicenseManager.AddProcessLicenses(Assembly.GetExecutingAssembly(), "Simulator.Resources.license.lic");
                Application.LoadConfiguration(true, true);
                Application.AutoCreateCertificate = true;
                Application.UntrustedCertificate += Application_UntrustedCertificate;
                Application.MissingApplicationCertificate += Application_MissingApplicationCertificate;

            }
            if (OpcServer == null)
            {
                OpcServer = new ServerManager();
            }
        }

        /// <summary>
        /// Converts browse results into tree rows and returns null for a null list. Every node that
        /// is not a Variable becomes a folder row. A row equal, by TreeGridObject's equality, to
        /// one already added is skipped.
        /// </summary>
        private List<TreeGridObject> GetOPCTreeViewItemsFromReferenceDescriptions(List<ReferenceDescription> references)
        {
            List<TreeGridObject> treeItemList = new List<TreeGridObject>();
            if (references == null)
            {
                return null;
            }


            // Any exception propagates to GetChildrenElements, which turns it into its error text.
            try
            {

                foreach (ReferenceDescription reference in references)
                {
                    string nodeId = reference.NodeId.ToString();
                    string name = reference.DisplayName.Text;
                    bool isFolder = reference.NodeClass != NodeClass.Variable;
                    // Serves as the fallback label when reading the Value attribute fails or
                    // yields no value. Otherwise the variant's built-in type is mapped, so an
                    // Int64 value shows as Long.
                    string dataType = TConvert.ToString(NodeClass.Object);
                    
                    String error;
                    DataValue dataValue = ReadNodeId(TConvert.ToString(reference.NodeId), Attributes.Value, out error);
                    if (dataValue != null)
                    {
                        if (dataValue.Value != null)
                        {
                            dataType = ConvertOpcBuiltInTypeToUserFriendlyType(dataValue.WrappedValue.DataType);
                        }
                    }

                    TreeGridObject treeGridObject = new TreeGridObject(name, dataType, DateTime.MinValue, null, isFolder, TConvert.ToString(reference.NodeId), null);
                    if (!treeItemList.Contains(treeGridObject))
                    {
                        treeItemList.Add(treeGridObject);
                    }
                }


                return treeItemList;
            }
            catch (Exception e)
            {

                throw;
            }
        }

        /// <summary>
        /// Tears down in roughly the reverse order of StartServer: the node manager is shut down
        /// and disposed first, then the server's handlers are removed before the server is stopped
        /// and disposed. Afterwards IsRunning is false, the application is dropped, and both lists
        /// are emptied without raising OnClientConnectionUpdate.
        /// </summary>
        private void DisposeConnection()
        {
            if (OpcNode != null)
            {
                OpcNode.Shutdown();
                OpcNode.Dispose();
                OpcNode = null;
            }

            if (OpcServer != null)
            {
                OpcServer.ServerStarted -= OpcServer_ServerStarted;
                OpcServer.ServerStopped -= OpcServer_ServerStopped;

                if (OpcServer.SessionManager != null)
                {
                    OpcServer.SessionManager.SessionActivated -= SessionManager_SessionActivated;
                    OpcServer.SessionManager.SessionCreated -= SessionManager_SessionCreated;
                    OpcServer.SessionManager.SessionClosing -= SessionManager_SessionClosing;
                    OpcServer.SessionManager.ImpersonateUser -= SessionManager_ImpersonateUser;
                }
                OpcServer.Stop();
                OpcServer.Dispose();
                OpcServer = null;
            }

            IsRunning = false;
            Application = null;
            ListOfVariables.Clear();
            ListOfClients.Clear();


        }

        /// <summary>
        /// Moves the parsed node into the simulator namespace before building settings, because
        /// NewObjectSettings reads InstanceNamespaceIndex. It then creates the folder with the
        /// server's default request context and writes the assigned NodeId back to the node. It
        /// throws when OpcNode is null.
        /// </summary>
        private ObjectNode CreateObjectFolder(Node node, bool shouldAddToRootFolder = false)
        {
            node.InstanceNamespaceIndex = OpcNode.SimulatorAttributesNamespaceIndex;
            CreateObjectSettings objectSettings = NewObjectSettings(node);


            // create the object.
            ObjectNode objectNode = OpcNode.CreateObject(OpcNode.Server.DefaultRequestContext, objectSettings);
            node.NodeId = objectNode.NodeId;

            return objectNode;

        }

        /// <summary>
        /// Follows the same steps as CreateObjectFolder: namespace first, then settings and
        /// creation, with the assigned NodeId copied back to the Variable.
        /// </summary>
        private VariableNode CreateVariableNode(Variable variable)
        {
            variable.InstanceNamespaceIndex = OpcNode.SimulatorAttributesNamespaceIndex;
            CreateVariableSettings variableSettings = NewVariableSettings(variable);

            VariableNode variableNode = OpcNode.CreateVariable(OpcNode.Server.DefaultRequestContext, variableSettings);
            variable.NodeId = variableNode.NodeId;

            // Registers the Variable as the node's configuration; OpcNode.Read and Write look for
            // a Variable in the node handle's UserData.
            OpcNode.SetVariableConfiguration(variableNode.NodeId, AttributesToSave.All, variable);
            // A Variable already listed, by Variable's equality, is not added again, so it is
            // simulated once per SimulateValues call.
            if (!ListOfVariables.Contains(variable))
            {
                ListOfVariables.Add(variable);
            }


            return variableNode;
        }

        /// <summary>
        /// Each Variable produces its own next value, and all of them draw from the same Random
        /// instance.
        /// </summary>
        private void RunSimulation()
        {
            foreach (var variable in ListOfVariables)
            {
                variable.SimulateNewValue(Random);
            }
        }

        /// <summary>
        /// Maps a variant's built-in type to the label shown in the tree. Boolean becomes Digital.
        /// The 8- to 32-bit integers and the abstract Integer and UInteger become Integer, the
        /// 64-bit integers become Long, and Float, Double and Number become Double. DateTime and
        /// Guid keep their names, and anything else, such as String, is shown as Text.
        /// </summary>
        private String ConvertOpcBuiltInTypeToUserFriendlyType(BuiltInType type)
        {
            switch (type)
            {
                case BuiltInType.Boolean:
                    {
                        return "Digital";
                    }
                case BuiltInType.SByte:
                case BuiltInType.Byte:
                case BuiltInType.Int16:
                case BuiltInType.UInt16:
                case BuiltInType.UInt32:
                case BuiltInType.Int32:
                case BuiltInType.Integer:
                case BuiltInType.UInteger:
                    {
                        return "Integer";
                    }
                case BuiltInType.Int64:
                case BuiltInType.UInt64:
                    {
                        return "Long";
                    }
                case BuiltInType.Float:
                case BuiltInType.Double:
                case BuiltInType.Number:
                    {
                        return "Double";
                    }
                case BuiltInType.DateTime:
                    {
                        return "DateTime";
                    }
                case BuiltInType.Guid:
                    {
                        return "Guid";
                    }
                default:
                    {
                        return "Text";
                    }
            }
        }
        #endregion
        #region SIMULATION SERVER CALLBACK METHODS

        private void Application_UntrustedCertificate(object sender, UntrustedCertificateEventArgs e)
        {
            // A certificate that arrives on a server thread is handled on the UI thread, which
            // shows the dialog.
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                // Invoke is synchronous, so the server thread waits until the UI thread has set
                // Accept and Persist on the same event args.
                Dispatcher.Invoke(() =>
                {
                    Application_UntrustedCertificate(sender, e);
                });
                return;
            }


            // With auto-trust on, the certificate is accepted and marked to persist without any
            // prompt.
            if (autoTrustClientCertificates)
            {
                e.Accept = true;
                e.Persist = true;
                return;
            }


            // Confirming the dialog accepts the certificate. Only the TrustAndSaveToList action
            // also persists it and adds it to the trusted store, and any other dialog result
            // rejects it.
            NewClientCertificateInfoPage newClientCertificateInfoPage = new NewClientCertificateInfoPage(e.Certificate);
            if (newClientCertificateInfoPage.ShowDialog() == true)
            {
                e.Accept = true;

                if (newClientCertificateInfoPage.Action == NewClientCertificateInfoPage.CertificateAction.TrustAndSaveToList)
                {
                    e.Persist = true;
                    e.TrustedStore.Add(e.Certificate, true, false);
                }
            }
            else
            {
                e.Accept = false;
            }


            return;
        }

        private void Application_MissingApplicationCertificate(object sender, CreateCertificateEventArgs e)
        {

        }




        private void SessionManager_ImpersonateUser(Session session, ImpersonateEventArgs args)
        {

        }
        /// <summary>
        /// Stamps the closing session's entry, matched by session name and read under the session's
        /// DiagnosticsLock, with the current local time as a G-formatted string; the entry stays in
        /// ListOfClients. A session without an entry changes nothing but still raises
        /// OnClientConnectionUpdate.
        /// </summary>
        private void SessionManager_SessionClosing(Session session, SessionEventReason reason)
        {

            string sessionName;
            lock (session.DiagnosticsLock)
            {
                SessionDiagnosticsObjectModel diagnostics = session.SessionDiagnostics;
                sessionName = diagnostics.SessionDiagnostics.SessionName;
                var connectionInfo = ListOfClients.Find(c => c.Name == sessionName);
                DateTime disconnectDateTime = DateTime.Now;
                disconnectDateTime = disconnectDateTime.ToLocalTime();

                if (connectionInfo != null)
                {
                    connectionInfo.DisconnectedAtTime = disconnectDateTime.ToString("G");
                }
            }
            RaiseEventOnClientConnectionUpdate(ListOfClients);
        }

        private void SessionManager_SessionCreated(Session session, SessionEventReason reason)
        {

        }

        /// <summary>
        /// Records the client connection time, read under the session's DiagnosticsLock, converted
        /// to local time and G-formatted. An entry with the same name is removed before the new one
        /// is appended. A reactivated session therefore appears once, at the end, with a fresh
        /// connect time and an empty DisconnectedAtTime.
        /// </summary>
        private void SessionManager_SessionActivated(Session session, SessionEventReason reason)
        {
            string sessionName;
            string connectionDateTime = "";
            lock (session.DiagnosticsLock)
            {
                SessionDiagnosticsObjectModel diagnostics = session.SessionDiagnostics;
                sessionName = diagnostics.SessionDiagnostics.SessionName;
                DateTime connectDateTime = diagnostics.SessionDiagnostics.ClientConnectionTime;
                connectDateTime = connectDateTime.ToLocalTime();
                connectionDateTime = connectDateTime.ToString("G");
            }

            var connectionInfo = new OpcClientConnectionInfo() { Name = sessionName, ConnectedAtTime = connectionDateTime, DisconnectedAtTime = "" };
            // The find, remove and append run as one step under a lock on the list.
            lock (ListOfClients)
            {
                int index = ListOfClients.FindIndex(c => c.Name == sessionName);
                if (index > -1)
                {
                    ListOfClients.RemoveAt(index);
                }

                ListOfClients.Add(connectionInfo);
            }
            RaiseEventOnClientConnectionUpdate(ListOfClients);
        }

        private void OpcServer_ServerStopped(object sender, EventArgs e)
        {

        }

        private void OpcServer_ServerStarted(object sender, EventArgs e)
        {

        }

        #endregion
    }

    /// <summary>
    /// Times are stored as preformatted strings; an empty DisconnectedAtTime marks a session whose
    /// activation was recorded and which has not closed since.
    /// </summary>
    public class OpcClientConnectionInfo
    {
        public string Name { get; set; }
        public string ConnectedAtTime { get; set; }
        public string DisconnectedAtTime { get; set; }
    }
}
