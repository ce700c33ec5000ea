/*
 * Covers the XML verifier's failure cases one by one, plus a prefixed signature, the not-qualified
 * suppression switch and the exact sequence of progress events for a successful check. Files come
 * from XmlSignatureTests' helpers, which are imported statically. FailureOf is the shared check
 * that a failed verification is reported consistently, and the PDF tests use it too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text.RegularExpressions;
using System.Xml;
using QUAVOVEX.DigitalSignature.DigitalCertificates;
using QUAVOVEX.DigitalSignature.Xml;
using Xunit;
using static QUAVOVEX.DigitalSignature.Tests.XmlSignatureTests;

namespace QUAVOVEX.DigitalSignature.Tests
{
    public class XmlVerifierCaseTests
    {
        /// <summary>
        /// Checks the reporting rule for any failure: Verified is false and DefaultError is one of
        /// the entries of ErrorList. The returned code is what each test compares.
        /// </summary>
        internal static VerifyErrorCode FailureOf(ISignatureVerifier verifier)
        {
            Assert.False(verifier.Verified);
            Assert.Contains(verifier.DefaultError, verifier.ErrorList);
            return verifier.DefaultError.ErrorCode;
        }

        [Fact]
        public void DocumentAlteredAfterSigningIsNotValid()
        {
            string path = SignedFile(TestPki.QualifiedSigner);
            // Changing the amount text after signing alters signed content while leaving the
            // document well-formed.
            File.WriteAllText(path, File.ReadAllText(path).Replace("12.50", "99.50"));

            var verifier = new XmlDigitalSignatureVerifier();
            // Goes through the Stream overload of VerifySignature.
            verifier.VerifySignature(File.OpenRead(path));

            Assert.Equal(VerifyErrorCode.SignatureNotValid, FailureOf(verifier));
        }

        [Fact]
        public void SignatureCountIsChecked()
        {
            Assert.Equal(VerifyErrorCode.NoSignature, FailureOf(Verify(TempFile())));

            // Signing an already signed file adds a second signature; verification refuses it but
            // still counts both.
            var twice = Verify(SignedFile(TestPki.QualifiedSigner, SignedFile(TestPki.QualifiedSigner)));
            Assert.Equal(VerifyErrorCode.MultipleSignatures, FailureOf(twice));
            Assert.Equal(2, twice.DigitalSignaturesCount);
        }

        [Fact]
        public void SignatureWithoutX509KeyInfoHasNoCertificate()
        {
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(SignedFile(TestPki.QualifiedSigner));
            XmlNode keyInfo = document.GetElementsByTagName("KeyInfo")[0];
            // Removing KeyInfo leaves the signature without the embedded X.509 certificate that
            // the verifier reads.
            keyInfo.ParentNode.RemoveChild(keyInfo);

            var verifier = new XmlDigitalSignatureVerifier();
            verifier.VerifySignature(document);

            Assert.Equal(VerifyErrorCode.CertificateNotIncludedInSignature, FailureOf(verifier));
        }

        [Fact]
        public void PrefixedSignatureIsVerifiedAndStripped()
        {
            string path = SignedFile(TestPki.QualifiedSigner);
            string xml = File.ReadAllText(path);
            int start = xml.IndexOf("<Signature ", StringComparison.Ordinal);
            int end = xml.IndexOf("</Signature>", StringComparison.Ordinal) + "</Signature>".Length;
            // The regex prefixes every start and end tag name in the cut-out Signature element, so
            // <SignedInfo> becomes <ds:SignedInfo> and </Signature> becomes </ds:Signature>. The
            // default namespace declaration becomes the ds one, so the elements keep their
            // namespace.
            string signature = Regex.Replace(xml.Substring(start, end - start), "<(/?)(\\w)", "<$1ds:$2").Replace("xmlns=", "xmlns:ds=");
            var document = new XmlDocument { PreserveWhitespace = true };
            document.LoadXml(xml.Substring(0, start) + signature + xml.Substring(end));

            // The prefix is part of the canonical SignedInfo, so its signature value is made anew.
            var signedInfo = new XmlDocument { PreserveWhitespace = true };
            // SignedInfo is loaded on its own and canonicalized with XmlDsigC14NTransform. Signing
            // with SHA-256 and PKCS#1 padding matches the method written for the qualified signer.
            signedInfo.LoadXml(document.GetElementsByTagName("ds:SignedInfo")[0].OuterXml);
            var c14n = new XmlDsigC14NTransform();
            c14n.LoadInput(signedInfo);
            byte[] canonical = ((MemoryStream)c14n.GetOutput()).ToArray();
            RSA key = new X509Certificate2(TestPki.File("qualified.pfx"), TestPki.Password).GetRSAPrivateKey();
            document.GetElementsByTagName("ds:SignatureValue")[0].InnerText = Convert.ToBase64String(key.SignData(canonical, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            document.Save(path);

            var verifier = Verify(path);
            Assert.True(verifier.Verified, verifier.DefaultError?.Description);

            // Stripping must find the signature under its ds prefix as well.
            Assert.True(new XmlDigitalSignatureSigner(new CertificatesManager(TestPki.QualifiedSigner)).StripDigitalSignature(path));
            Assert.Equal(VerifyErrorCode.NoSignature, FailureOf(Verify(path)));
        }

        [Fact]
        public void UnloadableDocumentIsNotValid()
        {
            // Text that is not XML cannot be loaded, and it is reported as DocumentNotValid rather
            // than as a missing signature.
            Assert.Equal(VerifyErrorCode.DocumentNotValid, FailureOf(Verify(TempFile("not xml <"))));
        }

        [Fact]
        public void NotQualifiedSignerFailsUnlessSuppressed()
        {
            string path = SignedFile(TestPki.UnqualifiedSigner);

            var strict = Verify(path);
            Assert.Equal(VerifyErrorCode.CertificateNotQualified, FailureOf(strict));
            // The qualification result is the same whether or not the error is suppressed;
            // suppression changes only the verdict.
            Assert.Equal(CertificateQualification.CertificateNotQualified, strict.CertificateQualification);

            var lenient = Verify(path, supressNotQualified: true);
            Assert.True(lenient.Verified, lenient.DefaultError?.Description);
            Assert.Equal(CertificateQualification.CertificateNotQualified, lenient.CertificateQualification);
        }

        [Fact]
        public void RevokedSignerIsReported()
        {
            var verifier = Verify(SignedFile(TestPki.RevokedSigner));

            Assert.Equal(VerifyErrorCode.CertifivateRevoked, FailureOf(verifier));
        }

        [Fact]
        public void EventNotifyReportsTheSteps()
        {
            var steps = new List<string>();
            var verifier = new XmlDigitalSignatureVerifier();
            // The handler must be attached before VerifySignature to capture every step.
            verifier.EventNotify += (sender, e) => steps.Add(e.NotifyDescription);

            verifier.VerifySignature(SignedFile(TestPki.QualifiedSigner));

            var expected = new[] { Messages.LoadingDocument, Messages.GettingSignatureNode, Messages.LoadingSignatureNode,
                Messages.LoadingX509Certificate, Messages.QualifiedCertificateCheck, Messages.X509CertificateIsQualified,
                Messages.BuildingX509Chain, Messages.X509ChainBuilt, Messages.X509CheckingStatusMessages,
                Messages.X509CertificateValid, Messages.SignatureValid };
            // The order matters: the certificate is checked for qualification before the chain is
            // built and its status messages are checked, and the signature result comes last.
            Assert.Equal(expected, steps);
        }
    }
}
