/*
 * Holds the top-level rows of the tree grid as an observable collection, which starts empty, and
 * raises PropertyChanged when the whole collection is replaced. Adding or removing rows inside the
 * collection is reported by the collection itself, not by this class.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace OPCUASimulator.Classes.TreeGrid
{
    internal class TreeGridViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<TreeGridObject> treeGridObjects;
        public ObservableCollection<TreeGridObject> TreeGridObjects
        {
            get { return treeGridObjects; }
            set
            {
                if (treeGridObjects == value)
                {
                    return;
                }
                treeGridObjects = value;
                NotifyPropertyChanged("TreeGridObjects");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public TreeGridViewModel()
        {
            TreeGridObjects = new ObservableCollection<TreeGridObject>();
        }

        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
    }
}
