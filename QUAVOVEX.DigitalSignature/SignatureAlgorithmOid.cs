/*
 * Signature-algorithm OIDs that SignatureMethodNamespace compares with
 * X509Certificate2.SignatureAlgorithm.Value.
 */
namespace QUAVOVEX.DigitalSignature
{
    public static class SignatureAlgorithmOid
    {
        public const string SHA1= "1.2.840.113549.1.1.5";
        public const string SHA256 = "1.2.840.113549.1.1.11";
        public const string SHA512 = "1.2.840.113549.1.1.13";
    }
}
