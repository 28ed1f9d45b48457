/*
 * Main window that acts as its own binding source. Its setters write each change through to the
 * SimulatorControl, security settings and node tree of a Simulator configuration loaded from the
 * file. Starting the server pushes that configuration into ConnectionInfo, saves it, builds
 * folders and variables in the server from the node tree, and starts a BackgroundWorker. About
 * once a second the worker simulates values and reads the current values of variables under
 * expanded tree rows. Expanding a row fetches its children from the server and collapsing removes
 * them from the read list. Stopping and application exit both go through Dispose, which cancels
 * the worker, disposes the connection and resets the tree.
 */
using OPCUASimulator.Classes;
using OPCUASimulator.Classes.TreeGrid;
using OPCUASimulator.Classes.XmlParser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using T.Library;
using UnifiedAutomation.UaBase;

namespace OPCUASimulator
{
  /// <summary>
  /// Interaction logic for MainWindow.xaml
  /// </summary>
  public partial class MainWindow : Window, INotifyPropertyChanged
  {
    public static readonly string OPCUA_SEPARATOR = ".";
    /// <summary>
    /// Label of the single top row that ReinitializeTreeGrid creates; its children are fetched from
    /// the server on expand.
    /// </summary>
    private const string ROOT = "Root";

    /// <summary>
    /// These are expanded tree nodes whose variable children the worker reads every second. Nodes
    /// are added on expand and removed on collapse. The worker thread copies this list while the
    /// UI thread changes it, both under a lock on the list.
    /// </summary>
    List<TreeGridObject> parentsWithAttributesToRequestRead = new List<TreeGridObject>();

    /// <summary>
    /// Set when a start is requested while the previous worker is still finishing.
    /// Worker_RunWorkerCompleted clears it and retries the start once.
    /// </summary>
    private bool shouldReconect;
    /// <summary>
    /// Path of the file that is loaded again after the structure editor saves.
    /// </summary>
    private string customConfigFile;
    private ConnectionInfo connectionInfo;
    /// <summary>
    /// The window's own Simulator, loaded separately from the object App built. It is saved on
    /// start, on exit and after editing, and setters only write to it when it and its
    /// SimulatorControl are present.
    /// </summary>
    private Simulator simulatorConfiguration;
    private TreeGridViewModel treeGridViewModel;

    private ObservableCollection<OpcClientConnectionInfo> clientConnectionInfos = new ObservableCollection<OpcClientConnectionInfo>();
    /// <summary>
    /// The collection is replaced as a whole rather than edited, so a client update raises a single
    /// change notification.
    /// </summary>
    public ObservableCollection<OpcClientConnectionInfo> ClientConnectionInfos
    {
      get { return clientConnectionInfos; }
      set
      {
        if (clientConnectionInfos == value)
        {
          return;
        }
        clientConnectionInfos = value;
        NotifyPropertyChanged("ClientConnectionInfos");
      }
    }

    private string statusMessage = string.Empty;
    public string StatusMessage
    {
      get { return statusMessage; }
      set
      {
        if (statusMessage == value)
        {
          return;
        }
        statusMessage = value;
        NotifyPropertyChanged("StatusMessage");
      }
    }

    private string serverUrl = string.Empty;
    public string ServerUrl
    {
      get { return serverUrl; }
      set
      {
        if (serverUrl == value)
        {
          return;
        }
        serverUrl = value;
        NotifyPropertyChanged("ServerUrl");
      }
    }

    private int serverPort = 4840;
    public int ServerPort
    {
      get { return serverPort; }
      set
      {
        if (serverPort == value)
        {
          return;
        }
        serverPort = value;
        string url = ServerUrl;
        int index = url.LastIndexOf(':');
        if (index >= 0)
        {
          url = url.Substring(0, index);
          url += string.Format(":{0}", serverPort);
          ServerUrl = url;
        }
        if (simulatorConfiguration != null && simulatorConfiguration.SimulatorControl != null)
        {
          simulatorConfiguration.SimulatorControl.ServerPort = serverPort;
        }
        NotifyPropertyChanged("ServerPort");
      }
    }

    private bool isServerRunning;
    public bool IsServerRunning
    {
      get { return isServerRunning; }
      set
      {
        if (isServerRunning == value)
        {
          return;
        }
        // The value passed in is ignored; the field takes the connection's actual IsRunning state.
        // Without a connection the setter does nothing.
        if (connectionInfo == null)
        {
          return;
        }
        // For example, assigning false while the field is true stores whatever connectionInfo
        // reports, which can be true again.
        isServerRunning = connectionInfo.IsRunning;

        NotifyPropertyChanged("IsServerRunning");
        // The two derived properties have no setters, so their notifications are raised here
        // whenever the running state changes.
        NotifyPropertyChanged("IsServerNotRunning");
        NotifyPropertyChanged("IsFieldEnabled");
      }
    }
    public bool IsServerNotRunning => !IsServerRunning;
    public bool IsFieldEnabled => IsServerNotRunning;

    private bool isMinimized = false;
    public bool IsMinimized
    {
      get { return isMinimized; }
      set
      {
        if (isMinimized == value)
        {
          return;
        }
        isMinimized = value;
        if (simulatorConfiguration != null && simulatorConfiguration.SimulatorControl != null)
        {
          simulatorConfiguration.SimulatorControl.Minimized = isMinimized;
        }
        NotifyPropertyChanged("IsMinimized");
      }
    }

    private bool autoStart = false;
    public bool AutoStart
    {
      get { return autoStart; }
      set
      {
        if (autoStart == value)
        {
          return;
        }
        autoStart = value;
        if (simulatorConfiguration != null && simulatorConfiguration.SimulatorControl != null)
        {
          simulatorConfiguration.SimulatorControl.AutoStart = autoStart;
        }
        NotifyPropertyChanged("AutoStart");
      }
    }

    private bool autoTrustClientCertificates = false;
    public bool AutoTrustClientCertificates
    {
      get { return autoTrustClientCertificates; }
      set
      {
        if (autoTrustClientCertificates == value)
        {
          return;
        }
        autoTrustClientCertificates = value;
        if (simulatorConfiguration != null && simulatorConfiguration.SimulatorControl != null)
        {
          simulatorConfiguration.SimulatorControl.AutoTrustClientCertificates = autoTrustClientCertificates;
        }
        NotifyPropertyChanged("AutoTrustClientCertificates");
      }
    }

    /// <summary>
    /// Starts as true so that, when there is no configuration, the server offers the "None"
    /// security policy.
    /// </summary>
    private bool noneSecurity = true;
    public bool NoneSecurity
    {
      get { return noneSecurity; }
      set
      {
        if (noneSecurity == value)
        {
          return;
        }
        noneSecurity = value;
        if (simulatorConfiguration != null && simulatorConfiguration.SimulatorControl != null && simulatorConfiguration.SimulatorControl.SecuritySettings != null)
        {
          simulatorConfiguration.SimulatorControl.SecuritySettings.None = noneSecurity;
        }
        NotifyPropertyChanged("NoneSecurity");
      }
    }


    private bool basic256Security;
    public bool Basic256Security
    {
      get { return basic256Security; }
      set
      {
        if (basic256Security == value)
        {
          return;
        }
        basic256Security = value;
        if (simulatorConfiguration != null && simulatorConfiguration.SimulatorControl != null && simulatorConfiguration.SimulatorControl.SecuritySettings != null)
        {
          simulatorConfiguration.SimulatorControl.SecuritySettings.Basic256 = basic256Security;
        }
        NotifyPropertyChanged("Basic256Security");
      }
    }

    private bool basic128Rsa15Security;
    public bool Basic128Rsa15Security
    {
      get { return basic128Rsa15Security; }
      set
      {
        if (basic128Rsa15Security == value)
        {
          return;
        }
        basic128Rsa15Security = value;
        if (simulatorConfiguration != null && simulatorConfiguration.SimulatorControl != null && simulatorConfiguration.SimulatorControl.SecuritySettings != null)
        {
          simulatorConfiguration.SimulatorControl.SecuritySettings.Basic128Rsa15 = basic128Rsa15Security;
        }
        NotifyPropertyChanged("Basic128Rsa15Security");
      }
    }

    private bool basic256Sha256Security;
    public bool Basic256Sha256Security
    {
      get { return basic256Sha256Security; }
      set
      {
        if (basic256Sha256Security == value)
        {
          return;
        }
        basic256Sha256Security = value;
        if (simulatorConfiguration != null && simulatorConfiguration.SimulatorControl != null && simulatorConfiguration.SimulatorControl.SecuritySettings != null)
        {
          simulatorConfiguration.SimulatorControl.SecuritySettings.Basic256Sha256 = basic256Sha256Security;
        }
        NotifyPropertyChanged("Basic256Sha256Security");
      }
    }

    private string mainNodeName = string.Empty;
    public string MainNodeName
    {
      get { return mainNodeName; }
      set
      {
        if (mainNodeName == value)
        {
          return;
        }
        mainNodeName = value;
        // Renames only the first top-level node of the data structure.
        if (simulatorConfiguration != null && simulatorConfiguration.DataStructure != null && simulatorConfiguration.DataStructure.Nodes != null && simulatorConfiguration.DataStructure.Nodes.Count > 0)
        {
          simulatorConfiguration.DataStructure.Nodes[0].Name = mainNodeName;
        }
        NotifyPropertyChanged("MainNodeName");
      }
    }


    /// <summary>
    /// Display value only; unlike the other settings it is not written to the configuration.
    /// </summary>
    private int numberOfAreas;
    public int NumberOfAreas
    {
      get { return numberOfAreas; }
      set
      {
        if (numberOfAreas == value)
        {
          return;
        }
        numberOfAreas = value;
        NotifyPropertyChanged("NumberOfAreas");
      }
    }



    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Does nothing without subscribers. The names passed in must match the property names for
    /// bindings to refresh.
    /// </summary>
    protected void NotifyPropertyChanged(string propertyName)
    {
      if (this.PropertyChanged == null)
      {
        return;
      }
      this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public MainWindow(string configurationFile, SimulatorControl simulatorControl)
    {
      InitializeComponent();
      // The window binds to its own properties, while the tree grid binds to a separate
      // TreeGridViewModel.
      this.DataContext = this;
      treeGridViewModel = new TreeGridViewModel();
      this.treeGrid.DataContext = treeGridViewModel;
      // simulatorConfiguration is still null here, so these setters only fill the fields and the
      // write-through to the configuration is skipped.
      this.ServerPort = simulatorControl == null ? 4840 : simulatorControl.ServerPort;
      this.AutoStart = simulatorControl != null && simulatorControl.AutoStart;
      this.IsMinimized = simulatorControl != null && simulatorControl.Minimized;
      this.AutoTrustClientCertificates = simulatorControl != null && simulatorControl.AutoTrustClientCertificates;
      this.NoneSecurity = simulatorControl == null || simulatorControl.SecuritySettings == null || simulatorControl.SecuritySettings.None;
      this.Basic256Security = simulatorControl != null && simulatorControl.SecuritySettings != null && simulatorControl.SecuritySettings.Basic256;
      this.Basic128Rsa15Security = simulatorControl != null && simulatorControl.SecuritySettings != null && simulatorControl.SecuritySettings.Basic128Rsa15;
      this.Basic256Sha256Security = simulatorControl != null && simulatorControl.SecuritySettings != null && simulatorControl.SecuritySettings.Basic256Sha256;
      customConfigFile = configurationFile;
      // Loads the file again rather than reusing App's object, so the window's configuration is a
      // separate instance.
      this.simulatorConfiguration = Simulator.CreateSimulatorClassFromConfigurationFile(configurationFile);
      // Uses "OPCServerObjects" when there is no configuration or it has no top-level node.
      this.MainNodeName = simulatorConfiguration == null || simulatorConfiguration.DataStructure.Nodes == null || simulatorConfiguration.DataStructure.Nodes.Count < 1 ? "OPCServerObjects" : simulatorConfiguration.DataStructure.Nodes[0].Name;
      this.NumberOfAreas = simulatorConfiguration == null || simulatorConfiguration.DataStructure.Nodes == null || simulatorConfiguration.DataStructure.Nodes.Count < 1 || simulatorConfiguration.DataStructure.Nodes[0].Nodes == null ? 0 : simulatorConfiguration.DataStructure.Nodes[0].Nodes.Count;
      // Created once here. Progress reporting and cancellation are turned on because the stop path
      // cancels the worker and the read loop reports each pass.
      this._worker = new BackgroundWorker();
      this._worker.DoWork += Worker_DoWork;
      this._worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
      this._worker.ProgressChanged += Worker_ProgressChanged;
      this._worker.WorkerReportsProgress = true;
      this._worker.WorkerSupportsCancellation = true;
      // Without a configuration the connection takes the settings the window was given, else its
      // defaults.
      this.connectionInfo = new ConnectionInfo(this.Dispatcher, simulatorConfiguration != null ? simulatorConfiguration.SimulatorControl : simulatorControl ?? new SimulatorControl { ServerPort = ServerPort, SecuritySettings = new SecuritySettings { None = NoneSecurity } });
      // Taken from the connection, so later ServerPort changes rewrite its port part.
      this.ServerUrl = this.connectionInfo.GetOPCServerUrl();
      if (IsMinimized)
      {
        this.WindowState = WindowState.Minimized;
      }
      this.Loaded += MainWindow_Loaded;
      Application.Current.Exit += Current_Exit;
    }

    private void Current_Exit(object sender, ExitEventArgs e)
    {
      // On exit, the configuration is saved with the current minimized state and then everything
      // is torn down through Dispose.
      simulatorConfiguration?.SaveXmlConfigurationFile(IsMinimized, out var ignoreString);
      Dispose();
    }

    private void MainWindow_Loaded(object sender, RoutedEventArgs e)
    {
      ReinitializeTreeGrid();
      if (AutoStart)
      {
        // AutoStart calls the start handler directly with null arguments, once the tree has been
        // reset to its root row.
        Btn_StartServer_Click(null, null);
      }
    }

    private void ConnectionInfo_OnClientConnectionUpdate(List<OpcClientConnectionInfo> clients)
    {
      // Marshalled to the UI thread with BeginInvoke, and the list is copied into a new collection
      // before it is bound.
      this.Dispatcher.BeginInvoke(new Action(() =>
      {
        this.ClientConnectionInfos = new ObservableCollection<OpcClientConnectionInfo>(clients);
      }));
    }

    private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e) {
      if(connectionInfo != null)
      {
        bool isServerRunning = connectionInfo.IsRunning;
      }
    }

    private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
    {
      // Cancelled is true when the loop ends by cancellation or by the running check, because
      // DoWork sets e.Cancel at its end. The early return for a missing connection skips that, so
      // no restart follows in that case.
      if (e.Cancelled && shouldReconect)
      {
        shouldReconect = false;
        Btn_StartServer_Click(null, null);
      }
    }

    BackgroundWorker _worker;

    private void Worker_DoWork(object sender, DoWorkEventArgs e)
    {
      BackgroundWorker worker = (BackgroundWorker)sender;
      // Each pass sleeps one second, simulates values, then reads the Value attribute of every
      // variable child of the listed parents and updates the row's text and timestamp.
      while (!worker.CancellationPending)
      {
        Thread.Sleep(1000);
        if(connectionInfo == null)
        {
          return;
        }
        connectionInfo.SimulateValues();
        List<TreeGridObject> localList;
        lock (parentsWithAttributesToRequestRead)
        {
          // The list is copied under the lock so the UI thread can add or remove parents while the
          // reads run without the lock held.
          localList = parentsWithAttributesToRequestRead.ToList();
        }
        if (localList.Count >= 1)
        {
          var variableChildren = new List<TreeGridObject>();
          foreach (var parentNode in localList)
          {
            var childVarList = parentNode.Children.Where(x => x.IsBranch == false).ToList();
            if (childVarList != null && childVarList.Count > 0)
            {
              variableChildren.AddRange(childVarList);
            }
          }

          // If the server has stopped, the loop ends and reports the stop as cancelled like a
          // cancel does, so a start that waited for the worker runs in RunWorkerCompleted.
          if (!connectionInfo.IsRunning)
          {
            break;
          }
          foreach (var child in variableChildren)
          {
            // A read that returns null, or a null value, leaves the row showing its previous
            // value.
            var dataValue = connectionInfo.ReadNodeId(child.NodeId, Attributes.Value, out var error);
            {
              if (dataValue != null && dataValue.Value != null)
              {
                child.ObjValue = TConvert.ToString(dataValue.WrappedValue.Value);
                if (dataValue.WrappedValue.DataType == BuiltInType.Double)
                {
                  double dblValue = TConvert.ToDouble(dataValue.WrappedValue.Value);
                  // Doubles are shown rounded to two places, e.g. 3.14159 becomes "3.14".
                  child.ObjValue = TConvert.ToString(Math.Round(dblValue, 2));
                }
                child.Timestamp = dataValue.ServerTimestamp;
              }
            }
          }
          // Progress is reported once for each pass that had at least one listed parent.
          _worker.ReportProgress(0);
        }
      }
      e.Cancel = true;
    }

    private void Btn_StartServer_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        StatusMessage = "Starting Server...";
        // While the worker of the last run is still finishing, the start waits for it to complete.
        if (_worker.IsBusy)
        {
          shouldReconect = true;
          return;
        }
        // If all four policies are off, the user is warned and None is switched on, which also
        // writes through to SecuritySettings.
        if(NoneSecurity == false && Basic256Security == false && Basic128Rsa15Security == false && Basic256Sha256Security == false)
        {
          MessageBox.Show("No security policy selected. Server will run with 'None' security.", "Info", MessageBoxButton.OK, MessageBoxImage.Warning);
          NoneSecurity = true;
        }
        
        // The current window settings are pushed into the connection before StartServer, so the
        // server starts with them.
        connectionInfo.SetSimulatorControl(simulatorConfiguration.SimulatorControl);
        if (!connectionInfo.StartServer(out var error))
        {
          StatusMessage = "Error Starting Server :: " + error;
          return;
        }


        if (connectionInfo != null && simulatorConfiguration != null)
        {
          simulatorConfiguration.SaveXmlConfigurationFile(out var otherMessage);
          CreateFoldersInServer();
          _worker.RunWorkerAsync();
          IsServerRunning = connectionInfo.IsRunning;
          StatusMessage = string.Format("Server Status : Running || Total Number of Tags: {0}", simulatorConfiguration.GetTotalNumberOfVariablesInServer());
          // Removing the handler before adding it keeps repeated starts from attaching it twice.
          connectionInfo.OnClientConnectionUpdate -= ConnectionInfo_OnClientConnectionUpdate;
          connectionInfo.OnClientConnectionUpdate += ConnectionInfo_OnClientConnectionUpdate;
        }
        // Resets the tree to its root row, so rows are browsed again from the running server.
        ReinitializeTreeGrid();
      }
      catch (System.Exception ex)
      {
        // Only the status text reports the failure; nothing done before the exception is undone.
        StatusMessage = "Connection Error: " + ex.Message;
        return;
      }
    }

    private void Btn_StopServer_Click(object sender, RoutedEventArgs e)
    {
      StatusMessage = "Stopping Server...";
      // Uses the same teardown as application exit, but without saving the configuration.
      Dispose();
      StatusMessage = "Server Stopped";
    }

    private void Button_OpenEditStructure_Click(object sender, RoutedEventArgs e)
    {
      if (simulatorConfiguration == null)
      {
        return;
      }
      // Only the first top-level node is edited. On OK the node list is replaced by a list holding
      // just the edited node.
      var dlg = new DlgEditXmlDataStructure(simulatorConfiguration.DataStructure.Nodes[0]);
      if (dlg.ShowDialog() == true)
      {
        this.NumberOfAreas = dlg.NumberOfAreas;
        simulatorConfiguration.DataStructure.Nodes = new List<Node>() { dlg.GetEditedDataStructureNode() };
        // Loaded again from the saved file, so added and renamed nodes get their full names.
        if (simulatorConfiguration.SaveXmlConfigurationFile(out var error))
        {
          simulatorConfiguration = Simulator.CreateSimulatorClassFromConfigurationFile(customConfigFile);
        }
      }
    }

    private void Dispose()
    {
      // CancelAsync only requests a stop; the loop sees it after finishing its current pass. The
      // worker can therefore still be busy when Start is clicked, which Btn_StartServer_Click
      // checks for.
      _worker.CancelAsync();
      _worker.Dispose();
      if (connectionInfo != null)
      {
        connectionInfo.Dispose();
      }
      ClientConnectionInfos = new ObservableCollection<OpcClientConnectionInfo>();
      // After the connection is disposed, the setter takes the connection's own running state.
      IsServerRunning = false;
      ReinitializeTreeGrid();
    }

    /// <summary>
    /// Builds the server address space from the configuration: each top-level node is placed under
    /// the standard Objects folder and then created recursively.
    /// </summary>
    private void CreateFoldersInServer()
    {
      if (simulatorConfiguration == null )
      {
        return;
      }
      if(simulatorConfiguration.DataStructure.Nodes == null)
      {
        return;
      }

      foreach (var node in simulatorConfiguration.DataStructure.Nodes)
      {
        node.ParentNodeId = UnifiedAutomation.UaBase.ObjectIds.ObjectsFolder;
        CreateFoldersInServer(node);
      }
    }
    /// <summary>
    /// Depth-first: the folder is created before its child folders and its variables. Each child's
    /// ParentNodeId is set from this node's NodeId before the child is created. The results of
    /// CreateFolder and CreateVariable are discarded.
    /// </summary>
    private void CreateFoldersInServer(Node parent)
    {
      if (parent == null)
      {
        return;
      }
      _ = connectionInfo.CreateFolder(parent, out var statusMessage, true);
      if (parent.HaveChildNodes)
      {
        foreach (var node in parent.Nodes)
        {
          node.ParentNodeId = parent.NodeId;
          CreateFoldersInServer(node);
        }
      }
      if (parent.HaveVariables)
      {
        foreach (var variable in parent.Variables)
        {
          variable.ParentNodeId = parent.NodeId;
          _ = connectionInfo.CreateVariable(variable, out var msg);
        }
      }
    }

    private void ReinitializeTreeGrid()
    {
      treeGridViewModel.TreeGridObjects.Clear();
      // The root row is a branch whose node id is the Objects folder id as text.
      TreeGridObject root = new TreeGridObject(ROOT, null, DateTime.MinValue, null, true, TConvert.ToString(ObjectIds.ObjectsFolder), null);
      treeGridViewModel.TreeGridObjects.Add(root);
      // Column widths are recalculated because the rows were replaced.
      this.treeGrid.TreeGridColumnSizer.ResetAutoCalculationforAllColumns();
      this.treeGrid.TreeGridColumnSizer.Refresh();
    }

    private void TreeGrid_NodeExpanded(object sender, Syncfusion.UI.Xaml.TreeGrid.NodeExpandedEventArgs e)
    {
      var node = e.Node;
      if (node == null)
      {
        return;
      }

      var data = node.Item as TreeGridObject;
      if (data == null)
      {
        return;
      }

      if (connectionInfo == null)
      {
        return;
      }
      // Children are only fetched while the server runs; the running state is refreshed first.
      IsServerRunning = connectionInfo.IsRunning;
      if (IsServerNotRunning)
      {
        return;
      }
      string nodeId = data.NodeId;
      var children = connectionInfo.GetChildrenElements(nodeId, out _);

      if (children == null || children.Count <= 0)
      {
        return;
      }
      bool hasAtLeastOneVariable = false;
      foreach (var child in children)
      {
        if (child.IsBranch == false)
        {
          hasAtLeastOneVariable = true;
          break;
        }
      }
      // A parent is added only if at least one child is a variable, and only once, so each parent
      // is read once per worker pass.
      if (hasAtLeastOneVariable && !parentsWithAttributesToRequestRead.Contains(data))
      {
        lock (parentsWithAttributesToRequestRead)
        {
          parentsWithAttributesToRequestRead.Add(data);
        }
      }
      // The Parent link lets ParseChildNodes find the read-list entry to remove on collapse.
      children.ForEach(child => child.Parent = data);
      data.Children = new ObservableCollection<TreeGridObject>(children);
    }

    private void TreeGrid_NodeCollapsed(object sender, Syncfusion.UI.Xaml.TreeGrid.NodeCollapsedEventArgs e)
    {
      var node = e.Node;
      if (node == null)
      {
        return;
      }
      if (!(node.Item is TreeGridObject data))
      {
        return;
      }
      var childNodes = node.ChildNodes;
      ParseChildNodes(childNodes);
    }

    /// <summary>
    /// Walks the collapsed rows recursively. For each leaf it removes that leaf's parent from the
    /// read list. For example, collapsing Area1 with Var1 and Var2 removes Area1 on Var1, and Var2
    /// then finds nothing to remove.
    /// </summary>
    private void ParseChildNodes(Syncfusion.UI.Xaml.TreeGrid.TreeNodes childNodes)
    {
      foreach (var node in childNodes)
      {
        var data = node.Item as TreeGridObject;
        if (data != null)
        {
          if (node.HasChildNodes)
          {
            ParseChildNodes(node.ChildNodes);
          }else if (parentsWithAttributesToRequestRead.Contains(data.Parent))
          {
            lock (parentsWithAttributesToRequestRead)
            {
              parentsWithAttributesToRequestRead.Remove(data.Parent);
            }
          }
        }
      }
    }
  }
}
