/*
 * Shows the details of a certificate and records whether the user trusts it, trusts and saves it,
 * or rejects it. The constructor stores the certificate, and the Loaded handler copies its fields
 * into bindable string properties. The buttons set Action and DialogResult, and the caller reads
 * Action after the window closes. Action starts as Reject, so closing the window without either
 * button leaves it rejected.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace OPCUASimulator
{
    public partial class NewClientCertificateInfoPage : Window, INotifyPropertyChanged
    {
        #region Public Properties
        /// <summary>
        /// Read by the caller once the window closes. It is Reject unless the Trust button was
        /// used.
        /// </summary>
        public CertificateAction Action { get; set; }
        #endregion
        #region Private Fields
        /// <summary>
        /// Read only when the window loads.
        /// </summary>
        private UnifiedAutomation.UaBase.ICertificate certificate;

        private string commonName;
        public string CommonName
        {
            get { return commonName; }
            set
            {
                if (commonName == value) return;
                commonName = value;
                NotifyPropertyChanged("CommonName");
            }
        }
        private string organzation;
        public string Organzation
        {
            get { return organzation; }
            set
            {
                if (organzation == value) return;
                organzation = value;
                NotifyPropertyChanged("Organzation");
            }
        }
        private string applicationURI;
        public string ApplicationURI
        {
            get { return applicationURI; }
            set
            {
                if (applicationURI == value) return;
                applicationURI = value;
                NotifyPropertyChanged("ApplicationURI");
            }
        }
        /// <summary>
        /// The certificate's domain names, joined with commas.
        /// </summary>
        private string dnsNames;
        public string DnsNames
        {
            get { return dnsNames; }
            set
            {
                if (dnsNames == value) return;
                dnsNames = value;
                NotifyPropertyChanged("DnsNames");
            }
        }
        private string issuerName;
        public string IssuerName
        {
            get { return issuerName; }
            set
            {
                if (issuerName == value) return;
                issuerName = value;
                NotifyPropertyChanged("IssuerName");
            }
        }
        /// <summary>
        /// Left null when the public key is not an RSACryptoServiceProvider.
        /// </summary>
        private string keySize;
        public string KeySize
        {
            get { return keySize; }
            set
            {
                if (keySize == value) return;
                keySize = value;
                NotifyPropertyChanged("KeySize");
            }
        }
        private string validFrom;
        public string ValidFrom
        {
            get { return validFrom; }
            set
            {
                if (validFrom == value) return;
                validFrom = value;
                NotifyPropertyChanged("ValidFrom");
            }
        }
        private string validTo;
        public string ValidTo
        {
            get { return validTo; }
            set
            {
                if (validTo == value) return;
                validTo = value;
                NotifyPropertyChanged("ValidTo");
            }
        }
        private bool saveToTrustList;
        public bool SaveToTrustList
        {
            get { return saveToTrustList; }
            set
            {
                if (saveToTrustList == value) return;
                saveToTrustList = value;
                NotifyPropertyChanged("SaveToTrustList");
            }
        }

        #endregion
        #region Constructors and Destructors

        public NewClientCertificateInfoPage(UnifiedAutomation.UaBase.ICertificate certificate)
        {
            InitializeComponent();
            DataContext = this;
            // Insert code required on object creation below this point.
            this.certificate = certificate;
            // The default outcome, kept if the window is closed without pressing a button.
            Action = CertificateAction.Reject;
            // Fields are filled on Loaded, so with a null certificate every field stays null.
            Loaded += NewClientCertificateInfoPage_Loaded;
        }

        private void NewClientCertificateInfoPage_Loaded(object sender, RoutedEventArgs e)
        {
            if(certificate == null)
            {
                return;
            }

            CommonName = certificate.CommonName;
            ApplicationURI = certificate.ApplicationUri;

            // The organization is the subject's "O=" field, up to the next comma.
            int indexInSubjectName = certificate.SubjectName.IndexOf("O=");
            if (indexInSubjectName >= 0)
            {
                // For a subject like "CN=Host, O=Plant, C=DE", the text after "O=" is "Plant,
                // C=DE", and splitting at commas keeps "Plant".
                Organzation = certificate.SubjectName.Substring(indexInSubjectName + "O=".Length).Split(',')[0];
            }

            if (certificate.DomainNames != null)
            {
                foreach (string name in certificate.DomainNames)
                {
                    // Adding a string to a null string yields that string, so the first name needs
                    // no special case.
                    DnsNames += name;
                    DnsNames += ",";
                }
                // For names a and b the loop builds "a,b,", and the trim gives "a,b". With no
                // names, DnsNames stays null, which the null-conditional call allows.
                DnsNames = DnsNames?.Trim(',');
            }

            IssuerName = certificate.IssuerName;

            // The pattern match yields the size in bits only for RSACryptoServiceProvider keys.
            if (certificate.PublicKey is System.Security.Cryptography.RSACryptoServiceProvider rsaKey)
            {
                KeySize = rsaKey.KeySize.ToString();
            }

            // In a custom .NET format the "/" is replaced by the current culture's date separator.
            ValidFrom = certificate.ValidFrom.ToString("MM/dd/yyyy");
            ValidTo = certificate.ValidTo.ToString("MM/dd/yyyy");
            // The save option starts unchecked every time the window loads.
            SaveToTrustList = false;
        }

        #endregion

        #region Events and Delegates

        private void btn_Reject_Click(object sender, RoutedEventArgs e)
        {
            Action = CertificateAction.Reject;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Checking SaveToTrustList turns a plain trust into TrustAndSaveToList. Both outcomes
        /// return true, so callers tell them apart by Action.
        /// </summary>
        private void btn_Trust_Click(object sender, RoutedEventArgs e)
        {
            Action = CertificateAction.Trust;
            if(SaveToTrustList)
            {
                Action = CertificateAction.TrustAndSaveToList;
            }
            DialogResult = true;
            Close();
        }
        #endregion
        #region INotifiedPropertyChange

        /// <summary>
        /// This event has no default handler, so NotifyPropertyChanged checks it for null first.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged == null) return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Callers read these outcomes from Action; only Reject goes with a false DialogResult.
        /// </summary>
        public enum CertificateAction
        {
            Trust,
            TrustAndSaveToList,
            Reject
        }
    }
}
