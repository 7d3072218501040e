// Stand-in for the OPC UA stack (not served by any registry here): the PEM export and import of the
// server certificate and RSA key that SampleApplication writes on its first start and reads back.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace OpcUaGateway.Core
{
    public static class UASecurity
    {
        public static string ExportPEM(X509Certificate2 certificate)
        {
            return certificate.ExportCertificatePem();
        }

        public static string ExportRSAPrivateKey(RSAParameters parameters)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportParameters(parameters);
                return rsa.ExportRSAPrivateKeyPem();
            }
        }

        public static RSAParameters ImportRSAPrivateKey(string pem)
        {
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportFromPem(pem);
                return rsa.ExportParameters(true);
            }
        }
    }
}
