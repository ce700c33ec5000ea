/*
 * Signs XML with the test PKI's signers and checks the results with the XML verifier, from every
 * input kind of the signer to every output kind. Its helpers TempFile, SignedFile and Verify are
 * shared with other test classes. SignedFile signs a file in place, so the same path can be signed
 * again to stack signatures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QUAVOVEX.DigitalSignature.DigitalCertificates;
using QUAVOVEX.DigitalSignature.Xml;
using Xunit;

namespace QUAVOVEX.DigitalSignature.Tests
{
    public class XmlSignatureTests
    {
        /// <summary>
        /// The whitespace and the amount text are part of the signed content; other tests alter the
        /// amount to break the signature.
        /// </summary>
        private const string Sample = "<invoice id=\"7\">\n  <amount>12.50</amount>\n</invoice>";

        internal static string TempFile(string content = Sample)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Source and destination are the same path, so the file is replaced by its signed version.
        /// A path that already holds a signed file gets another signature. The test fails at once
        /// if signing did not succeed.
        /// </summary>
        internal static string SignedFile(string signer, string path = null)
        {
            path = path ?? TempFile();
            var xmlSigner = new XmlDigitalSignatureSigner(path, new CertificatesManager(signer));
            xmlSigner.SignXml(path);
            Assert.True(xmlSigner.Signed, xmlSigner.Error?.Description);
            return path;
        }

        internal static XmlDigitalSignatureVerifier Verify(string path, bool supressNotQualified = false)
        {
            var verifier = new XmlDigitalSignatureVerifier { SupressErrorOnNotQualifiedCertificate = supressNotQualified };
            verifier.VerifySignature(path);
            return verifier;
        }

        [Fact]
        public void SignedFileVerifiesWithDefaultSettings()
        {
            var verifier = Verify(SignedFile(TestPki.QualifiedSigner));

            Assert.True(verifier.Verified, verifier.DefaultError?.Description);
            Assert.Empty(verifier.ErrorList);
            Assert.Equal(TestPki.QualifiedSigner, verifier.SignerCommonName);
            Assert.Equal(CertificateQualification.CertificateQualified, verifier.CertificateQualification);
        }

        [Fact]
        public void SignsFromEveryInputToEveryOutput()
        {
            var manager = new CertificatesManager(TestPki.QualifiedSigner);
            var results = new List<string>();

            // Each of the four inputs is paired with a different output: XmlReader to Stream,
            // TextReader to TextWriter, Stream to XmlWriter, and XmlDocument to a path.
            var fromReader = new XmlDigitalSignatureSigner(XmlReader.Create(new StringReader(Sample)), manager);
            fromReader.SignXml(out Stream stream);
            // Rewound so that reading starts at the first byte.
            stream.Position = 0;
            results.Add(new StreamReader(stream).ReadToEnd());

            var fromText = new XmlDigitalSignatureSigner(new StringReader(Sample), manager);
            fromText.SignXml(out TextWriter text);
            results.Add(text.ToString());

            var fromStream = new XmlDigitalSignatureSigner(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Sample)), manager);
            fromStream.SignXml(out XmlWriter writer);
            // The writer is flushed before its underlying stream is read; the cast to
            // XmlTextWriter is what exposes that stream.
            writer.Flush();
            var written = ((XmlTextWriter)writer).BaseStream;
            written.Position = 0;
            results.Add(new StreamReader(written).ReadToEnd());

            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(Sample);
            // The empty temp file only provides a path, which SignXml overwrites.
            string path = TempFile(string.Empty);
            var fromDocument = new XmlDigitalSignatureSigner(manager, document);
            fromDocument.SignXml(path);
            results.Add(File.ReadAllText(path));

            Assert.All(new[] { fromReader, fromText, fromStream, fromDocument }, s => Assert.True(s.Signed, s.Error?.Description));
            foreach (string signed in results)
            {
                // PreserveWhitespace keeps whitespace text nodes, which are part of the signed
                // content; dropping them would change the digest.
                var signedDocument = new XmlDocument { PreserveWhitespace = true };
                signedDocument.LoadXml(signed);
                var verifier = new XmlDigitalSignatureVerifier();
                verifier.VerifySignature(signedDocument);
                Assert.True(verifier.Verified, verifier.DefaultError?.Description);
            }
        }

        [Fact]
        public void UnknownCertificateNameIsNotSigned()
        {
            var xmlSigner = new XmlDigitalSignatureSigner(TempFile(), new CertificatesManager("No Such Signer"));
            xmlSigner.SignXml(out TextWriter text);

            Assert.False(xmlSigner.Signed);
            Assert.Equal(SignErrorCode.SigningCertificateNotFound, xmlSigner.Error.ErrorCode);
            // Nothing at all is written to the output when the certificate is not found.
            Assert.Equal(string.Empty, text.ToString());
        }

        [Fact]
        public void StripRemovesTheSignature()
        {
            string path = SignedFile(TestPki.QualifiedSigner);
            var xmlSigner = new XmlDigitalSignatureSigner(new CertificatesManager(TestPki.QualifiedSigner));

            // The second strip returns false because no signature is left.
            Assert.True(xmlSigner.StripDigitalSignature(path));
            Assert.Equal(VerifyErrorCode.NoSignature, Verify(path).DefaultError.ErrorCode);
            Assert.False(xmlSigner.StripDigitalSignature(path));
        }
    }
}
