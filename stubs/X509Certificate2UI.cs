// Stand-in for Windows' certificate dialogs (System.Security's X509Certificate2UI), which Mono does not
// have: compiled into QUAVOVEXDigitalSignature only where the OS is not Windows. The selection lists the
// certificates on the console and reads the chosen number; the display writes the certificate as text.
using System;
using System.Security.Cryptography.X509Certificates;

namespace QUAVOVEX.DigitalSignature.DigitalCertificates
{
    internal static class X509Certificate2UI
    {
        /// <summary>
        /// Anything but a listed number chooses nothing, as a cancelled dialog does.
        /// </summary>
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            Console.WriteLine(title);
            Console.WriteLine(message);
            for (int i = 0; i < certificates.Count; i++)
            {
                Console.WriteLine((i + 1) + ". " + certificates[i].Subject);
            }

            var chosen = new X509Certificate2Collection();
            if (int.TryParse(Console.ReadLine(), out int number) && number >= 1 && number <= certificates.Count)
            {
                chosen.Add(certificates[number - 1]);
            }
            return chosen;
        }

        public static void DisplayCertificate(X509Certificate2 certificate)
        {
            Console.WriteLine(certificate.ToString(true));
        }
    }
}
