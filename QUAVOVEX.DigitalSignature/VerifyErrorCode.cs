/*
 * Verification outcome codes. Apart from NoError they lie between 801 and 840 with gaps, and
 * declaration order differs from value order, so rely on names or numbers, not position.
 */
namespace QUAVOVEX.DigitalSignature
{
    public enum VerifyErrorCode
    {
            NoError = 0,
            SignatureNotValid = 801,
            NoSignature = 802,
            MultipleSignatures = 803,
            RevocationStatusUnknown = 804,
            CertifivateRevoked = 805,
            CertifivateNotTimeValid = 806,
            CertificateRootUntrusted = 807,
            ExceptionError = 808,

            CertificateNotValid = 812,

            PartialChain = 813,
            ChainNotBuilt = 814,

            /// <summary>
            /// Declared after 814 but valued 810.
            /// </summary>
            CertificateNotIncludedInSignature = 810,

            CertificateNotQualified = 820,

            CertificateStatusNotChecked = 830,

            CRLListNotValid = 831,

            DocumentNotValid = 839,

            Other = 840

    }
}
