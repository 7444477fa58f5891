// Stand-in for Unity's Networking.CertificateHandler: a request's check of the server's certificate.
namespace UnityEngine.Networking
{
    public class CertificateHandler : System.IDisposable
    {
        protected virtual bool ValidateCertificate(byte[] certificateData) { return false; }

        public void Dispose() { }
    }
}
