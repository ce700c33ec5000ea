/*
 * Hash choices; Default has no entry in SignatureMethodNamespace's tables.
 */
namespace QUAVOVEX.DigitalSignature
{
    public enum SignatureAlgorithm
    {
        SHA1,
        SHA256,
        SHA512,
        Default

    }
}
