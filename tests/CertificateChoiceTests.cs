/*
 * Tests the console certificate chooser and display by swapping Console input and output for
 * in-memory readers and writers. Each test scripts the typed answer and reads what was printed.
 * The redirection is process-wide and is not restored afterwards.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using QUAVOVEX.DigitalSignature.DigitalCertificates;
using Xunit;

namespace QUAVOVEX.DigitalSignature.Tests
{
    public class CertificateChoiceTests
    {
        private static StringWriter UseConsole(string input)
        {
            var output = new StringWriter();
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            return output;
        }

        [Fact]
        public void CertificateIsChosenByItsNumber()
        {
            var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // The typed 2 picks the second listed entry. The test therefore expects the chooser to
            // list the current user's personal store in the same order as this collection, and
            // that store must hold at least two certificates.
            X509Certificate2 second = store.Certificates[1];
            store.Close();
            UseConsole("2\n");

            var manager = new CertificatesManager();

            Assert.True(manager.GetCertificate(), manager.ErrorDescription);
            Assert.Equal(second.Thumbprint, manager.DigitalCertificate.Thumbprint);
        }

        [Fact]
        public void NothingChosenWithoutInput()
        {
            // Empty input makes ReadLine return null, which fails the number parse, so nothing is
            // chosen.
            UseConsole(string.Empty);

            var manager = new CertificatesManager();

            Assert.False(manager.GetCertificate());
            Assert.StartsWith("Ne postoje sertifikati ili sertifikat nije izabran!", manager.ErrorDescription);
        }

        [Fact]
        public void DisplayWritesTheCertificate()
        {
            var output = UseConsole(string.Empty);

            new CertificatesManager(TestPki.QualifiedSigner).DisplayCertificate();

            Assert.Contains("CN=" + TestPki.QualifiedSigner, output.ToString());
        }
    }
}
