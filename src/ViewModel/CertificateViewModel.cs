/*
 * Lists and imports certificates for a trust folder. Setting TrustCertPath builds a
 * CertificateManager for that folder and loads CertificateList from it. The import command lets
 * the user pick a file, has the manager import it into the same folder under its original file
 * name, and then reloads the list.
 */
using OpcUaGateway.Manager;
using OpcUaGateway.Entity;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Microsoft.Win32;
using System;

namespace OpcUaGateway.ViewModel
{
    public class CertificateViewModel : ViewModelBase
    {
        private ObservableCollection<OblaRexX509Certificate> _certificateList;
        public ObservableCollection<OblaRexX509Certificate> CertificateList
        {
            get
            {

                return _certificateList;
            }
            set
            {
                SetProperty(ref _certificateList, value);
            }
        }
         CertificateManager certManager;
        string _trustCertPath;
        public string TrustCertPath
        {
            get { return _trustCertPath; }
            // Each assignment replaces the manager and reloads the list, even when the path is
            // unchanged; the field is set directly, without raising a change notification.
            set
            {
                _trustCertPath = value;
                certManager = new CertificateManager(_trustCertPath);
                CertificateList = certManager.GetCertificates();
            }
        }

        public ICommand ImportCertificationCommand { get { return new AnotherCommandImplementation(obj => ImportCertification(obj)); } }

        public CertificateViewModel()
        {

        }

        private void ImportCertification(object obj)
        {
            if (certManager == null)
            {
                // With no trust path set, the import returns before the file dialog opens.
                if (string.IsNullOrEmpty(_trustCertPath))
                {
                    return;
                }
                else
                {
                    certManager = new CertificateManager(_trustCertPath);
                }
            }

            if (_certificateList == null)
            {
                _certificateList = new ObservableCollection<OblaRexX509Certificate>();
            }

            OpenFileDialog ofd = new OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer),
                Filter = Resource.Filter
            };

            if (ofd.ShowDialog() == true)
            {
                var filePath = ofd.FileName;
                // The target path is the trust folder joined with the chosen file's bare name. The
                // reload then replaces CertificateList outright, so the empty collection created
                // above is discarded.
                certManager.ImportCert(filePath, $"{_trustCertPath}\\{ofd.SafeFileName}");
                CertificateList = certManager.GetCertificates();
            }
        }
    }
}
