/*
 * XML verifier contract: adds an XmlDocument entry point and XML-specific verifier settings.
 */
using System.Xml;

namespace QUAVOVEX.DigitalSignature
{
    public interface IXMLSignatureVerifier : ISignatureVerifier
    {
        void VerifySignature(XmlDocument xmlDocument);

        XmlDigitalSignatureVerifierSettings VerifierSettings { get; set; }
    }
}
