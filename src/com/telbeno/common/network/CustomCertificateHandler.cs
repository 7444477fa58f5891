/*
 * Lets UnityWebRequest accept a server certificate only when X509Chain can build a chain for it.
 * Empty data, or an exception while parsing or building, rejects it.
 */
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using UnityEngine.Networking;

namespace com.telbeno.common.network
{
    public class CustomCertificateHandler : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            if (certificateData == null || certificateData.Length == 0)
            {
                return false;
            }
            try
            {
                var certificate = new X509Certificate2(certificateData);
                var chain = new X509Chain();
                // Build runs with the chain's default policy, so the outcome depends on the local
                // trust store.
                return chain.Build(certificate);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
