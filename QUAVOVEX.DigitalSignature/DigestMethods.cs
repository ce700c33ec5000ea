/*
 * XML digest-method URIs per hash; SignatureMethodNamespace picks one from a certificate's
 * signature-algorithm OID.
 */
namespace QUAVOVEX.DigitalSignature
{
    public static class DigestMethods
    {
        public const string SHA512 = "http://www.w3.org/2001/04/xmlenc#sha512";
        public const string SHA256 = "http://www.w3.org/2001/04/xmlenc#sha256";
        public const string SHA1 = "http://www.w3.org/2000/09/xmldsig#sha1";
    }
}
