/*
 * Signs XML with the certificate found through CertificatesManager, writing to a stream, text
 * writer, XML writer or file path; Signed and Error report the outcome and EventNotify reports
 * progress.
 */
using System.IO;
using System.Xml;

namespace QUAVOVEX.DigitalSignature
{
    public interface IXmlDigitalSignatureSigner
    {

        event EventNotifyDelegate EventNotify;

        DigitalCertificates.ICertificatesManager CertificatesManager { get; }


        SignError Error { get; }

        bool Signed { get; }

        bool PreserveWhiteSpace { get; set; }


        void SignXml(out Stream outStream);
        void SignXml(out TextWriter outText);
        void SignXml(out XmlWriter outXmlWriter);

        void SignXml(string destinationPath);


        bool StripDigitalSignature(string file);

    }
}
