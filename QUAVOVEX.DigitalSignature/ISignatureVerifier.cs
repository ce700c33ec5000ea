/*
 * Verifier contract shared by the XML and PDF verifiers: VerifySignature takes a path or stream,
 * EventNotify reports progress, and the properties expose the outcome, signer certificate details
 * and collected errors.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace QUAVOVEX.DigitalSignature
{
    public interface ISignatureVerifier
    {
        event EventNotifyDelegate EventNotify;

        void VerifySignature(string path);

        void VerifySignature(Stream stream);

        X509Certificate2 SigningCertificate { get; }

        List<VerifyError> ErrorList { get; }

        VerifyError DefaultError { get; }

        bool Verified { get; }

        string SignerCommonName { get; }

        string Issuer { get; }

        string CertificateSerialNumber { get; }

        bool SupressErrorOnNotQualifiedCertificate { get; set; }

        int DigitalSignaturesCount { get;}

        /// <summary>
        /// Can be NotChecked, so a value other than CertificateNotQualified does not by itself mean
        /// qualified.
        /// </summary>
        CertificateQualification CertificateQualification { get; }
    }
}
