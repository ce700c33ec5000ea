/*
 * Default options for XML signature verification: the same chain policy values as the PDF
 * settings, whitespace preserved, and the qualified-certificate check turned on.
 */
using System;
using System.Security.Cryptography.X509Certificates;


namespace QUAVOVEX.DigitalSignature
{
    public class XmlDigitalSignatureVerifierSettings
    {

        /// <summary>
        /// The property initializer builds a fresh policy for each settings instance.
        /// </summary>
        public X509ChainPolicy ChainPolicy { get; set; } = new X509ChainPolicy()
        {
             
            RevocationMode = X509RevocationMode.Online,
            RevocationFlag = X509RevocationFlag.EndCertificateOnly,
            VerificationFlags = X509VerificationFlags.NoFlag,
            UrlRetrievalTimeout = new TimeSpan(0,0,30)
        };




        public bool PreserveWhiteSpace { get; set; } = true;
        public bool CheckQualifiedCertificate { get; set; } = true;

    }
}
