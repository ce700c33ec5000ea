/*
 * Builds a certificate chain under a policy; BuildChain must run before GetErrorList, which
 * reports that build's failures.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;


namespace QUAVOVEX.DigitalSignature
{
    public interface IX509ChainBuilder
    {
        X509ChainPolicy ChainPolicy { get; }


        bool BuildChain(X509Certificate2 x509Certificate);



        IEnumerable<VerifyError> GetErrorList();
    }
}
