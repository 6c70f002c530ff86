/*
 * Decides whether a TLS server certificate is accepted. With no policy errors it always passes.
 * Otherwise it passes only when the request's host equals the configured hostname, chain errors
 * are among the flags, and each chain status is NoError, except for an UntrustedRoot status on a
 * certificate whose subject equals its issuer.
 */
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace CiscoTelepresencePlugin
{
    class CertificateValidation
    {
        /// <summary>
        /// Compared with the request's Host by exact, case-sensitive string equality; a null value
        /// here rejects every certificate that has errors.
        /// </summary>
        public string Hostname { get; set; }

        public CertificateValidation(string hostname)
        {
            Hostname = hostname;
        }

        public bool CertValidationHandler(object sender, X509Certificate Certificate, X509Chain Chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }

            string requestHost = (sender as HttpWebRequest).Host;
            if (requestHost != null && Hostname != null && requestHost == Hostname
                && (errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                if (Chain != null && Chain.ChainStatus != null)
                {
                    foreach (X509ChainStatus status in Chain.ChainStatus)
                    {
                        // A self-signed certificate on the configured device is accepted
                        if (Certificate.Subject == Certificate.Issuer && status.Status == X509ChainStatusFlags.UntrustedRoot)
                        {
                            continue;
                        }
                        // Any other status flag, for example NotTimeValid, rejects the certificate
                        // at once, whatever the later entries hold.
                        if (status.Status != X509ChainStatusFlags.NoError)
                        {
                            return false;
                        }
                    }
                }
                // Also reached when the chain or its status list is null or empty, so a matching
                // host is then accepted.
                return true;
            }
            return false;
        }
    }
}
