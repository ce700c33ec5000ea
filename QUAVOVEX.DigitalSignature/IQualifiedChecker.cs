/*
 * Decides whether a certificate counts as qualified; QualifiedChecker implements it.
 */
using System.Security.Cryptography.X509Certificates;


namespace QUAVOVEX.DigitalSignature
{
    public interface IQualifiedChecker
    {
        bool IsQualified( X509Certificate2 x509Certificate);
    }
}
