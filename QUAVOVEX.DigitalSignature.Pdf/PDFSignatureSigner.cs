using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace QUAVOVEX.DigitalSignature.Pdf
{
    /// <summary>
    /// Defines methodology to sign PDF documents.
    /// </summary>
    public class PDFSignatureSigner
    {
    }
}
