/*
 * Signing outcomes; NoError is zero, so it is the default value.
 */
namespace QUAVOVEX.DigitalSignature
{
    public enum SignErrorCode
    {
        NoError = 0,
        SigningCertificateNotFound = 1,
        ExceptionError = 2
    }
}
