/*
 * Finds an X.509 certificate and keeps it in DigitalCertificate, either from a certificate store
 * (by subject substring, or through a selection dialog when no name is given) or from the X509
 * data of an XML signature's KeyInfo. Constructors only set the store and an optional name;
 * nothing is read until GetCertificate or GetCertificateFromKeyInfoElement runs, and
 * PrivateKeyAccessible then checks whatever certificate is stored. The lookup methods catch their
 * exceptions and return false or null with a message in ErrorDescription. That message is only
 * written on failure, so after a later success it can still hold an older one.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;

namespace QUAVOVEX.DigitalSignature.DigitalCertificates
{
    public class CertificatesManager : ICertificatesManager
    {

        /// <summary>
        /// Written only on failure paths and never reset, so check the bool or null result first,
        /// not whether this text is empty.
        /// </summary>
        public string ErrorDescription { get; private set; }

        public string CertificateCommonName { get; private set; }

        public StoreLocation CertificateStoreLocation { get; private set; }

        public StoreName CertificateStoreName { get; private set; }

        public X509Certificate2 DigitalCertificate { get; private set; }

        /// <summary>
        /// No name is set, so GetCertificate will show the selection dialog over the current user's
        /// My store.
        /// </summary>
        public CertificatesManager()
        {
            this.CertificateStoreLocation = StoreLocation.CurrentUser;
            this.CertificateStoreName = StoreName.My;
        }

        public CertificatesManager(string certificateCommonName)
        {
            this.CertificateCommonName = certificateCommonName;
            this.CertificateStoreLocation = StoreLocation.CurrentUser;
            this.CertificateStoreName = StoreName.My;
        }

        /// <summary>
        /// Leaves CertificateCommonName null, so GetCertificate uses the selection dialog over the
        /// given store.
        /// </summary>
        public CertificatesManager(StoreLocation storeLocation, StoreName storeName)
        {
            this.CertificateStoreLocation = storeLocation;
            this.CertificateStoreName = storeName;
        }

        public CertificatesManager(string certificateCommonName, StoreLocation storeLocation, StoreName storeName)
        {
            this.CertificateCommonName = certificateCommonName;
            this.CertificateStoreLocation = storeLocation;
            this.CertificateStoreName = storeName;
        }

        /// <summary>
        /// A null or empty CertificateCommonName shows the dialog; otherwise the store is searched
        /// by name. DigitalCertificate is overwritten on either path, so a failed call leaves it
        /// null, and the result is true exactly when it is non-null.
        /// </summary>
        public bool GetCertificate()
        {
            if (string.IsNullOrEmpty(CertificateCommonName))
            {
                //Get certificate from certificates UI dialog
                DigitalCertificate = GetCertificateFromUI();
                if (DigitalCertificate != null)
                {
                    return true;
                }
            }

            //Get certificate by CN
            else
            {
                DigitalCertificate = GetCertificate(CertificateCommonName);
                if (DigitalCertificate != null)
                {
                    return true;
                }
            }

            return false;
        }

        public bool GetCertificateFromKeyInfoElement(KeyInfo keyElement)
        {
            try
            {
                foreach (var item in keyElement)
                {
                    // Relies on ToString giving the full type name, so every other kind of KeyInfo
                    // clause is passed over.
                    if (item.ToString() == "System.Security.Cryptography.Xml.KeyInfoX509Data")
                    {
                        // Only the first certificate of the first X509Data clause is taken; a
                        // clause with no certificates makes the index throw, and the catch reports
                        // that through ErrorDescription.
                        var certificate = ((KeyInfoX509Data)item).Certificates[0] as X509Certificate2;

                        if (certificate != null)
                        {
                            this.DigitalCertificate = certificate;

                            // Stores the full subject, not just the CN, so a later
                            // GetCertificate() searches the store for that whole string.
                            CertificateCommonName = certificate.Subject;

                            return true;
                        }
                    }
                }

                ErrorDescription = "Certificate not found in KeyInfo elements.";

                return false;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Returns the first store certificate whose Subject contains the argument as a
        /// case-sensitive substring, in enumeration order; e.g. searching "Test" also matches
        /// "CN=Test Signer 2", so a short name can pick an unintended certificate.
        /// </summary>
        private X509Certificate2 GetCertificate(string certificateSubject)
        {
            try
            {
                X509Store store = new X509Store(CertificateStoreName, CertificateStoreLocation);

                // OpenExistingOnly turns a missing store into an exception, which the catch
                // reports, instead of creating an empty store.
                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                X509Certificate2Enumerator certEnumerator = store.Certificates.GetEnumerator();

                while (certEnumerator.MoveNext())
                {
                    var certificate = certEnumerator.Current;

                    if (certificate.Subject.Contains(certificateSubject))
                    {
                        return certificate;
                    }
                }

                ErrorDescription = "Certificate " + CertificateCommonName + " not found";

                return null;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                return null;
            }
        }

        private X509Certificate2 GetCertificateFromUI()
        {
            try
            {
                X509Store store = new X509Store(CertificateStoreName, CertificateStoreLocation);

                store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);

                // SingleSelection lets the user pick at most one certificate; cancelling or an
                // empty store yields an empty collection, handled below.
                X509Certificate2Collection certCollection = X509Certificate2UI.SelectFromCollection(store.Certificates, "Izaberite X509 sertifikat", "Izaberite sertifikat...", X509SelectionFlag.SingleSelection);

                if (certCollection.Count > 0)
                {
                    return certCollection[0];
                }

                ErrorDescription = "Ne postoje sertifikati ili sertifikat nije izabran! => StoreLocation: " + CertificateStoreLocation + ", StoreName: " + CertificateStoreName;

                return null;
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Needs a certificate from one of the Get methods first. Reading PrivateKey makes the key
        /// load, so if loading throws, the catch returns false; the value itself is not used.
        /// </summary>
        public bool PrivateKeyAccessible()
        {
            try
            {
                if (DigitalCertificate != null)
                {
                    if (DigitalCertificate.HasPrivateKey)
                    {
                        AsymmetricAlgorithm key = DigitalCertificate.PrivateKey;

                        return true;
                    }
                    else
                    {
                        ErrorDescription = "Sertifikat ne sadrži privatni ključ.";

                        return false;
                    }
                }
                else
                {
                    ErrorDescription = "Certificate instance not set to an object.";

                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorDescription = ex.Message;

                return false;
            }
        }

        /// <summary>
        /// Swallows every exception, so a failed display is silent.
        /// </summary>
        public static void DisplayCertificate(X509Certificate2 certificate)
        {
            try
            {
                X509Certificate2UI.DisplayCertificate(certificate);
            }
            catch { }
        }

        /// <summary>
        /// Runs GetCertificate again, which repeats the store lookup or dialog and replaces
        /// DigitalCertificate before showing it; any error is swallowed.
        /// </summary>
        public void DisplayCertificate()
        {
            try
            {

                if (GetCertificate())
                {
                    X509Certificate2UI.DisplayCertificate(this.DigitalCertificate);
                }

            }
            catch { }
        }
    }
}
