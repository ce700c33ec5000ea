/*
 * Verifies PDFs made by PdfTestFile with a PDF verifier that also demands a qualified certificate.
 * It checks the success case through each input overload and checks each failure code. The failure
 * helper reuses the XML tests' FailureOf, so PDF failures must meet the same rule: not verified,
 * with DefaultError among ErrorList.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using QUAVOVEX.DigitalSignature.Pdf;
using Xunit;

namespace QUAVOVEX.DigitalSignature.Tests
{
    public class PdfSignatureTests
    {
        /// <summary>
        /// Each call makes fresh settings. revocationMode overrides only the chain policy's
        /// revocation mode and leaves the default otherwise.
        /// </summary>
        private static PDFSignatureVerifier Verifier(X509RevocationMode? revocationMode = null)
        {
            var settings = new PdflDigitalSignatureVerifierSettings { CheckQualifiedCertificate = true };
            if (revocationMode.HasValue)
            {
                settings.ChainPolicy.RevocationMode = revocationMode.Value;
            }
            return new PDFSignatureVerifier(settings);
        }

        private static VerifyErrorCode FailureOf(byte[] pdf, X509RevocationMode? revocationMode = null)
        {
            var verifier = Verifier(revocationMode);
            verifier.VerifySignature(pdf);
            return XmlVerifierCaseTests.FailureOf(verifier);
        }

        [Fact]
        public void SignedPdfVerifiesThroughEveryOverload()
        {
            byte[] pdf = PdfTestFile.Signed("qualified.pfx");
            string path = TestPki.File("signed.pdf");
            File.WriteAllBytes(path, pdf);

            // Byte array, file path and stream inputs must all give the same result. A new
            // verifier per overload keeps the results of one run out of the next.
            var overloads = new Action<PDFSignatureVerifier>[]
            {
                v => v.VerifySignature(pdf),
                v => v.VerifySignature(path),
                v => v.VerifySignature(new MemoryStream(pdf)),
            };
            foreach (var verify in overloads)
            {
                var verifier = Verifier();
                verify(verifier);

                Assert.True(verifier.Verified, verifier.DefaultError?.Description);
                Assert.Empty(verifier.ErrorList);
                Assert.Equal(1, verifier.DigitalSignaturesCount);
                Assert.Equal(PdfTestFile.FieldName, verifier.SignatureName);
                Assert.Equal(TestPki.QualifiedSigner, verifier.SignerCommonName);
                Assert.Equal("CN=" + TestPki.Ca, verifier.Issuer);
                Assert.Equal(PdfTestFile.Reason, verifier.SignatureReason);
                Assert.Equal(PdfTestFile.Location, verifier.SignatureLocation);
                Assert.Equal(PdfTestFile.Contact, verifier.SignatureContact);
                // Exact equality holds because SignDate is kept to whole seconds, the resolution
                // that a PDF date string stores.
                Assert.Equal(PdfTestFile.SignDate, verifier.SignatureDate);
                Assert.True(verifier.WholeDocumentIsSigned);
                Assert.Equal(CertificateQualification.CertificateQualified, verifier.CertificateQualification);
            }
        }

        [Fact]
        public void VerifierReportsEachFailure()
        {
            Assert.Equal(VerifyErrorCode.NoSignature, FailureOf(PdfTestFile.Unsigned()));
            Assert.Equal(VerifyErrorCode.CertificateNotQualified, FailureOf(PdfTestFile.Signed("unqualified.pfx")));
            Assert.Equal(VerifyErrorCode.CertifivateRevoked, FailureOf(PdfTestFile.Signed("revoked.pfx")));
            // The qualified signer fails when revocation checking is turned off, because an
            // unchecked status is itself a failure code.
            Assert.Equal(VerifyErrorCode.CertificateStatusNotChecked, FailureOf(PdfTestFile.Signed("qualified.pfx"), X509RevocationMode.NoCheck));

            byte[] altered = PdfTestFile.Signed("qualified.pfx");
            // ISO-8859-1 maps each byte to one char, so a string index is also the byte offset in
            // the PDF.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(altered);
            int producer = text.IndexOf("/Producer(", StringComparison.Ordinal) + "/Producer(".Length;
            // Flipping the low bit of the first byte of the Producer value changes content covered
            // by the signature without breaking the file's structure.
            altered[producer] ^= 0x01;
            Assert.Equal(VerifyErrorCode.SignatureNotValid, FailureOf(altered));
        }

        [Fact]
        public void NotQualifiedSignerPassesWhenSuppressed()
        {
            var verifier = Verifier();
            // Suppression lets verification pass, but the qualification result is still reported
            // as not qualified.
            verifier.SupressErrorOnNotQualifiedCertificate = true;
            verifier.VerifySignature(PdfTestFile.Signed("unqualified.pfx"));

            Assert.True(verifier.Verified, verifier.DefaultError?.Description);
            Assert.Equal(CertificateQualification.CertificateNotQualified, verifier.CertificateQualification);
        }

        [Fact]
        public void IntermediateInTheSignatureReachesTheRootStore()
        {
            var verifier = Verifier();
            // With the store name set to Root, a signature whose chain carries an intermediate
            // certificate still verifies.
            verifier.VerifierSettings.CertificateStoreName = StoreName.Root;
            verifier.VerifySignature(PdfTestFile.Signed("intermediated.pfx"));

            Assert.True(verifier.Verified, verifier.DefaultError?.Description);
        }
    }
}
