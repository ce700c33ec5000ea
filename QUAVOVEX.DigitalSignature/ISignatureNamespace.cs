/*
 * Supplies signature-method URI, digest-method URI and algorithm OID for one certificate.
 */
namespace QUAVOVEX.DigitalSignature
{
    public interface ISignatureNamespace
    {
        string GetSignatureNameSpace();

        string GetDigestMethodNameSpace();

        string GetOidValue();
    }
}
