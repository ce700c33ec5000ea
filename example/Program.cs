/*
 * Runs the library end to end from the command line. It signs the XML file given as the second
 * argument with the certificate named by the first and writes the result beside it. It then
 * verifies that signed file and the PDF given as the third argument. One console handler prints
 * the progress events of the signer and both verifiers, and both verifiers are summarised through
 * their shared ISignatureVerifier interface.
 */
using System;
using System.IO;
using QUAVOVEX.DigitalSignature.DigitalCertificates;
using QUAVOVEX.DigitalSignature.Pdf;
using QUAVOVEX.DigitalSignature.Xml;

namespace QUAVOVEX.DigitalSignature.Example
{
    /// <summary>
    /// Signs an XML file with the certificate found by name, then verifies the signed file and a signed PDF.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Any other argument count prints the usage line and exits with code 2 before any file
            // is touched.
            if (args.Length != 3)
            {
                Console.WriteLine("usage: mono Example.exe <certificate name> <file.xml> <signed.pdf>");
                return 2;
            }

            // ChangeExtension replaces only the last extension, so invoice.xml becomes
            // invoice.signed.xml next to the input.
            string signedXml = Path.ChangeExtension(args[1], ".signed.xml");
            var signer = new XmlDigitalSignatureSigner(args[1], new CertificatesManager(args[0]));
            // The handler is attached before SignXml so that the steps of that call are printed as
            // they happen.
            signer.EventNotify += Print;
            signer.SignXml(signedXml);
            // Error is read only when Signed is false.
            Console.WriteLine("Signed " + signer.Signed + (signer.Signed ? " -> " + signedXml : ": " + signer.Error.ErrorCode + " " + signer.Error.Description));

            var xmlVerifier = new XmlDigitalSignatureVerifier();
            xmlVerifier.EventNotify += Print;
            xmlVerifier.VerifySignature(signedXml);
            Report("XML", xmlVerifier);

            var pdfVerifier = new PDFSignatureVerifier();
            pdfVerifier.EventNotify += Print;
            pdfVerifier.VerifySignature(args[2]);
            Report("PDF", pdfVerifier);
            // The exit code is 0 once the arguments are right, whatever the signing and
            // verification outcomes; those show only in the printed text.
            return 0;
        }

        private static void Print(object sender, NotifyObject e)
        {
            Console.WriteLine("  " + e.NotifyDescription);
        }

        private static void Report(string kind, ISignatureVerifier verifier)
        {
            Console.WriteLine(kind + ": Verified " + verifier.Verified + ", signer " + verifier.SignerCommonName + ", " + verifier.CertificateQualification);
            // A null DefaultError prints none.
            Console.WriteLine("  DefaultError: " + (verifier.DefaultError == null ? "none" : verifier.DefaultError.ErrorCode + " " + verifier.DefaultError.Description));
            foreach (VerifyError error in verifier.ErrorList)
            {
                Console.WriteLine("  Error: " + error.ErrorCode + " " + error.Description);
            }
        }
    }
}
