/*
 * Edits a node tree of areas, each holding devices, each holding variables, through three bound
 * lists and their selected indices. It works on the result of Clone and hands that tree back
 * through GetEditedDataStructureNode. Selection setters cascade: choosing an area reloads its
 * devices and selects the first one, which in turn reloads that device's variables. The devices
 * and variables setters copy each new list back into the tree at the current indices, so every
 * edit lands in the working copy at once. Handlers never change a bound collection in place; they
 * build a new one, so the setter runs and its write-back happens.
 */
using OPCUASimulator.Classes.XmlParser;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace OPCUASimulator
{
    public partial class DlgEditXmlDataStructure : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The working tree, whose Nodes list holds the areas. It is null when the dialog is built
        /// with null, until OK creates one. The area handlers replace its Nodes together with
        /// AreasItemSource, so both hold the areas in the same order.
        /// </summary>
        private Node dataStructureNode;

        public Simulator Simulator
        {
            get;
            private set;
        }

        #region Properties

        private ObservableCollection<Node> areasItemSource;
        /// <summary>
        /// The setter acts only when a different collection is assigned, so handlers rebuild the
        /// collection rather than edit it. It also raises NumberOfAreas, because that count is read
        /// from this collection. Unlike the devices and variables setters, it does not write back;
        /// each caller assigns dataStructureNode.Nodes itself.
        /// </summary>
        public ObservableCollection<Node> AreasItemSource
        {
            get {return areasItemSource;}
            set
            {
                if(areasItemSource == value)
                {
                    return;
                }
                areasItemSource = value;
                NotifyPropertyChanged("AreasItemSource");
                NotifyPropertyChanged("NumberOfAreas");
            }
        }

        private ObservableCollection<Node> devicesItemSource;
        public ObservableCollection<Node> DevicesItemSource
        {
            get { return devicesItemSource; }
            set
            {
                // Reference comparison, so assigning the same collection again skips the
                // write-back.
                if (devicesItemSource == value)
                    return;
                devicesItemSource = value;
                if(dataStructureNode != null && devicesItemSource != null && AreasSelectedIndex >= 0)
                {
                    // Each new devices list is written through to the area at the current index, so
                    // the working copy follows every add, remove or rename. When an area is
                    // selected, AreasSelectedIndex already holds the new area by the time this runs.
                    dataStructureNode.Nodes[AreasSelectedIndex].Nodes = devicesItemSource.ToList();
                }
                NotifyPropertyChanged("DevicesItemSource");
            }
        }

        private ObservableCollection<Variable> variablesItemSource;
        /// <summary>
        /// Writes to the device at the current area and device indices. When DevicesSelectedIndex
        /// loads a device, both indices already point at that device, so the list it was read from
        /// is stored back unchanged. Assigning null writes nothing.
        /// </summary>
        public ObservableCollection<Variable> VariablesItemSource
        {
            get { return variablesItemSource; }
            set
            {
                if (variablesItemSource == value)
                    return;
                variablesItemSource = value;
                if(dataStructureNode != null && variablesItemSource != null)
                {
                    dataStructureNode.Nodes[AreasSelectedIndex].Nodes[DevicesSelectedIndex].Variables = variablesItemSource.ToList();
                }
                NotifyPropertyChanged("VariablesItemSource");
            }
        }

        private int areasSelectedIndex;
        public int AreasSelectedIndex
        {
            get { return areasSelectedIndex; }
            set
            {
                if (areasSelectedIndex == value)
                    return;

                areasSelectedIndex = value;
                // The device selection is cleared first, which clears the variables, so the first
                // device of the new area loads even when the device index was already 0.
                DevicesSelectedIndex = -1;
                // The area is read from the bound collection but written through
                // dataStructureNode.Nodes; this works because both hold the same areas in the same
                // order.
                if (dataStructureNode != null && areasItemSource != null && areasSelectedIndex >= 0)
                {
                     var area = areasItemSource[areasSelectedIndex];
                    // An area whose device list is null shows an empty list, and the
                    // DevicesItemSource setter stores that empty list back on the area.
                    DevicesItemSource = new ObservableCollection<Node>(area.Nodes ?? new List<Node>());
                    if(DevicesItemSource.Count > 0)
                        DevicesSelectedIndex = 0;
                }
                else
                {
                    DevicesItemSource = null;
                }
                NotifyPropertyChanged("AreasSelectedIndex");
            }
        }

        private int devicesLastSelectedIndex;
        private int devicesSelectedIndex;
        public int DevicesSelectedIndex
        {
            get { return devicesSelectedIndex; }
            set
            {
                if (devicesSelectedIndex == value)
                    return;
                devicesLastSelectedIndex = devicesSelectedIndex;
                devicesSelectedIndex = value;
                // For example, after DevicesSelectedIndex goes from -1 to 2, the third device's
                // variables are copied into a new collection and the first variable is selected.
                if (dataStructureNode != null && DevicesItemSource != null && devicesSelectedIndex >= 0)
                {
                     var device = DevicesItemSource[devicesSelectedIndex];
                    VariablesItemSource = new ObservableCollection<Variable>(device.Variables ?? new List<Variable>());
                    if(VariablesItemSource.Count  > 0)
                        VariableSelectedIndex = 0;
                }
                else
                {
                    // With no device selected there are no variables to show.
                    VariablesItemSource = null;
                    VariableSelectedIndex = -1;
                }
                NotifyPropertyChanged("DevicesSelectedIndex");
            }
        }

        private int variableSelectedIndex;
        public int VariableSelectedIndex
        {
            get { return variableSelectedIndex; }
            set
            {
                if (variableSelectedIndex == value)
                    return;
                variableSelectedIndex = value;
                NotifyPropertyChanged("VariableSelectedIndex");
            }
        }
        
        private int numberOfAreas;
        /// <summary>
        /// The getter derives the count from the bound collection; the backing field is written by
        /// the setter but never read here.
        /// </summary>
        public int NumberOfAreas
        {
            get
            {
                if(AreasItemSource == null)
                    return 0;

                return AreasItemSource.Count;
            }
            set
            {
                if (NumberOfAreas == value)
                    return;

                // Both flags are taken before the collection is replaced, because NumberOfAreas
                // reads the live count.
                var increased = value > NumberOfAreas;
                var decreased = value < NumberOfAreas;

                var list = AreasItemSource.ToList();
                if(increased)
                {
                    // Growing from 2 to 4 areas appends two default areas numbered 3 and 4.
                    var add = value - NumberOfAreas;
                    int number = NumberOfAreas + 1;
                    for (int i = 0; i < add; i++)
                    {
                        var area = Node.CreateDefaultAreaNode(number++);
                        list.Add(area);
                    }
                }
                if(decreased)
                {
                    var remove = NumberOfAreas - value;
                    var count = list.Count;
                    for (int i = 0; i < remove; i++)
                    {
                        // Always removes the current last entry, so shrinking from 4 to 1 drops
                        // the areas at indices 3, 2 and 1.
                        list.RemoveAt(count - 1);
                        count = list.Count;
                    }
                }

                // The bound collection and the tree get the same list, which keeps their order
                // matched for later indexing.
                AreasItemSource = new ObservableCollection<Node>(list);
                dataStructureNode.Nodes = list;
                // A selected area that was dropped gives way to the last one that is left.
                if (AreasSelectedIndex >= list.Count)
                    AreasSelectedIndex = list.Count - 1;
                numberOfAreas = value;
                NotifyPropertyChanged("NumberOfAreas");
            }
        }


        #endregion
        #region Constructors and Destructor

        public DlgEditXmlDataStructure(Node dataStructureNode)
        {
            InitializeComponent();
            DataContext = this;

            // Every edit is made on the object Clone returns, not on the argument.
            this.dataStructureNode = dataStructureNode == null ? null : dataStructureNode.Clone();

            if (this.dataStructureNode == null)
                return;
            if (this.dataStructureNode.Nodes == null)
                this.dataStructureNode.Nodes = new List<Node>();

            // From here on, the setters write back into this.dataStructureNode.
            AreasItemSource = new ObservableCollection<Node>(this.dataStructureNode.Nodes);
            if (AreasItemSource.Count < 1)
            {
                // The index field starts at 0, so setting -1 does run the setter, which clears the
                // devices and variables.
                AreasSelectedIndex = -1;
                return;
            }
            
            // The field already holds 0, so this setter returns at once without loading devices;
            // the steps below load them by hand.
            AreasSelectedIndex = 0;

            var area = this.dataStructureNode.Nodes[0];
            if (area.Nodes == null)
                area.Nodes = new List<Node>();
            // Because AreasSelectedIndex is 0, the setter stores this list back on the first area.
            DevicesItemSource = new ObservableCollection<Node>(area.Nodes);

            if (DevicesItemSource.Count < 1)
            {
                DevicesSelectedIndex = -1;
                return;
            }

            // Also a no-op for the same reason: the field starts at 0, so the first device's
            // variables are loaded below.
            DevicesSelectedIndex = 0;

            var device = DevicesItemSource[0];
            if (device.Variables == null)
                device.Variables = new List<Variable>();
            // The setter stores this list back on the first device of the first area.
            VariablesItemSource = new ObservableCollection<Variable>(device.Variables);
            if (VariablesItemSource.Count < 1)
                return;
            VariableSelectedIndex = 0;
        }


        /// <summary>
        /// Returns the working copy whatever DialogResult was. It is null only for a dialog built
        /// with null and closed without OK.
        /// </summary>
        public Node GetEditedDataStructureNode()
        {
            return dataStructureNode;
        }

        #endregion
        #region Delegates and control events
        private void Button_Add_New_Area_Click(object sender, RoutedEventArgs e)
        {
            // The new area is numbered one past the current count, so with three areas it gets 4.
            var area = Node.CreateDefaultAreaNode(AreasItemSource.Count + 1);
            #region adding Area at runtime to see if the observableCollection updates as it should
            var list = AreasItemSource.ToList();
            list.Add(area);
            AreasItemSource = new ObservableCollection<Node>(list);
            dataStructureNode.Nodes = list;
            // Selecting the new last area runs the cascade and shows its default devices.
            AreasSelectedIndex = AreasItemSource.Count - 1;
            #endregion
        }
        private void Button_Remove_Area_Click(object sender, RoutedEventArgs e)
        {
            var index = AreasSelectedIndex;
            if (index < 0)
                return;
            if (index >= AreasItemSource.Count)
                return;

            var list = AreasItemSource.ToList();
            // The area is removed from a copy, and then the bound collection and the tree both get
            // that copy.
            list.RemoveAt(index);
            AreasItemSource = new ObservableCollection<Node>(list);
            dataStructureNode.Nodes = list;
            // After removing the last entry the selection steps back one; removing the only entry
            // leaves the index at -1. The selection is cleared first, so the devices of the area
            // that moves up load even when the index stays the same.
            if (AreasItemSource.Count <= index)
                index--;
            AreasSelectedIndex = -1;
            AreasSelectedIndex = index;
        }
        /// <summary>
        /// Nothing is written to the tree here; the renamed area is the element both lists refer
        /// to.
        /// </summary>
        private void Button_Rename_Area_Click(object sender, RoutedEventArgs e)
        {
            var index = AreasSelectedIndex;
            if (index < 0)
                return;
            if (index >= AreasItemSource.Count)
                return;

            var area = AreasItemSource[index];
            var dlg = new DlgRenameObject(area.Name);
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                area.Name = dlg.NewName;
            }


            // ObservableCollection reports only added or removed items, not changed ones. A new
            // collection makes the bound list read every name again, whether or not the dialog was
            // confirmed.
            var list = AreasItemSource.ToList();
            AreasItemSource = new ObservableCollection<Node>(list);
        }

        private void Button_Add_New_Motor_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected area there is no device list to add to.
            if (DevicesItemSource == null)
                return;
            var device = Node.CreateDefaultMotorNode(DevicesItemSource.Count + 1);
            #region adding Device at runtime to see if the observableCollection updates as it should
            var list = DevicesItemSource.ToList();
            list.Add(device);
            // The setter stores the grown list on the selected area.
            DevicesItemSource = new ObservableCollection<Node>(list);
            // Selecting the new device loads its default variables.
            DevicesSelectedIndex = DevicesItemSource.Count - 1;
            #endregion
        }
        private void Button_Add_New_Controller_Click(object sender, RoutedEventArgs e)
        {
            if (DevicesItemSource == null)
                return;
            // Like the motor case, numbered one past the current device count of this area, so a
            // new controller and a new motor can share a number.
            var device = Node.CreateDefaultControllerNode(DevicesItemSource.Count + 1);
            #region adding Device at runtime to see if the observableCollection updates as it should
            var list = DevicesItemSource.ToList();
            list.Add(device);
            DevicesItemSource = new ObservableCollection<Node>(list);
            DevicesSelectedIndex = DevicesItemSource.Count - 1;
            #endregion
        }
        private void Button_Remove_SelectedMotorOrController_Click(object sender, RoutedEventArgs e)
        {
            var index = DevicesSelectedIndex;
            if (index < 0)
                return;
            if (index >= DevicesItemSource.Count)
                return;

            var list = DevicesItemSource.ToList();
            // Removing index 2 from three devices leaves two, so the selection steps back to index
            // 1.
            list.RemoveAt(index);
            DevicesItemSource = new ObservableCollection<Node>(list);
            if (DevicesItemSource.Count <= index)
                index--;
            // Cleared first, so the variables of the device that moves up load.
            DevicesSelectedIndex = -1;
            DevicesSelectedIndex = index;
        }
        /// <summary>
        /// The setter call at the end stores the list back on the area, carrying the renamed
        /// device.
        /// </summary>
        private void Button_Rename_MotorOrController_Click(object sender, RoutedEventArgs e)
        {
            var index = DevicesSelectedIndex;
            if (index < 0)
                return;
            if (index >= DevicesItemSource.Count)
                return;

            var device = DevicesItemSource[index];
            var dlg = new DlgRenameObject(device.Name);
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                device.Name = dlg.NewName;
            }


            var list = DevicesItemSource.ToList();
            DevicesItemSource = new ObservableCollection<Node>(list);
        }

        private void Button_Add_New_Variable_Click(object sender, RoutedEventArgs e)
        {
            // A new variable defaults to a double named after its position, with variation turned
            // on. Without a selected device there is no variable list to add to.
            if (VariablesItemSource == null)
                return;
            // With two variables the new one is named Variable3.
            var number = VariablesItemSource.Count + 1;
            var variable = new Variable()
            {
                Name = $"Variable{number}",
                Type = "double",
                VariationFlagAsString = "true"
            };
            #region adding variable at runtime to see if the observableCollection updates as it should
            var list = VariablesItemSource.ToList();
            list.Add(variable);
            // The setter stores the grown list on the selected device.
            VariablesItemSource = new ObservableCollection<Variable>(list);
            VariableSelectedIndex = VariablesItemSource.Count - 1;
            #endregion
        }
        private void Button_Remove_Variable_Click(object sender, RoutedEventArgs e)
        {
            var index = VariableSelectedIndex;
            if (index < 0)
                return;
            if (index >= VariablesItemSource.Count)
                return;

            var list = VariablesItemSource.ToList();
            list.RemoveAt(index);
            // No clear-and-reselect step is needed here, because selecting a variable loads
            // nothing.
            VariablesItemSource = new ObservableCollection<Variable>(list);
            // Removing the only variable leaves index -1, which means nothing is selected.
            if (VariablesItemSource.Count <= index)
                index--;
            VariableSelectedIndex = index;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Edits already written into the working copy stay there; only DialogResult tells the
            // caller to ignore them.
            DialogResult = false;
            Close();
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (dataStructureNode == null)
            {
                // Ensures GetEditedDataStructureNode returns a node after OK, even for a dialog
                // built with null.
                dataStructureNode = new Node();
            }
            // On OK the area list is taken from the bound collection, so area add, remove and
            // rename edits are kept; a dialog built without a node has none.
            dataStructureNode.Nodes = AreasItemSource?.ToList();
            DialogResult = true;
            Close();
        }
        #endregion

        #region INotifiedPropertyChange

        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// The empty default handler means raising the event does not depend on any subscriber.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion

    }
}
