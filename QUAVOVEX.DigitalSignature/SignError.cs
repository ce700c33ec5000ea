/*
 * Immutable signing error; the parameterless form leaves ErrorCode at NoError and Description
 * null.
 */
namespace QUAVOVEX.DigitalSignature
{
    public class SignError
    {
        



        public SignErrorCode ErrorCode { get; }

        public string Description { get; }


        public SignError()
        {

        }

        public SignError(string description, SignErrorCode code)
        {
            this.Description = description;

            this.ErrorCode = code;
        }

    }
}
