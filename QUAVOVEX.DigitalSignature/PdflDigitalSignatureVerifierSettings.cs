/*
 * Default options for PDF signature verification; each instance gets its own chain policy object
 * from the initializer.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace QUAVOVEX.DigitalSignature
{
    public class PdflDigitalSignatureVerifierSettings
    {


      public StoreLocation CertificateStoreLocation { get; set; } = StoreLocation.CurrentUser;

      /// <summary>
      /// Defaults to the intermediate CA store, not the My store that CertificatesManager defaults
      /// to.
      /// </summary>
      public StoreName CertificateStoreName { get; set; } = StoreName.CertificateAuthority;


      /// <summary>
      /// Revocation is checked online for the end certificate only, with up to 30 seconds for URL
      /// retrieval.
      /// </summary>
      public X509ChainPolicy ChainPolicy { get; set; } = new X509ChainPolicy()
      {

        RevocationMode = X509RevocationMode.Online,
        RevocationFlag = X509RevocationFlag.EndCertificateOnly,
        VerificationFlags = X509VerificationFlags.NoFlag,
        UrlRetrievalTimeout = new TimeSpan(0, 0, 30)
      };


      /// <summary>
      /// Defaults to false, unlike the XML settings.
      /// </summary>
      public bool CheckQualifiedCertificate { get; set; }

    }
}
