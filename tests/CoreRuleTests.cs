/*
 * Checks the rules underneath signing and verification: which signature and digest URIs a
 * certificate maps to, how a certificate is judged qualified, and how X.509 chain statuses turn
 * into VerifyError codes and texts. The certificates are read from the test PKI directory. The
 * chain results depend on that PKI being placed in the user's stores.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Xunit;

namespace QUAVOVEX.DigitalSignature.Tests
{
    public class CoreRuleTests
    {
        [Fact]
        public void SignatureMethodFollowsTheCertificateSignatureOid()
        {
            var sha256 = new SignatureMethodNamespace(TestPki.Certificate("qualified.pem"));
            Assert.Equal(SignatureMethods.SHA256, sha256.GetSignatureNameSpace());
            Assert.Equal(DigestMethods.SHA256, sha256.GetDigestMethodNameSpace());

            // This certificate carries the signature OID asserted last, and the URIs expected for
            // it are still the SHA-256 ones.
            var sha384 = new SignatureMethodNamespace(TestPki.Certificate("selfsigned.cer"));
            Assert.Equal(SignatureMethods.SHA256, sha384.GetSignatureNameSpace());
            Assert.Equal(DigestMethods.SHA256, sha384.GetDigestMethodNameSpace());
            Assert.Equal("1.2.840.113549.1.1.12", sha384.GetOidValue());

            // The unqualified signer's signed file shows the method chosen at signing time: its
            // first SignatureMethod and DigestMethod carry the SHA-512 URIs.
            var signed = new XmlDocument();
            signed.Load(XmlSignatureTests.SignedFile(TestPki.UnqualifiedSigner));
            Assert.Equal(SignatureMethods.SHA512, ((XmlElement)signed.GetElementsByTagName("SignatureMethod")[0]).GetAttribute("Algorithm"));
            Assert.Equal(DigestMethods.SHA512, ((XmlElement)signed.GetElementsByTagName("DigestMethod")[0]).GetAttribute("Algorithm"));
        }

        [Fact]
        public void QualifiedMarkerIsTheQcStatementsExtension()
        {
            var checker = new QualifiedChecker();

            Assert.True(checker.IsQualified(TestPki.Certificate("qualified.pem")));
            Assert.False(checker.IsQualified(TestPki.Certificate("unqualified.pem")));
        }

        /// <summary>
        /// Builds the chain under the default XML verifier chain policy unless one is given. It
        /// also checks that BuildChain's result agrees with the error list: the chain is valid
        /// exactly when no errors were collected.
        /// </summary>
        private static VerifyError[] ChainErrors(string certificate, X509ChainPolicy policy = null)
        {
            var builder = new X509ChainBuilder(policy ?? new XmlDigitalSignatureVerifierSettings().ChainPolicy);
            bool valid = builder.BuildChain(TestPki.Certificate(certificate));
            var errors = builder.GetErrorList().ToArray();
            Assert.Equal(valid, errors.Length == 0);
            return errors;
        }

        [Fact]
        public void ChainStatusesMapToCodesAndTexts()
        {
            Assert.Empty(ChainErrors("qualified.pem"));

            Assert.Contains(ChainErrors("revoked.pem"), e => e.ErrorCode == VerifyErrorCode.CertifivateRevoked);

            var policy = new XmlDigitalSignatureVerifierSettings().ChainPolicy;
            // Moving the verification time fifty years ahead places it after the certificate's
            // validity period.
            policy.VerificationTime = DateTime.Now.AddYears(50);
            Assert.Contains(ChainErrors("qualified.pem", policy), e => e.ErrorCode == VerifyErrorCode.CertifivateNotTimeValid);

            // Single also proves that the root-untrusted status is reported exactly once, and its
            // description is the shared message followed by a space and further text.
            var untrusted = ChainErrors("selfsigned.cer").Single(e => e.ErrorCode == VerifyErrorCode.CertificateRootUntrusted);
            Assert.StartsWith(Messages.UntrustedRoot + " ", untrusted.Description);

            // A certificate in ExtraStore can help complete a chain, but ExtraStore does not make
            // a root trusted, so the untrusted status remains. Revocation checking is off, so only
            // trust is at stake.
            var withRoot = new XmlDigitalSignatureVerifierSettings().ChainPolicy;
            withRoot.RevocationMode = X509RevocationMode.NoCheck;
            withRoot.ExtraStore.Add(TestPki.Certificate("selfsigned.cer"));
            Assert.Contains(ChainErrors("untrusted.pem", withRoot), e => e.ErrorCode == VerifyErrorCode.CertificateRootUntrusted);
        }
    }
}
