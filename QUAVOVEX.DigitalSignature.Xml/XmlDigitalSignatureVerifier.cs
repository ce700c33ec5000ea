/*
 * Verifies one XML digital signature and records the outcome in properties rather than throwing.
 * The path and stream overloads load an XmlDocument with the configured whitespace setting and
 * pass it to VerifySignature(XmlDocument). That method checks, in order, the signature count, the
 * embedded certificate, certificate qualification when enabled, the certificate chain, and finally
 * the signature value. Verified starts true and any failing check sets it false. Qualification,
 * chain and signature failures do not stop the later checks, so ErrorList can hold several errors
 * while DefaultError keeps the one set last. Each run clears the results of the previous run
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Security.Cryptography.Xml;
using QUAVOVEX.DigitalSignature.DigitalCertificates;

namespace QUAVOVEX.DigitalSignature.Xml
{
    /// <summary>
    /// Xml Digital Signature verifier.
    /// </summary>
    public class XmlDigitalSignatureVerifier : IXMLSignatureVerifier, ISignatureVerifier
    {
        /// <summary>
        /// On Event Notify handler
        /// </summary>
        public event EventNotifyDelegate EventNotify;

        /// <summary>
        /// Default Error.
        /// </summary>
        public VerifyError DefaultError { get; private set; }

        /// <summary>
        /// Raises on Event Notify.
        /// </summary>
        protected virtual void OnEventNotify(NotifyObject e)
        {
            // The null-conditional invoke makes notifications a no-op when no handler is
            // subscribed, so verification works the same without listeners.
            EventNotify?.Invoke(this, e);
        }

        /// <summary>
        /// X509 certificate of the signature.
        /// </summary>        
        public X509Certificate2 SigningCertificate { get; private set; }

        /// <summary>
        /// List of verification errors.
        /// </summary>
        public List<VerifyError> ErrorList { get; }

        /// <summary>
        /// Indicate valid signature.
        /// </summary>
        public bool Verified { get; private set; }

        /// <summary>
        /// Gets certification qualification.
        /// </summary>
        public CertificateQualification CertificateQualification { get; private set; } = CertificateQualification.NotChecked;

        /// <summary>
        /// Gets common name of signing certificate.
        /// </summary>        
        public string SignerCommonName { get; private set; }

        /// <summary>
        /// Gets Issuer of signing certificate
        /// </summary>        
        public string Issuer { get; private set; }

        /// <summary>
        ///  Gets Serial Number of signing certificate
        /// </summary>        
        public string CertificateSerialNumber { get; private set; }

        /// <summary>
        /// Gets or sets supress error on not qualified certificates.
        /// </summary>        
        public bool SupressErrorOnNotQualifiedCertificate { get; set; }

        /// <summary>
        /// Gets or sts verifier settings.
        /// </summary>        
        public XmlDigitalSignatureVerifierSettings VerifierSettings { get; set; }

        /// <summary>
        /// Gets the number of signatures in signature document.
        /// </summary>        
        public int DigitalSignaturesCount { get; private set; }

        /// <summary>
        /// Instance Xml digital signature verifier.
        /// </summary>
        /// <param name="verifierSettings">Settings of verifier <see cref="XmlDigitalSignatureVerifierSettings"/></param>
        public XmlDigitalSignatureVerifier(XmlDigitalSignatureVerifierSettings verifierSettings = null)
        {
            // ErrorList is get-only and created once, so later runs clear this same instance
            // instead of replacing it; a reference a caller keeps will show the newest run's
            // errors.
            ErrorList = new List<VerifyError>();
            // A null argument falls back to default settings, so VerifierSettings is not null
            // after construction unless a caller later assigns null.
            if (verifierSettings == null)
                VerifierSettings = new XmlDigitalSignatureVerifierSettings();
            else
                VerifierSettings = verifierSettings;
        }

        /// <summary>
        /// Verify an Xml document
        /// </summary>
        /// <param name="path">Xml document path.</param>
        public void VerifySignature(string path)
        {
            try
            {
                // PreserveWhitespace is set in the initializer, before Load, because it decides
                // whether whitespace nodes are kept while parsing; whitespace dropped at load
                // changes the content that the signature digest covers.
                XmlDocument xmlDocument = new XmlDocument()
                {
                    PreserveWhitespace = VerifierSettings.PreserveWhiteSpace,
                };

                xmlDocument.Load(path);
                VerifySignature(xmlDocument);
            }
            catch (Exception ex)
            {
                // Load failures skip VerifySignature(XmlDocument), so the handler clears ErrorList
                // and the signer data before it adds the DocumentNotValid.
                HandleVerifySignatureException(ex);
            }
        }

        /// <summary>
        /// Verify an Xml document stream
        /// </summary>
        /// <param name="stream">Xml stream.</param>
        public void VerifySignature(System.IO.Stream stream)
        {
            try
            {
                // Same whitespace handling as the path overload; the stream is read here but left
                // to the caller to close.
                XmlDocument xmlDocument = new XmlDocument()
                {
                    PreserveWhitespace = VerifierSettings.PreserveWhiteSpace,
                };

                xmlDocument.Load(stream);
                VerifySignature(xmlDocument);
            }
            catch (Exception ex)
            {
                HandleVerifySignatureException(ex);
            }
        }

        /// <summary>
        /// Used only by the path and stream overloads. It makes a failed load look like a fresh run
        /// whose only result is DocumentNotValid.
        /// </summary>
        private void HandleVerifySignatureException(Exception ex)
        {
            Verified = false;
            OnEventNotify(new NotifyObject(ex.Message));

            VerifyError error = new VerifyError(ex.Message, VerifyErrorCode.DocumentNotValid);
            // ClearResults runs before the Add, so ErrorList ends with exactly this one error even
            // if a previous run left entries.
            ClearResults();
            ErrorList.Add(error);
            DefaultError = error;
        }

        /// <summary>
        /// Clears the errors and signer data of an earlier run.
        /// </summary>
        private void ClearResults()
        {
            // Verified, DefaultError and DigitalSignaturesCount are not reset here; each caller
            // sets those itself.
            ErrorList.Clear();
            SigningCertificate = null;
            SignerCommonName = Issuer = CertificateSerialNumber = null;
            CertificateQualification = CertificateQualification.NotChecked;
        }

        /// <summary>
        /// Verify an Xml document
        /// </summary>
        /// <param name="xmlDocument">Xml document.</param>
        public void VerifySignature(XmlDocument xmlDocument)
        {
            try
            {
                // Resets state in this order and sets Verified to true up front, so each later
                // check only ever lowers it.
                DefaultError = null;
                ClearResults();
                Verified = true;

                OnEventNotify(new NotifyObject(Messages.LoadingDocument));
                SignedXml signedXml = new SignedXml(xmlDocument);

                OnEventNotify(new NotifyObject(Messages.GettingSignatureNode));
                // The wildcard namespace matches any element whose local name is Signature, at any
                // depth and in any namespace, not only direct children of the root.
                XmlNodeList nodeList = xmlDocument.GetElementsByTagName("Signature", "*");

                // Only a document with exactly one Signature element goes on to verification; zero
                // gives NoSignature and two or more give MultipleSignatures.
                if (nodeList.Count <= 0)
                {
                    DigitalSignaturesCount = 0;
                    OnEventNotify(new NotifyObject($"{VerifyErrorCode.NoSignature}"));
                    Verified = false;
                    VerifyError error = new VerifyError(Messages.NoSignature, VerifyErrorCode.NoSignature);
                    ErrorList.Add(error);
                    DefaultError = error;
                    return;
                }
                else
                {
                    // The count is stored before the multiple-signature check, so a rejected
                    // document still reports how many it had, for example 3.
                    DigitalSignaturesCount = nodeList.Count;
                    if (nodeList.Count >= 2)
                    {
                        OnEventNotify(new NotifyObject($"{VerifyErrorCode.MultipleSignatures}"));
                        Verified = false;
                        VerifyError error = new VerifyError(Messages.MultipleSignatures, VerifyErrorCode.MultipleSignatures);
                        ErrorList.Add(error);
                        DefaultError = error;
                        return;
                    }

                    OnEventNotify(new NotifyObject(Messages.LoadingSignatureNode));
                    // The cast holds because GetElementsByTagName returns only elements. A
                    // malformed Signature element makes LoadXml throw, which the catch below
                    // records as ExceptionError.
                    signedXml.LoadXml((System.Xml.XmlElement)nodeList[0]);

                    OnEventNotify(new NotifyObject(Messages.LoadingX509Certificate));
                    // The certificate comes only from the signature's own KeyInfo. No local
                    // certificate store is consulted, so a signature without embedded certificate
                    // data stops at the next check.
                    X509Certificate2 certificate = GetCertificate(signedXml.KeyInfo);

                    if (certificate == null)
                    {
                        OnEventNotify(new NotifyObject($"{VerifyErrorCode.CertificateNotIncludedInSignature}"));
                        Verified = false;
                        VerifyError error = new VerifyError(Messages.NoKeyInfoElement, VerifyErrorCode.CertificateNotIncludedInSignature);
                        ErrorList.Add(error);
                        DefaultError = error;
                        return;
                    }

                    // These properties are set only when a certificate is found. Early returns
                    // leave them cleared.
                    SigningCertificate = certificate;
                    Issuer = certificate.Issuer;
                    CertificateSerialNumber = certificate.SerialNumber;
                    SignerCommonName = certificate.GetNameInfo(X509NameType.SimpleName, false);

                    // With the setting off, CertificateQualification stays NotChecked from
                    // ClearResults.
                    if (VerifierSettings.CheckQualifiedCertificate)
                    {
                        OnEventNotify(new NotifyObject(Messages.QualifiedCertificateCheck));
                        QualifiedChecker qualifiedChecker = new QualifiedChecker();
                        if (!qualifiedChecker.IsQualified(certificate))
                        {
                            this.CertificateQualification = CertificateQualification.CertificateNotQualified;
                            // With suppression on, a non-qualified certificate is still recorded
                            // in CertificateQualification but adds no error and leaves Verified
                            // unchanged.
                            if (!SupressErrorOnNotQualifiedCertificate)
                            {
                                OnEventNotify(new NotifyObject(Messages.X509CertificateNotQualified));
                                Verified = false;
                                VerifyError error = new VerifyError(Messages.X509CertificateNotQualified, VerifyErrorCode.CertificateNotQualified);
                                ErrorList.Add(error);
                                DefaultError = error;
                            }
                        }
                        else
                        {
                            this.CertificateQualification = CertificateQualification.CertificateQualified;
                            // The suppression flag also silences the qualified notification,
                            // although there is no error to suppress here.
                            if (!SupressErrorOnNotQualifiedCertificate)
                            {
                                OnEventNotify(new NotifyObject(Messages.X509CertificateIsQualified));
                            }
                        }
                    }

                    X509ChainBuilder chainBuilder = new X509ChainBuilder(VerifierSettings.ChainPolicy);
                    OnEventNotify(new NotifyObject(Messages.BuildingX509Chain));
                    // The returned bool only chooses a notification; whether the chain counts as a
                    // failure depends on GetErrorList below.
                    bool chainIsValid = chainBuilder.BuildChain(certificate);
                    OnEventNotify(new NotifyObject(Messages.X509ChainBuilt));

                    OnEventNotify(new NotifyObject(Messages.X509CheckingStatusMessages));
                    if (!chainIsValid)
                    {
                        OnEventNotify(new NotifyObject(Messages.X509CertificateNotValid));
                    }

                    IEnumerable<VerifyError> errorList = chainBuilder.GetErrorList();

                    if (errorList.Any())
                    {
                        Verified = false;
                        // DefaultError takes the first chain error, but every chain error is added
                        // to ErrorList. A later signature failure replaces DefaultError.
                        DefaultError = errorList.FirstOrDefault();
                        foreach (VerifyError error in errorList)
                        {
                            ErrorList.Add(error);
                            OnEventNotify(new NotifyObject(error.Description));
                        }
                    }
                    else
                    {
                        OnEventNotify(new NotifyObject(Messages.X509CertificateValid));
                    }

                    // Passing true checks only the signature value against the certificate's
                    // public key, without validating the certificate; certificate trust is covered
                    // by the chain step above. This check runs even after qualification or chain
                    // errors, so all failures are collected.
                    if (signedXml.CheckSignature(certificate, true))
                    {
                        OnEventNotify(new NotifyObject(Messages.SignatureValid));
                    }
                    else
                    {
                        OnEventNotify(new NotifyObject(Messages.SignatureNotValid));
                        Verified = false;
                        VerifyError error = new VerifyError(Messages.SignatureNotValid, VerifyErrorCode.SignatureNotValid);
                        ErrorList.Add(error);
                        DefaultError = error;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions here use VerifyErrorCode.ExceptionError. Load failures in the path and stream
                // overloads use DocumentNotValid instead.
                string errorMessage = (VerifyErrorCode.ExceptionError).ToString() + " " + ex.Message;
                // Any exception after the reset is added to whatever errors were already collected
                // in this run; the list is not cleared here.
                OnEventNotify(new NotifyObject(errorMessage));
                Verified = false;
                VerifyError error = new VerifyError(ex.Message, VerifyErrorCode.ExceptionError);
                ErrorList.Add(error);
                DefaultError = error;
            }
        }

        private X509Certificate2 GetCertificate(KeyInfo ki)
        {
            // A new manager is created for each call, so the extracted certificate is not shared
            // with other callers; null is returned when the KeyInfo yields no certificate.
            ICertificatesManager certificatesManager = new CertificatesManager();
            if (certificatesManager.GetCertificateFromKeyInfoElement(ki))
            {
                return certificatesManager.DigitalCertificate;
            }
            return null;
        }
    }
}
