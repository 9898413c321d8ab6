using System;
using System.Diagnostics;
using System.IO;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    /// <summary>
    /// Process-wide handlers that the login module installs.
    /// </summary>
    internal static class Module1
    {
        /// <summary>
        /// The server certificate check that AuthenticationProvider installs: a certificate is
        /// accepted only without errors; each error is traced.
        /// </summary>
        internal static bool CertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }

            Trace.WriteLine(string.Format("[SLM::Module1::CertificateValidationCallback] Rejected '{0}': {1}",
                certificate == null ? string.Empty : certificate.Subject, sslPolicyErrors));
            return false;
        }

        /// <summary>
        /// Loads the WebView2 assemblies from this module's folder, where the host program may not
        /// look for them.
        /// </summary>
        internal static Assembly OnWebView2AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            if (!name.StartsWith("Microsoft.Web.WebView2", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            string file = Path.Combine(Path.GetDirectoryName(typeof(Module1).Assembly.Location), name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        }
    }
}
