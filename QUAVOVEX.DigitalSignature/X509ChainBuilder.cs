/*
 * Wraps one reusable X509Chain. BuildChain runs a build under the current policy and remembers
 * whether it succeeded; GetErrorList turns that build's status entries into VerifyError items,
 * then resets the chain. The calls must come in that order, and the instance holds state between
 * them, so interleaving two certificates on one instance mixes their results.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;


namespace QUAVOVEX.DigitalSignature
{
    public class X509ChainBuilder : IX509ChainBuilder
    {

        /// <summary>
        /// Created once and reused for every build; Reset in GetErrorList clears its status between
        /// builds.
        /// </summary>
        private X509Chain chain;

        /// <summary>
        /// Result of the last BuildChain; GetErrorList reads chain statuses only when it is false.
        /// </summary>
        private bool certificateValidUnderPolicy;

        /// <summary>
        /// Returns the chain's live policy object, so changes to it apply to the next BuildChain.
        /// </summary>
        public X509ChainPolicy ChainPolicy => this.chain.ChainPolicy;


        /// <summary>
        /// A null policy keeps the chain's default policy.
        /// </summary>
        public X509ChainBuilder(X509ChainPolicy chainPolicy = null)
        {
            this.chain = new X509Chain();

            if(chainPolicy != null)
            {
                this.chain.ChainPolicy = chainPolicy;
            }

        }


        public bool BuildChain(X509Certificate2 x509Certificate)
        {
            // Build returns false when the chain is invalid under the policy, and leaves the
            // reasons in ChainStatus for GetErrorList.
            this.certificateValidUnderPolicy = this.chain.Build(x509Certificate);

            return certificateValidUnderPolicy;
        }



        /// <summary>
        /// Reports the statuses of the whole chain, each flag once, so a status that sits on the root
        /// or an intermediate certificate, such as an untrusted root, is listed too.
        /// </summary>
        public IEnumerable<VerifyError> GetErrorList()
        {

            List<VerifyError> list = new List<VerifyError>();

            // After a successful build the list is empty. Calling GetErrorList twice after one
            // failed build gives the errors once, then an empty list, because Reset cleared
            // ChainStatus.
            if(this.certificateValidUnderPolicy == false)
            {
                X509ChainStatus[] chainStatus = this.chain.ChainStatus;

                for(int i = 0; i < chainStatus.Length; i++)
                {
                    X509ChainStatusFlags statusFlags = chainStatus[i].Status;

                    // Compares with ==, so an entry whose Status combines several flags matches
                    // none of these branches and falls to Other.
                    if(statusFlags == X509ChainStatusFlags.RevocationStatusUnknown)
                    {
                        VerifyError verifyError = new VerifyError(chainStatus[i].StatusInformation, VerifyErrorCode.RevocationStatusUnknown);

                        list.Add(verifyError);
                    }
                    else if(statusFlags == X509ChainStatusFlags.Revoked)
                    {
                        VerifyError verifyError = new VerifyError(chainStatus[i].StatusInformation, VerifyErrorCode.CertifivateRevoked);
                   
                        list.Add(verifyError);
                    }
                    else if(statusFlags == X509ChainStatusFlags.NotTimeValid)
                    {
                        VerifyError verifyError = new VerifyError(chainStatus[i].StatusInformation, VerifyErrorCode.CertifivateNotTimeValid);

                        list.Add(verifyError);
                    }
                    else if (statusFlags == X509ChainStatusFlags.OfflineRevocation)
                    {
                        // Example: an OfflineRevocation entry becomes "CRL is expired or offline.
                        // " plus the status information, with code CRLListNotValid (831).
                        VerifyError verifyError = new VerifyError(Messages.CRLOffline + " " + chainStatus[i].StatusInformation, VerifyErrorCode.CRLListNotValid);

                        list.Add(verifyError);
                    }
                    else if (statusFlags == X509ChainStatusFlags.UntrustedRoot)
                    {
                        VerifyError verifyError = new VerifyError(Messages.UntrustedRoot + " " + chainStatus[i].StatusInformation, VerifyErrorCode.CertificateRootUntrusted);

                        list.Add(verifyError);
                    }
                    else if (statusFlags == X509ChainStatusFlags.PartialChain)
                    {
                        VerifyError verifyError = new VerifyError(Messages.PartialChain + " " + chainStatus[i].StatusInformation, VerifyErrorCode.PartialChain);

                        list.Add(verifyError);
                    }
                    else if (statusFlags == X509ChainStatusFlags.Cyclic)
                    {
                        VerifyError verifyError = new VerifyError(Messages.X509ChainNotBuilt + " " + chainStatus[i].StatusInformation, VerifyErrorCode.ChainNotBuilt);

                        list.Add(verifyError);
                    }
                    else
                    {
                        // Unlisted flags keep their enum name in the text, e.g. "NotSignatureValid
                        // -> " plus the information, under code Other (840).
                        VerifyError verifyError = new VerifyError(chainStatus[i].Status.ToString() + " -> " + chainStatus[i].StatusInformation, VerifyErrorCode.Other);

                        list.Add(verifyError);
                    }
                }
            }

            // Runs on both the valid and invalid paths, so the next BuildChain starts from a
            // cleared status.
            this.chain.Reset();

            return list;
        }

    }
}
