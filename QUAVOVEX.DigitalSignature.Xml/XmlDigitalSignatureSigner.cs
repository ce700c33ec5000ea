using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using QUAVOVEX.DigitalSignature.DigitalCertificates;

namespace QUAVOVEX.DigitalSignature.Xml
{
    /// <summary>
    /// Xml Digital Signer
    /// </summary>
    public class XmlDigitalSignatureSigner : IXmlDigitalSignatureSigner
    {
        /// <summary>
        /// Xml Document as Ref
        /// </summary>
        private XmlDocument Document;

        /// <summary>
        /// On Event Notify hander
        /// </summary>
        public event EventNotifyDelegate EventNotify;

        /// <summary>
        /// On Event Notify hander invoker
        /// </summary>        
        protected virtual void OnEventNotify(NotifyObject e)
        {
            EventNotify?.Invoke(this, e);
        }

        /// <summary>
        /// Indicates if document is signed.
        /// </summary>
        public bool Signed { get; private set; }

        /// <summary>
        /// Default signer Error.
        /// </summary>
        public SignError Error { get; private set; } = new SignError();

        /// <summary>
        /// Gets certificates Manager
        /// </summary>
        public ICertificatesManager CertificatesManager { get; }

        /// <summary>
        /// Preserved white space
        /// </summary>
        public bool PreserveWhiteSpace { get; set; } = true;

        /// <summary>
        /// Instance an Xml Digital Signer
        /// </summary>
        /// <param name="certificatesManager">Digital Certificate Queryer</param>
        /// <param name="xmlDocument">Xml Document to be signed</param>
        public XmlDigitalSignatureSigner(ICertificatesManager certificatesManager, XmlDocument xmlDocument = null)
        {
            // A null document gets a fresh empty one, so the path, reader and stream constructors
            // can load into it after chaining here.
            if (xmlDocument == null)
                Document = new XmlDocument();
            else
                Document = xmlDocument;

            // PreserveWhitespace is copied once, here; setting PreserveWhiteSpace later does not
            // reach Document. Whitespace nodes count toward the digest, so the saved document has
            // to keep the whitespace that was signed.
            Document.PreserveWhitespace = PreserveWhiteSpace;
            CertificatesManager = certificatesManager;
        }

        /// <summary>
        /// Instance an Xml Digital Signer
        /// </summary>
        /// <param name="xmlDocumentPath">Document path</param>
        /// <param name="certificatesManager">Digital Certificate Queryer</param>
        public XmlDigitalSignatureSigner(string xmlDocumentPath, ICertificatesManager certificatesManager) : this(certificatesManager)
        {
            // Loading comes after the chained constructor has already set PreserveWhitespace, so
            // the loaded document keeps its whitespace.
            Document.Load(xmlDocumentPath);
        }

        /// <summary>
        /// Instance an Xml Digital Signer
        /// </summary>
        /// <param name="xmlReader">Xml Reader</param>
        /// <param name="certificatesManager">Digital Certificate Queryer</param>
        public XmlDigitalSignatureSigner(XmlReader xmlReader, ICertificatesManager certificatesManager) : this(certificatesManager)
        {
            Document.Load(xmlReader);
        }

        /// <summary>
        /// Instance an Xml Digital Signer
        /// </summary>
        /// <param name="textReader">Text Reader</param>
        /// <param name="certificatesManager">Digital Certificate Queryer</param>
        public XmlDigitalSignatureSigner(TextReader textReader, ICertificatesManager certificatesManager) : this(certificatesManager)
        {
            Document.Load(textReader);
        }

        /// <summary>
        /// Instance an Xml Digital Signer
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="certificatesManager">Digital Certificate Queryer</param>
        public XmlDigitalSignatureSigner(Stream stream, ICertificatesManager certificatesManager) : this(certificatesManager)
        {
            Document.Load(stream);
        }

        /// <summary>
        /// Sign xml document to destinationPath.
        /// </summary>
        /// <param name="destinationPath">Destination path</param>
        public void SignXml(string destinationPath)
        {
            try
            {
                // Signed is reset first, so an early return or exception leaves it false even
                // after an earlier successful signing.
                Signed = false;

                OnEventNotify(new NotifyObject(Messages.LoadingX509Certificate));
                // GetCertificate must succeed before SignDocument, which reads
                // CertificatesManager.DigitalCertificate for both the private key and KeyInfo.
                if (!CertificatesManager.GetCertificate())
                {
                    OnEventNotify(new NotifyObject($"{CertificatesManager.ErrorDescription},  {Messages.X509CertificateNotLoaded}"));
                    // On this path Error is replaced with SigningCertificateNotFound and the method
                    // returns without throwing; callers must check Signed or Error.
                    Error = new SignError(Messages.X509CertificateNotLoaded, SignErrorCode.SigningCertificateNotFound);
                    return;
                }
                OnEventNotify(new NotifyObject(Messages.X509CertificateLoaded));

                OnEventNotify(new NotifyObject(Messages.SigningDocument));
                // Signing changes Document in place by appending a Signature element, so calling
                // SignXml twice on one instance signs a document that already holds a signature.
                SignDocument();
                OnEventNotify(new NotifyObject(Messages.DocumentSigned));

                OnEventNotify(new NotifyObject(Messages.SavingDocument));
                // Saving happens only after the signature is appended. Any change to Document
                // between signing and saving would break the digest.
                Document.Save(destinationPath);
                OnEventNotify(new NotifyObject(Messages.DocumentSaved));

                Signed = true;
                // Error is null only after a full success; on failure it holds the cause.
                Error = null;
            }
            catch (Exception ex)
            {
                // Every exception, whether from signing, key access or saving, is reported as
                // ExceptionError with the exception's message.
                string errorMessage = (SignErrorCode.ExceptionError).ToString() + " -> " + ex.Message;
                OnEventNotify(new NotifyObject(errorMessage));
                Error = new SignError(ex.Message, SignErrorCode.ExceptionError);
            }
        }

        /// <summary>
        /// Sign document to outStream.
        /// </summary>
        /// <param name="outStream">Destination stream.</param>
        public void SignXml(out Stream outStream)
        {
            // The MemoryStream is created before the try, so outStream is never null, even on
            // failure. After a successful save its position is at the end, so rewind it before
            // reading.
            outStream = new MemoryStream();
            try
            {
                Signed = false;

                if (!CertificatesManager.GetCertificate())
                {
                    OnEventNotify(new NotifyObject(Messages.X509CertificateNotLoaded));
                    Error = new SignError(Messages.X509CertificateNotLoaded, SignErrorCode.SigningCertificateNotFound);
                    return;
                }
                OnEventNotify(new NotifyObject(Messages.X509CertificateLoaded));

                OnEventNotify(new NotifyObject(Messages.SigningDocument));
                SignDocument();
                OnEventNotify(new NotifyObject(Messages.DocumentSigned));

                OnEventNotify(new NotifyObject(Messages.SavingDocument));
                Document.Save(outStream);
                OnEventNotify(new NotifyObject(Messages.DocumentSaved));

                Signed = true;
                Error = null;
            }
            catch (Exception ex)
            {
                string errorMessage = (SignErrorCode.ExceptionError).ToString() + " -> " + ex.Message;
                OnEventNotify(new NotifyObject(errorMessage));
                Error = new SignError(ex.Message, SignErrorCode.ExceptionError);
            }
        }

        /// <summary>
        /// Sign document to outText.
        /// </summary>
        /// <param name="outText">Destination text.</param>
        public void SignXml(out TextWriter outText)
        {
            // The StringWriter is created up front, so outText is never null; on failure it stays
            // empty.
            outText = new StringWriter();
            try
            {
                Signed = false;

                if (!CertificatesManager.GetCertificate())
                {
                    OnEventNotify(new NotifyObject(Messages.X509CertificateNotLoaded));
                    Error = new SignError(Messages.X509CertificateNotLoaded, SignErrorCode.SigningCertificateNotFound);
                    return;
                }
                OnEventNotify(new NotifyObject(Messages.X509CertificateLoaded));

                OnEventNotify(new NotifyObject(Messages.SigningDocument));
                SignDocument();
                OnEventNotify(new NotifyObject(Messages.DocumentSigned));

                OnEventNotify(new NotifyObject(Messages.SavingDocument));
                Document.Save(outText);
                OnEventNotify(new NotifyObject(Messages.DocumentSaved));
                Signed = true;
                Error = null;
            }
            catch (Exception ex)
            {
                string errorMessage = (SignErrorCode.ExceptionError).ToString() + " -> " + ex.Message;
                OnEventNotify(new NotifyObject(errorMessage));
                Error = new SignError(ex.Message, SignErrorCode.ExceptionError);
            }
        }

        /// <summary>
        /// Sign document to outXmlWriter.
        /// </summary>
        /// <param name="outXmlWriter">Destination Xml.</param>
        public void SignXml(out XmlWriter outXmlWriter)
        {
            // The XmlTextWriter over a MemoryStream is created before the try, so outXmlWriter is
            // never null. After a successful save, flush it and read its BaseStream from the start.
            outXmlWriter = new XmlTextWriter(new MemoryStream(), System.Text.Encoding.UTF8);
            try
            {
                Signed = false;

                if (!CertificatesManager.GetCertificate())
                {
                    OnEventNotify(new NotifyObject(Messages.X509CertificateNotLoaded));
                    Error = new SignError(Messages.X509CertificateNotLoaded, SignErrorCode.SigningCertificateNotFound);
                    return;
                }
                OnEventNotify(new NotifyObject(Messages.X509CertificateLoaded));

                OnEventNotify(new NotifyObject(Messages.SigningDocument));
                SignDocument();
                OnEventNotify(new NotifyObject(Messages.DocumentSigned));

                OnEventNotify(new NotifyObject(Messages.SavingDocument));
                Document.Save(outXmlWriter);
                OnEventNotify(new NotifyObject(Messages.DocumentSaved));

                Signed = true;
                Error = null;
            }
            catch (Exception ex)
            {
                string errorMessage = (SignErrorCode.ExceptionError).ToString() + " -> " + ex.Message;
                OnEventNotify(new NotifyObject(errorMessage));
                Error = new SignError(ex.Message, SignErrorCode.ExceptionError);
            }
        }

        /// <summary>
        /// Removes the digital signature from the Xml file.
        /// </summary>        
        public bool StripDigitalSignature(string file)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(file);
                XmlNode root = doc.DocumentElement;
                // Only the first element with the local tag name Signature, in any namespace, is
                // removed. If none exists, RemoveChild gets null and the method returns false
                // through the catch.
                XmlNode signature = doc.GetElementsByTagName("Signature", "*")?[0];
                // RemoveChild works only on a direct child of the root, which is where
                // SignDocument appends its signature. A nested Signature throws and gives false.
                root.RemoveChild(signature);
                // The file is overwritten in place and only the first signature is removed. Any
                // exception, including load and save failures, is reported only as false.
                doc.Save(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Builds an enveloped signature over the whole document and appends it as the last child
        /// of the root element.
        /// </summary>
        private void SignDocument()
        {
            var signedXml = new SignedXml(Document);
            // Only an RSA private key is used. The key type of the certificate determines whether
            // a key is available here.
            signedXml.SigningKey = CertificatesManager.DigitalCertificate.GetRSAPrivateKey();
            var signatureMethodNamespace = new SignatureMethodNamespace(CertificatesManager.DigitalCertificate);
            // The signature and digest algorithms both come from SignatureMethodNamespace for this
            // certificate, so they stay a consistent pair.
            signedXml.SignedInfo.SignatureMethod = signatureMethodNamespace.GetSignatureNameSpace();

            var reference = new Reference();

            // An empty Uri references the whole document that contains the signature.
            reference.Uri = "";

            // The enveloped transform removes the Signature element before digesting. Without it,
            // appending the signature would change the digested content and validation would fail.
            var env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);
            reference.DigestMethod = signatureMethodNamespace.GetDigestMethodNameSpace();
            signedXml.AddReference(reference);

            // EndCertOnly embeds only the signing certificate. The verifier must rebuild the rest
            // of the chain from its own stores and policy.
            KeyInfoX509Data keyInfo = new KeyInfoX509Data(CertificatesManager.DigitalCertificate, X509IncludeOption.EndCertOnly);

            signedXml.KeyInfo.AddClause(keyInfo);
            signedXml.ComputeSignature();

            XmlElement xmlDigitalSignature = signedXml.GetXml();
            // The signature is imported into Document because GetXml builds it in a separate owner
            // document. It is appended at the end of the root, the position the enveloped
            // transform expects.
            Document.DocumentElement.AppendChild(Document.ImportNode(xmlDigitalSignature, true));
        }
    }
}
