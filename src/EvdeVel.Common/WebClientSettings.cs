/*
 * Groups the settings a web client may need, such as server and proxy credentials, identity and
 * cookie values and certificate handling; each property defaults to null, or false for the
 * certificate-error flag.
 */
using System.Security.Cryptography.X509Certificates;

namespace EvdeVel.Common
{
    public class WebClientSettings
    {
        public string WebServerUserName { get; set; } = null;
        public string WebServerPassword { get; set; } = null;
        public string ProxyUserName { get; set; } = null;
        public string ProxyPassword { get; set; } = null;

        public string UserAgent { get; set; } = null;
        public X509Certificate ClientCertificate { get; set; } = null;
        public string Cookies { get; set; } = null;
        public bool IgnoreCertificateError { get; set; } = false;
    }
}
