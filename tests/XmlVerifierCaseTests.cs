using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using QUAVOVEX.DigitalSignature.DigitalCertificates;
using QUAVOVEX.DigitalSignature.Xml;
using Xunit;
using static QUAVOVEX.DigitalSignature.Tests.XmlSignatureTests;

namespace QUAVOVEX.DigitalSignature.Tests
{
    public class XmlVerifierCaseTests
    {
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
            File.WriteAllText(path, File.ReadAllText(path).Replace("12.50", "99.50"));

            var verifier = new XmlDigitalSignatureVerifier();
            verifier.VerifySignature(File.OpenRead(path));

            Assert.Equal(VerifyErrorCode.SignatureNotValid, FailureOf(verifier));
        }

        [Fact]
        public void SignatureCountIsChecked()
        {
            Assert.Equal(VerifyErrorCode.NoSignature, FailureOf(Verify(TempFile())));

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
            keyInfo.ParentNode.RemoveChild(keyInfo);

            var verifier = new XmlDigitalSignatureVerifier();
            verifier.VerifySignature(document);

            Assert.Equal(VerifyErrorCode.CertificateNotIncludedInSignature, FailureOf(verifier));
        }

        [Fact]
        public void UnloadableDocumentIsNotValid()
        {
            Assert.Equal(VerifyErrorCode.DocumentNotValid, FailureOf(Verify(TempFile("not xml <"))));
        }

        [Fact]
        public void NotQualifiedSignerFailsUnlessSuppressed()
        {
            string path = SignedFile(TestPki.UnqualifiedSigner);

            var strict = Verify(path);
            Assert.Equal(VerifyErrorCode.CertificateNotQualified, FailureOf(strict));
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
            verifier.EventNotify += (sender, e) => steps.Add(e.NotifyDescription);

            verifier.VerifySignature(SignedFile(TestPki.QualifiedSigner));

            var expected = new[] { Messages.LoadingDocument, Messages.GettingSignatureNode, Messages.LoadingSignatureNode,
                Messages.LoadingX509Certificate, Messages.QualifiedCertificateCheck, Messages.X509CertificateIsQualified,
                Messages.BuildingX509Chain, Messages.X509ChainBuilt, Messages.X509CheckingStatusMessages,
                Messages.X509CertificateValid, Messages.SignatureValid };
            Assert.Equal(expected, steps);
        }
    }
}
