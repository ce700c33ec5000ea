/*
 * RSA signature-method URIs per hash, chosen by SignatureMethodNamespace together with the
 * matching DigestMethods entry.
 */
namespace QUAVOVEX.DigitalSignature
{
    public static class SignatureMethods
    {
        public const string SHA512 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha512";
        public const string SHA256 = "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256";
        public const string SHA1 = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";
    }
}
