/*
 * Contract for finding a certificate and checking its private key: call GetCertificate or
 * GetCertificateFromKeyInfoElement first, then read DigitalCertificate, and consult
 * ErrorDescription when a bool result is false.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
namespace QUAVOVEX.DigitalSignature.DigitalCertificates
{
    public interface ICertificatesManager
    {
        void DisplayCertificate();

        bool GetCertificate();

        bool GetCertificateFromKeyInfoElement(KeyInfo ki);

        bool PrivateKeyAccessible();

        StoreLocation CertificateStoreLocation { get; }

        StoreName CertificateStoreName { get; }

        X509Certificate2 DigitalCertificate { get; }

        string ErrorDescription { get; }

        string CertificateCommonName { get; }
    }
}
