/*
 * Lists, imports and deletes certificate files in one directory. Its path may contain the
 * $MyAppData token, which is replaced by the machine-wide common application data folder.
 * GetCertificates creates the directory on first use and wraps each matching file in a certificate
 * entity.
 */
using OpcUaGateway.Entity;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace OpcUaGateway.Manager
{
    public class CertificateManager
    {
        private string certificateDir;

        public CertificateManager(string path)
        {
            certificateDir = path;
            certificateDir = certificateDir.Replace("$MyAppData", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));

        }

        public ObservableCollection<OblaRexX509Certificate> GetCertificates()
        {
            ObservableCollection<OblaRexX509Certificate> certs= new ObservableCollection<OblaRexX509Certificate>();
            if (!Directory.Exists(certificateDir))
            {
                Directory.CreateDirectory(certificateDir);
            }

            DirectoryInfo dir = new DirectoryInfo(certificateDir);

            foreach (FileInfo file in dir.GetFiles())
            {
                // Matches any name that contains ".der" anywhere, so both "a.der" and "a.der.bak"
                // are included.
                if (file.Name.LastIndexOf(".der") != -1)
                {
                    certs.Add(new OblaRexX509Certificate(file));
                }
            }
            return certs;
        }
        public void ImportCert(string fileName, string newFileName)
        {
            newFileName = newFileName.Replace("$MyAppData", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            // File.Copy without overwrite throws if the target already exists, so callers must
            // handle that case.
            File.Copy(fileName, newFileName);
        }

        public void Delete(OblaRexX509Certificate cert)
        {
            File.Delete(cert.FullFileName);
        }
    }
}
