/*
 * Immutable verification error pairing a text with a code; the parameterless form gives NoError
 * and a null Description.
 */
namespace QUAVOVEX.DigitalSignature
{
    public class VerifyError
    {
        public VerifyErrorCode ErrorCode { get; }
        public string Description { get; }


        public VerifyError() { }


        public VerifyError(string description, VerifyErrorCode code)
        {
            this.Description = description;

            this.ErrorCode = code;
        }
    }
}
