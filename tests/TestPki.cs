/*
 * Locates the files of the test PKI and loads its certificates. The name constants are what tests
 * compare against subjects and issuers.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace QUAVOVEX.DigitalSignature.Tests
{
    /// <summary>
    /// The throwaway PKI that make-pki.sh makes and puts into the user's stores.
    /// </summary>
    public static class TestPki
    {
        public const string QualifiedSigner = "Test Qualified Signer";
        public const string UnqualifiedSigner = "Test Unqualified Signer";
        public const string RevokedSigner = "Test Revoked Signer";
        public const string Ca = "Test Signature CA";
        public const string Password = "test";

        /// <summary>
        /// TEST_PKI_DIR is used when set; otherwise a directory under .cache in the user's profile
        /// is used.
        /// </summary>
        public static readonly string Dir = Environment.GetEnvironmentVariable("TEST_PKI_DIR")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache", "signature-test-pki");

        public static string File(string name) => Path.Combine(Dir, name);

        /// <summary>
        /// Loads a certificate file from that directory without a password, so it serves the public
        /// certificate files.
        /// </summary>
        public static X509Certificate2 Certificate(string name) => new X509Certificate2(File(name));
    }
}
