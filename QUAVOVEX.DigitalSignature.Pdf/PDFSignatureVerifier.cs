using iTextSharp.text.pdf;
using QUAVOVEX.DigitalSignature;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace QUAVOVEX.DigitalSignature.Pdf
{
    /// <summary>
    /// Defines methodology to verify PDF documents.
    /// </summary>
    public class PDFSignatureVerifier : IPdfSignatureVerifier, ISignatureVerifier
    {
        /// <summary>
        /// Gets all errors occurred while verifying PDF document signature.
        /// </summary>
        public List<VerifyError> ErrorList { get; }
        
        /// <summary>
        /// Gets X509 certificate used to sign PDF document.
        /// </summary>
        public X509Certificate2 SigningCertificate { get; private set; }

        /// <summary>
        /// Gets the default error assigned when verifying document signature.
        /// This value is null if signature has been verified.
        /// </summary>
        public VerifyError DefaultError { get; private set; }

        /// <summary>
        /// Gets a value that defines if X509 certificate is qualified for signing or not.
        /// </summary>
        public CertificateQualification CertificateQualification { get; private set; } = CertificateQualification.NotChecked;

        /// <summary>
        /// Gets the number of digital signatures contained within PDF document.
        /// </summary>
        public int DigitalSignaturesCount { get; private set; }

        /// <summary>
        /// Gets the signature name of detected digital signature.
        /// Only one digital signature per PDF document is allowed.
        /// </summary>
        public string SignatureName { get; private set; }

        /// <summary>
        /// Gets a value that defines if whole document is signed.
        /// </summary>
        public bool WholeDocumentIsSigned { get; private set; }

        /// <summary>
        /// Gets a value that defines if PDF document has been verified.
        /// </summary>
        public bool Verified { get; private set; }

        /// <summary>
        /// Gets the common name contained in signer's certificate.
        /// </summary>
        public string SignerCommonName { get; private set; }

        /// <summary>
        /// Gets name of X509 certificate issue.
        /// </summary>
        public string Issuer { get; private set; }

        /// <summary>
        /// Gets X509 certificate serial number.
        /// </summary>
        public string CertificateSerialNumber { get; private set; }

        /// <summary>
        /// Gets a string containing the reason of the signature in PDF document.
        /// </summary>
        public string SignatureReason { get; private set; }

        /// <summary>
        /// Gets a string containing the location of the signature in PDF document.
        /// </summary>
        public string SignatureLocation { get; private set; }

        /// <summary>
        /// Gets a string containing the contact of the signature in PDF document.
        /// </summary>
        public string SignatureContact { get; private set; }

        /// <summary>
        /// Gets the signing date of signature in PDF document.
        /// </summary>
        public DateTime SignatureDate { get; private set; }

        /// <summary>
        /// Gets or sets a value that defines whether to show errors if X509 certificate is not qualified or not.
        /// </summary>
        public bool SupressErrorOnNotQualifiedCertificate { get; set; }

        /// <summary>
        /// Gets or sets settings for PDF verification process.
        /// </summary>
        public PdflDigitalSignatureVerifierSettings VerifierSettings { get; set; }

        #region Public Events

        /// <summary>
        /// Occurs when documeny is verified and routines are exexute.
        /// </summary>
        public event EventNotifyDelegate EventNotify;

        #endregion

        #region Event Invokers

        protected virtual void OnEventNotify(NotifyObject e)
        {
            EventNotify?.Invoke(this, e);
        }
        #endregion

        /// <summary>
        /// Settings are optional; a null argument is replaced with default settings, so
        /// VerifierSettings is never null after construction.
        /// </summary>
        public PDFSignatureVerifier(PdflDigitalSignatureVerifierSettings verifierSettings = null)
        {
            ErrorList = new List<VerifyError>();
            if (verifierSettings == null)
            {
                VerifierSettings = new PdflDigitalSignatureVerifierSettings();
                return;
            }
            VerifierSettings = verifierSettings;
        }

        public void VerifySignature(byte[] pdfIN)
        {
            PdfReader reader = new PdfReader(pdfIN);
            VerifySignature(reader);
        }

        public void VerifySignature(string path)
        {
            PdfReader reader = new PdfReader(path);
            VerifySignature(reader);
        }

        public void VerifySignature(Stream stream)
        {
            PdfReader reader = new PdfReader(stream);
            VerifySignature(reader);
        }

        /// <summary>
        /// Runs the whole verification and leaves its outcome in the public properties. Exceptions
        /// are caught and recorded as an ExceptionError instead of being thrown, and the reader is
        /// closed in every case.
        /// </summary>
        private void VerifySignature(PdfReader pdfReader)
        {
            try
            {
                // The signer data of an earlier call is cleared too, so an early failure shows none.
                ErrorList.Clear();
                SigningCertificate = null;
                SignerCommonName = Issuer = CertificateSerialNumber = SignatureName = SignatureReason = SignatureLocation = SignatureContact = null;
                SignatureDate = default(DateTime);
                WholeDocumentIsSigned = false;
                CertificateQualification = CertificateQualification.NotChecked;
                // Progress notices are sent even when no handler is attached, because
                // OnEventNotify does nothing when EventNotify is null.
                OnEventNotify(new NotifyObject("Opening " + VerifierSettings.CertificateStoreName.ToString() + " store on " + VerifierSettings.CertificateStoreLocation.ToString() + "..."));
                X509Store store = new X509Store(VerifierSettings.CertificateStoreName, VerifierSettings.CertificateStoreLocation);
                store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection storeCertificates = new X509Certificate2Collection(store.Certificates);
                // The certificate collection stays usable after the store is closed, so the store
                // can be released before the keystore is built.
                store.Close();
                OnEventNotify(new NotifyObject(Messages.X509StoreOpened));

                // PdfPkcs7.VerifyCertificates expects BouncyCastle certificates, so every store
                // certificate is parsed from its raw DER bytes into that type.
                List<Org.BouncyCastle.X509.X509Certificate> keystore = new List<Org.BouncyCastle.X509.X509Certificate>();
                Org.BouncyCastle.X509.X509CertificateParser parser = new Org.BouncyCastle.X509.X509CertificateParser();
                foreach (X509Certificate2 storeCertificate in storeCertificates)
                {
                    Org.BouncyCastle.X509.X509Certificate parsedCertificate = parser.ReadCertificate(storeCertificate.GetRawCertData());
                    keystore.Add(parsedCertificate);
                }

                OnEventNotify(new NotifyObject(Messages.GettingSignatureNames));
                AcroFields acroFields = pdfReader.AcroFields;
                IList<string> signatureNames = acroFields.GetSignatureNames();
                // The count is recorded before the checks below, so callers can see how many
                // signatures were found even when verification is rejected.
                DigitalSignaturesCount = signatureNames.Count;

                if (signatureNames.Count == 0)
                {
                    OnEventNotify(new NotifyObject(VerifyErrorCode.NoSignature.ToString()));
                    Verified = false;
                    VerifyError error = new VerifyError(Messages.NoSignature, VerifyErrorCode.NoSignature);
                    ErrorList.Add(error);
                    DefaultError = error;
                    return;
                }

                // Exactly one signature is allowed. More than one is an error, not a request to
                // check each signature.
                if (signatureNames.Count > 1)
                {
                    OnEventNotify(new NotifyObject(VerifyErrorCode.MultipleSignatures.ToString()));
                    Verified = false;
                    VerifyError error = new VerifyError(Messages.MultipleSignatures, VerifyErrorCode.MultipleSignatures);
                    ErrorList.Add(error);
                    DefaultError = error;
                    return;
                }

                // Because of the checks above, this loop runs exactly once.
                for (int i = 0; i < signatureNames.Count; i++)
                {
                    string name = signatureNames[i];
                    SignatureName = name;
                    WholeDocumentIsSigned = acroFields.SignatureCoversWholeDocument(name);

                    OnEventNotify(new NotifyObject(Messages.VerifyingSignature));
                    PdfPkcs7 pkcs7 = acroFields.VerifySignature(name);
                    DateTime signDate = pkcs7.SignDate;
                    // VerifyCertificates gets the signing certificate with the issuers embedded in the
                    // signature, so an intermediate missing from the store is still checked.
                    Org.BouncyCastle.X509.X509Certificate[] certificates = pkcs7.SignCertificateChain;
                    SignerCommonName = PdfPkcs7.GetSubjectFields(pkcs7.SigningCertificate).GetField("CN");

                    OnEventNotify(new NotifyObject(Messages.ImportingCertificateFromDocument));
                    // The BouncyCastle certificate is re-imported as an X509Certificate2 from its
                    // DER encoding, because the qualified check and the chain builder work on the
                    // .NET type.
                    X509Certificate2 certificate = new X509Certificate2(pkcs7.SigningCertificate.GetEncoded());
                    OnEventNotify(new NotifyObject(Messages.CertificateImported));

                    SigningCertificate = certificate;
                    CertificateSerialNumber = certificate.SerialNumber;
                    SignatureReason = pkcs7.Reason;
                    SignatureLocation = pkcs7.Location;
                    SignatureContact = acroFields.GetSignatureDictionary(name).GetAsString(PdfName.Contactinfo)?.ToUnicodeString();
                    SignatureDate = pkcs7.SignDate;
                    Issuer = certificate.Issuer;

                    // The qualified check runs before the cryptographic check. Unless the error is
                    // suppressed, a non-qualified certificate stops verification without Verify ever
                    // being called.
                    if (VerifierSettings.CheckQualifiedCertificate)
                    {
                        OnEventNotify(new NotifyObject(Messages.QualifiedCertificateCheck));
                        if (!new QualifiedChecker().IsQualified(certificate))
                        {
                            CertificateQualification = CertificateQualification.CertificateNotQualified;
                            OnEventNotify(new NotifyObject(Messages.X509CertificateNotQualified));
                            if (!SupressErrorOnNotQualifiedCertificate)
                            {
                                Verified = false;
                                VerifyError error = new VerifyError(Messages.X509CertificateNotQualified, VerifyErrorCode.CertificateNotQualified);
                                ErrorList.Add(error);
                                DefaultError = error;
                                return;
                            }
                        }
                        else
                        {
                            CertificateQualification = CertificateQualification.CertificateQualified;
                            OnEventNotify(new NotifyObject(Messages.X509CertificateIsQualified));
                        }
                    }

                    if (!pkcs7.Verify())
                    {
                        OnEventNotify(new NotifyObject(Messages.SignatureNotValid));
                        Verified = false;
                        VerifyError error = new VerifyError(Messages.SignatureNotValid, VerifyErrorCode.SignatureNotValid);
                        ErrorList.Add(error);
                        DefaultError = error;
                        return;
                    }
                    OnEventNotify(new NotifyObject(Messages.SignatureValid));

                    // Coverage was read earlier but is checked only after the signature itself is
                    // valid. A partial cover is reported with the SignatureNotValid code.
                    if (!WholeDocumentIsSigned)
                    {
                        OnEventNotify(new NotifyObject("Signature does not cover the whole document."));
                        Verified = false;
                        VerifyError error = new VerifyError("Signature does not cover the whole document.", VerifyErrorCode.SignatureNotValid);
                        ErrorList.Add(error);
                        DefaultError = error;
                        return;
                    }

                    X509ChainBuilder chainBuilder = new X509ChainBuilder(VerifierSettings.ChainPolicy);
                    OnEventNotify(new NotifyObject(Messages.BuildingX509Chain));
                    bool chainBuilt = chainBuilder.BuildChain(certificate);
                    OnEventNotify(new NotifyObject(Messages.X509ChainBuilt));
                    OnEventNotify(new NotifyObject(Messages.X509CheckingStatusMessages));
                    // A failed chain build only sends a notice here. The failure becomes an error
                    // only through the builder's error list below.
                    if (!chainBuilt)
                    {
                        OnEventNotify(new NotifyObject(Messages.X509CertificateNotValid));
                    }

                    IEnumerable<VerifyError> chainErrors = chainBuilder.GetErrorList();
                    // Chain errors do not return early. They are added to ErrorList, and the
                    // keystore step still runs.
                    if (chainErrors.Any())
                    {
                        Verified = false;
                        // The first chain error becomes DefaultError. Later steps can replace it.
                        DefaultError = chainErrors.FirstOrDefault();
                        foreach (VerifyError chainError in chainErrors)
                        {
                            ErrorList.Add(chainError);
                            OnEventNotify(new NotifyObject(chainError.Description));
                        }
                    }

                    // The keystore check runs only when the chain policy asks for revocation
                    // checking. With NoCheck, the result is never marked verified.
                    if (VerifierSettings.ChainPolicy.RevocationMode != X509RevocationMode.NoCheck)
                    {
                        OnEventNotify(new NotifyObject(Messages.VerifyingAgainstKeyStore));
                        // No CRLs are passed, and the signing date from the signature is used as
                        // the time of validity.
                        object[] failures = PdfPkcs7.VerifyCertificates(certificates, keystore, null, signDate);
                        // A null result means no failures. Even then, Verified becomes true only
                        // when no earlier chain error is in ErrorList.
                        if (failures == null)
                        {
                            OnEventNotify(new NotifyObject(Messages.CertificateVerifiedAgainstKeyStore));
                            if (ErrorList.Count != 0)
                            {
                                OnEventNotify(new NotifyObject(Messages.SignatureValid + "," + Messages.X509ChainNotBuilt));
                                Verified = false;
                                DefaultError = ErrorList[0];
                            }
                            else
                            {
                                OnEventNotify(new NotifyObject(Messages.SignatureValid + "," + Messages.X509CertificateValid));
                                Verified = true;
                                DefaultError = null;
                                // Here ErrorList is already empty, so clearing it keeps the
                                // success state consistent.
                                ErrorList.Clear();
                            }
                        }
                        else
                        {
                            OnEventNotify(new NotifyObject(Messages.SignatureValid + "," + Messages.X509CertificateNotValid));
                            Verified = false;
                            // Every failure is recorded. DefaultError ends up as the last one,
                            // unlike the chain case, which keeps the first.
                            foreach (object failure in failures)
                            {
                                VerifyError error = new VerifyError(Messages.SignatureValid + "," + Messages.X509CertificateNotValid + " - " + failure.ToString(), VerifyErrorCode.CertificateNotValid);
                                ErrorList.Add(error);
                                DefaultError = error;
                            }
                        }
                    }
                    else
                    {
                        OnEventNotify(new NotifyObject(Messages.SignatureValid));
                        Verified = false;
                        // With revocation mode NoCheck the result is always unverified. It is
                        // reported with its own CertificateStatusNotChecked code rather than as a
                        // signature failure.
                        VerifyError error = new VerifyError(Messages.SignatureValid + " -> RevocationMode: " + X509RevocationMode.NoCheck.ToString(), VerifyErrorCode.CertificateStatusNotChecked);
                        ErrorList.Add(error);
                        DefaultError = error;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from opening the store or parsing the PDF, is
                // turned into an ExceptionError and appended to the errors already collected.
                string message = VerifyErrorCode.ExceptionError.ToString() + " " + ex.Message;
                OnEventNotify(new NotifyObject(message));
                Verified = false;
                VerifyError error = new VerifyError(ex.Message, VerifyErrorCode.ExceptionError);
                DefaultError = error;
                ErrorList.Add(error);
            }
            finally
            {
                // The reader is closed on every path, including the early returns. The readers
                // created in the public overloads are owned and released here.
                pdfReader.Close();
            }
        }
    }
}
