/*
 * PDF verifier contract: adds a byte-array entry point, its own settings type, signature metadata
 * (reason, location, contact, date, name) and whether the signature covers the whole document.
 */
using System;
using System.Security.Cryptography.X509Certificates;


namespace QUAVOVEX.DigitalSignature
{
    public interface IPdfSignatureVerifier : ISignatureVerifier
    {
       //Glavna funkcija za verifikaciju
        void VerifySignature(byte[] pdfIN);

        PdflDigitalSignatureVerifierSettings VerifierSettings { get; set; }



        string SignatureReason { get; }

        string SignatureLocation { get; }

        string SignatureContact { get; }

        DateTime SignatureDate { get; }

        string SignatureName { get; }


        bool WholeDocumentIsSigned { get; }
    }
}
