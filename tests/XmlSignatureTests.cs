using System.IO;
using System.Xml;
using QUAVOVEX.DigitalSignature.DigitalCertificates;
using QUAVOVEX.DigitalSignature.Xml;
using Xunit;

namespace QUAVOVEX.DigitalSignature.Tests
{
    public class XmlSignatureTests
    {
        private const string Sample = "<invoice id=\"7\">\n  <amount>12.50</amount>\n</invoice>";

        private static string TempFile(string content = Sample)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, content);
            return path;
        }

        private static string SignedFile(string signer)
        {
            string path = TempFile();
            var signerObject = new XmlDigitalSignatureSigner(path, new CertificatesManager(signer));
            signerObject.SignXml(path);
            Assert.True(signerObject.Signed, signerObject.Error?.Description);
            return path;
        }

        [Fact]
        public void SignedFileVerifiesWithDefaultSettings()
        {
            string path = SignedFile(TestPki.QualifiedSigner);

            var verifier = new XmlDigitalSignatureVerifier();
            verifier.VerifySignature(path);

            Assert.True(verifier.Verified, verifier.DefaultError?.Description);
            Assert.Empty(verifier.ErrorList);
            Assert.Equal(TestPki.QualifiedSigner, verifier.SignerCommonName);
            Assert.Equal(CertificateQualification.CertificateQualified, verifier.CertificateQualification);
        }
    }
}
