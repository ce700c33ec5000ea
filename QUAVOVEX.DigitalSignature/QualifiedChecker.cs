/*
 * Treats a certificate as qualified when any of its extensions has the OID in qualifyOidValue; the
 * extension's content is not read.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace QUAVOVEX.DigitalSignature
{
    public class QualifiedChecker : IQualifiedChecker
    {

        private const string qualifyOidValue = "1.3.6.1.5.5.7.1.3";

        public bool IsQualified(X509Certificate2 x509Certificate)
        {
            bool certificateIsQualified = false;

            X509ExtensionEnumerator enumerator = x509Certificate.Extensions.GetEnumerator();

            while (enumerator.MoveNext())
            {
                // Exact ordinal match on the OID's dotted value; the first hit ends the scan.
                if (enumerator.Current.Oid.Value.Equals(qualifyOidValue))
                {
                    certificateIsQualified = true;

                    break;
                }
            }

            return certificateIsQualified;
        }
    }



}
