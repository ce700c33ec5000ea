/*
 * Chooses the XML-signature method URI and digest URI from the OID of the algorithm that signed
 * the given certificate. The constructor fills three small tables that map SHA1, SHA256 and SHA512
 * to SignatureMethods, DigestMethods and SignatureAlgorithmOid constants. Each getter compares the
 * OID again on every call and indexes the matching table. Any OID other than the three known ones
 * is treated as SHA256.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;


namespace QUAVOVEX.DigitalSignature
{
    public class SignatureMethodNamespace : ISignatureNamespace
    {
        private Dictionary<SignatureAlgorithm, string> signatureNamespaces;

        private Dictionary<SignatureAlgorithm, string> digestNamespaces;

        private Dictionary<SignatureAlgorithm, string> oidValues;

        /// <summary>
        /// Stored without a null check; every getter dereferences it, so it must be non-null before
        /// any call.
        /// </summary>
        private X509Certificate2 certificate;



        /// <summary>
        /// The tables are keyed only by SHA1, SHA256 and SHA512; SignatureAlgorithm.Default has no
        /// entry, so indexing with it would throw KeyNotFoundException.
        /// </summary>
        public SignatureMethodNamespace(X509Certificate2 certificate)
        {
            this.certificate = certificate;

            this.signatureNamespaces = new Dictionary<SignatureAlgorithm, string>();

            this.digestNamespaces = new Dictionary<SignatureAlgorithm, string>();

            this.oidValues = new Dictionary<SignatureAlgorithm, string>();


            //sha1
            signatureNamespaces.Add(SignatureAlgorithm.SHA1, SignatureMethods.SHA1);

            //sha256
            signatureNamespaces.Add(SignatureAlgorithm.SHA256, SignatureMethods.SHA256);

            //sha512
            signatureNamespaces.Add(SignatureAlgorithm.SHA512, SignatureMethods.SHA512);



            //sha1
            digestNamespaces.Add(SignatureAlgorithm.SHA1, DigestMethods.SHA1);

            //sha256
            digestNamespaces.Add(SignatureAlgorithm.SHA256, DigestMethods.SHA256);

            //sha512
            digestNamespaces.Add(SignatureAlgorithm.SHA512, DigestMethods.SHA512);


            //sha1
            oidValues.Add(SignatureAlgorithm.SHA1, SignatureAlgorithmOid.SHA1);

            //sha256
            oidValues.Add(SignatureAlgorithm.SHA256, SignatureAlgorithmOid.SHA256);

            //sha512
            oidValues.Add(SignatureAlgorithm.SHA512, SignatureAlgorithmOid.SHA512);
        }





        /// <summary>
        /// Any OID other than SHA1, SHA256 or SHA512 falls back to the SHA256 identifier, including
        /// non-RSA algorithms, so this lookup never throws.
        /// </summary>
        public string GetSignatureNameSpace()
        {
            string signatureNameSpace = string.Empty;

            // Example: a certificate whose OID equals SignatureAlgorithmOid.SHA512 yields
            // SignatureMethods.SHA512, while an unrecognised OID matches no branch and gets
            // SignatureMethods.SHA256.
            if (certificate.SignatureAlgorithm.Value == SignatureAlgorithmOid.SHA256)
            {
                signatureNameSpace = this.signatureNamespaces[SignatureAlgorithm.SHA256];
            }
            else if (certificate.SignatureAlgorithm.Value == SignatureAlgorithmOid.SHA512)
            {
                signatureNameSpace = this.signatureNamespaces[SignatureAlgorithm.SHA512];
            }
            else if (certificate.SignatureAlgorithm.Value == SignatureAlgorithmOid.SHA1)
            {
                signatureNameSpace = this.signatureNamespaces[SignatureAlgorithm.SHA1];
            }
            else
            {
                signatureNameSpace = this.signatureNamespaces[SignatureAlgorithm.SHA256];
            }

            return signatureNameSpace;
        }


        /// <summary>
        /// Returns the certificate's raw OID even when the namespace lookups fell back to SHA256, so
        /// the two results can disagree.
        /// </summary>
        public string GetOidValue()
        {

            return this.certificate.SignatureAlgorithm.Value;
        }





        public string GetDigestMethodNameSpace()
        {
            string digestMethodNameSpace = string.Empty;

            // Mirrors GetSignatureNameSpace branch for branch, so both getters always pick the
            // same hash for a given certificate; adding an algorithm means changing both.
            if (certificate.SignatureAlgorithm.Value == SignatureAlgorithmOid.SHA256)
            {
                digestMethodNameSpace = this.digestNamespaces[SignatureAlgorithm.SHA256];
            }
            else if (certificate.SignatureAlgorithm.Value == SignatureAlgorithmOid.SHA512)
            {
                digestMethodNameSpace = this.digestNamespaces[SignatureAlgorithm.SHA512];
            }
            else if (certificate.SignatureAlgorithm.Value == SignatureAlgorithmOid.SHA1)
            {
                digestMethodNameSpace = this.digestNamespaces[SignatureAlgorithm.SHA1];
            }
            else
            {
                digestMethodNameSpace = this.digestNamespaces[SignatureAlgorithm.SHA256];
            }

            return digestMethodNameSpace;
        }

    }
}
