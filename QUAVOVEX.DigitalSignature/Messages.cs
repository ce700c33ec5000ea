/*
 * Fixed English progress and error texts for notifications and error descriptions. They are const,
 * so the text is copied into callers at compile time, and code in another assembly keeps the old
 * wording until it is rebuilt.
 */
namespace QUAVOVEX.DigitalSignature
{
    public static class Messages
    {
        /// <summary>
        /// Certificate loading and chain-building progress texts.
        /// </summary>
        public const string LoadingX509Certificate = "Loading X.509 certificate...";
        public const string X509CertificateNotLoaded = "X.509 certificate not loaded.";
        public const string X509CertificateLoaded = "X.509 certificate loaded.";
        public const string X509CertificateNotQualified = "X.509 certificate is not qualified.";
        public const string X509CertificateIsQualified = "X.509 certificate is qualified.";
        public const string BuildingX509Chain = "Building X.509 chain...";
        public const string X509ChainBuilt = "X.509 trust chain built...";
        public const string X509ChainNotBuilt = "X509 chain could not be built.";
        public const string X509CheckingStatusMessages = "Checking X.509 chain status messages...";
        public const string X509CertificateNotValid = "X.509 certificate is not valid...";
        public const string X509CertificateValid = "X.509 certificate is valid...";
        /// <summary>
        /// Signing and saving progress texts.
        /// </summary>
        public const string SigningDocument = "Signing document...";
        public const string DocumentSigned = "Document signed.";
        public const string SavingDocument = "Saving document...";
        public const string DocumentSaved = "Document saved.";
        /// <summary>
        /// Verification progress and outcome texts.
        /// </summary>
        public const string LoadingDocument = "Loading document...";
        public const string GettingSignatureNode = "Getting signature node elements...";
        public const string NoSignature = "Document doesn't contain digital signature.";
        public const string MultipleSignatures = "Docimant contains more than one signature.";
        public const string LoadingSignatureNode = "Loading signature node...";
        public const string NoKeyInfoElement = "No X509 KeyInfo element, could not load X509 certificate.";
        public const string VerifyingSignature = "Verifying signature...";
        public const string SignatureValid = "Signature is valid.";
        public const string SignatureNotValid = "Signature is not valid.";
        /// <summary>
        /// X509ChainBuilder uses these as prefixes followed by a space and the chain status's own
        /// information text; e.g. an untrusted root becomes "Untrusted root. " plus that text.
        /// </summary>
        public const string CRLOffline = "CRL is expired or offline.";
        public const string UntrustedRoot = "Untrusted root.";
        public const string PartialChain = "Partial chain.";
        /// <summary>
        /// Qualification and keystore check texts.
        /// </summary>
        public const string QualifiedCertificateCheck = "Checking for qualified certificate...";
        public const string VerifyingAgainstKeyStore = "Verifying certificate against keystore...";

        /// <summary>
        /// Certificate import and store texts.
        /// </summary>
        public const string ImportingCertificateFromDocument = "Importing X.509 certificate from document...";
        public const string CertificateImported = "X.509 certificate imported.";
        public const string CertificateVerifiedAgainstKeyStore = "Certificate verified against keystore.";
        public const string GettingSignatureNames = "Getting signauture names...";
        public const string X509StoreOpened = "X509 store opened.";



    }
}
