/*
 * Models one row of a tree-shaped grid, either a branch or a leaf value, holding name, type, node
 * id, timestamp and value text. Each stored property raises PropertyChanged only when its setter
 * actually changes the value. Rows link upward through Parent and downward through Children, and
 * FullDisplayString walks the Parent chain to build a path. A branch is created with one shared
 * static placeholder row in Children. Image and TimestampString are not stored but worked out from
 * IsBranch on each read.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace OPCUASimulator.Classes.TreeGrid
{
    class TreeGridObject : INotifyPropertyChanged
    {
        /// <summary>
        /// One instance shared by every branch as its initial child. It is built as a leaf with
        /// null texts, so its own construction adds no placeholder, and it has no parent.
        /// </summary>
        private static TreeGridObject PLACEHOLDER_CHILDREN_OBJECT = new TreeGridObject(null, null, DateTime.MinValue, null, false, null, null);

        /// <summary>
        /// Starts with an empty handler, so raising the event works even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private string name = "";
        public string Name
        {
            get { return name; }
            set
            {
                // Returning early on an equal value means bindings are notified only on a real
                // change; the other setters follow the same pattern.
                if (name == value)
                {
                    return;
                }
                name = value;
                NotifyPropertyChanged("Name");
            }
        }

        private string type = "";
        public string Type
        {
            get { return type; }
            set
            {
                if (type == value)
                {
                    return;
                }
                type = value;
                NotifyPropertyChanged("Type");
            }
        }

        private string nodeId = "";
        public string NodeId
        {
            get { return nodeId; }
            set
            {
                if (nodeId == value)
                {
                    return;
                }
                nodeId = value;
                NotifyPropertyChanged("NodeId");
            }
        }

        private DateTime timestamp = DateTime.MinValue;
        public DateTime Timestamp
        {
            get { return timestamp; }
            set
            {
                if (timestamp == value)
                {
                    return;
                }
                timestamp = value;
                // Announces TimestampString, the bound display form, rather than Timestamp itself.
                NotifyPropertyChanged("TimestampString");
            }
        }

        public string TimestampString
        {
            get
            {
                // Branches show no time. Leaves show the stored time converted to local time, in
                // the current culture's general date and long time format ("G").
                if (IsBranch) 
                {
                    return "";
                }
                return Timestamp.ToLocalTime().ToString("G");
            }
        }

        private string objValue = "";
        public string ObjValue
        {
            get { return objValue; }
            set
            {
                if (objValue == value)
                {
                    return;
                }
                objValue = value;
                NotifyPropertyChanged("ObjValue");
            }
        }

        private bool isBranch;
        public bool IsBranch
        {
            get { return isBranch; }
            set
            {
                if (isBranch == value)
                {
                    return;
                }
                isBranch = value;
                NotifyPropertyChanged("IsBranch");
            }
        }

        public string Image
        {
            get
            {
                if (IsBranch)
                {
                    return "Resources/Folder.png";
                }

                return "Resources/tags.png";
            }
        }

        private TreeGridObject parent;
        public TreeGridObject Parent
        {
            get { return parent; }
            set
            {
                if (parent == value)
                {
                    return;
                }
                parent = value;
                NotifyPropertyChanged("Parent");
            }
        }

        private ObservableCollection<TreeGridObject> children;
        public ObservableCollection<TreeGridObject> Children
        {
            get { return children; }
            set
            {
                if (children == value)
                {
                    return;
                }
                children = value;
                NotifyPropertyChanged("Children");
            }
        }

        public string FullDisplayString
        {
            get
            {
                // Builds the path from this row up to the root by putting each parent's name in
                // front. The separator is left out when the text built so far starts with "[", so
                // indexed children attach directly. For example, Area1 > Motor1 > [0] first gives
                // "Motor1[0]", then Area1, MainWindow.OPCUA_SEPARATOR and "Motor1[0]".
                string returnString = Name;
                TreeGridObject current = this;
                while (current.parent != null)
                {
                    returnString = $"{current.parent.Name}{(returnString.StartsWith("[") ? "" : MainWindow.OPCUA_SEPARATOR)}{returnString}";
                    current = current.parent;
                }
                return returnString;
            }
        }

        public TreeGridObject(string name, string type, DateTime timestamp, string objValue, bool isBranch, string nodeIdString, TreeGridObject parent)
        {
            // Values go through the setters, so each raises PropertyChanged. IsBranch must be set
            // before the placeholder check below.
            Name = name;
            Type = type;
            Timestamp = timestamp;
            ObjValue = objValue;
            IsBranch = isBranch;
            NodeId = nodeIdString;
            // Every row gets its own collection; for a branch, its only initial entry is the
            // shared placeholder.
            Children = new ObservableCollection<TreeGridObject>();
            if (IsBranch)
            {
                Children.Add(PLACEHOLDER_CHILDREN_OBJECT);
            }
            // Parent is only stored here; this row is not added to the parent's Children.
            Parent = parent;
        }

        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
