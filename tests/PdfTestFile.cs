/*
 * Builds test PDFs in memory. Unsigned makes a one-page document. Signed loads a PKCS#12 file of
 * the test PKI with BouncyCastle and signs that document with its key and chain. The Reason,
 * Location, Contact, field name and date it writes are public, so tests can compare them with what
 * a verifier reads back.
 */
using System;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Pkcs;

namespace QUAVOVEX.DigitalSignature.Tests
{
    /// <summary>
    /// Makes a one-page PDF and signs it through iTextSharp.LGPLv2.Core with a signer of the test PKI.
    /// </summary>
    public static class PdfTestFile
    {
        public const string Reason = "Approval";
        public const string Location = "Belgrade";
        public const string Contact = "signer@example.test";
        public const string FieldName = "Signature1";
        /// <summary>
        /// Drops fractional seconds, so 14:03:27.812 becomes 14:03:27 and the value survives a
        /// round trip through a PDF date. It is set once, so every test sees the same value.
        /// </summary>
        public static readonly DateTime SignDate = DateTime.Now.Date.AddSeconds((int)DateTime.Now.TimeOfDay.TotalSeconds);

        public static byte[] Unsigned()
        {
            var output = new MemoryStream();
            var document = new Document();
            PdfWriter.GetInstance(document, output);
            document.Open();
            document.Add(new Paragraph("Test document"));
            document.Close();
            return output.ToArray();
        }

        public static byte[] Signed(string pfxName)
        {
            var store = new Pkcs12StoreBuilder().Build();
            using (var pfx = File.OpenRead(TestPki.File(pfxName)))
            {
                store.Load(pfx, TestPki.Password.ToCharArray());
            }
            // The first alias holding a private key is the signer, and the certificates of its
            // chain go into the signature.
            string alias = store.Aliases.First(store.IsKeyEntry);
            var chain = store.GetCertificateChain(alias).Select(entry => entry.Certificate).ToArray();

            var output = new MemoryStream();
            // '\0' keeps the source PDF's version.
            PdfStamper stamper = PdfStamper.CreateSignature(new PdfReader(Unsigned()), output, '\0');
            PdfSignatureAppearance appearance = stamper.SignatureAppearance;
            appearance.SetCrypto(store.GetKey(alias).Key, chain, null, PdfSignatureAppearance.WincerSigned);
            appearance.Reason = Reason;
            appearance.Location = Location;
            appearance.Contact = Contact;
            appearance.SignDate = SignDate;
            // Places a visible field on page 1 under the name that tests expect as SignatureName.
            appearance.SetVisibleSignature(new Rectangle(100, 100, 250, 150), 1, FieldName);
            // Closing the stamper writes the signature into output; the bytes are only complete
            // after this.
            stamper.Close();
            return output.ToArray();
        }
    }
}
