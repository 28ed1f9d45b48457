/*
 * Modal dialog that shows an existing name and collects a replacement. The constructor passes the
 * current name in, and the caller reads NewName after ShowDialog returns true. OK and Cancel only
 * set DialogResult and close.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace OPCUASimulator
{
    public partial class DlgRenameObject : Window, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Starts empty, so bindings show an empty name until the constructor sets one.
        /// </summary>
        private string currentName = "";
        public string CurrentName
        {
            get { return currentName; }
            set
            {
                if (currentName == value)
                    return;
                currentName = value;
                NotifyPropertyChanged("CurrentName");
            }
        }

        /// <summary>
        /// Not seeded from CurrentName, so it stays empty unless the window's bindings fill it.
        /// </summary>
        private string newName = "";
        public string NewName
        {
            get { return newName; }
            set
            {
                if (newName == value)
                    return;
                newName = value;
                NotifyPropertyChanged("NewName");
            }
        }
        #endregion

        #region ConstuctorAndDestructor
        public DlgRenameObject(String currentName)
        {
            InitializeComponent();
            DataContext = this;
            // Set after DataContext is assigned, so the raised change reaches the bindings.
            CurrentName = currentName;
        }
        #endregion

        #region FucntonDelegates
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Accepts whatever NewName holds, including an empty string; callers apply it as given.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
        #endregion

        #region INotifiedPropertyChange

        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion
    }
}
