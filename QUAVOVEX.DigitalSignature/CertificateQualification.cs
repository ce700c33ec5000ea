/*
 * Three-state result of a qualified-certificate check; NotChecked means no check result exists.
 */
namespace QUAVOVEX.DigitalSignature
{
    public enum CertificateQualification
    {
        CertificateNotQualified = 0,
        CertificateQualified = 1,
        NotChecked = 2
    }
}
