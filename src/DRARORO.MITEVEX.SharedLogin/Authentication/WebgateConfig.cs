using System;
using Microsoft.Win32;
using System.Net;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Diagnostics;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    class WebgateConfig
    {
        private bool isProxyByPass;
        private bool isIEProxy;
        private bool isQTProxy;

        private string proxyServer;
        private string customUserAgent;
        private int proxyPort;
        private string proxyUser;
        private string proxyPassword;
        private string proxyUserDomain;

        private string iisAuthUser;
        private string iisUserDomain;
        private string iisAuthPassword;

        private X509Certificate2 clientCertificate;

        private bool useEmbededWebBrowser;
        private bool isForceEmbeddedIEMode;
        private bool isAllowSingleSignOnUsingOSPrimaryAccount;
        private int authenticationTimeout;

        /// <summary>
        /// The single shared object, set on the first Load and never reset.
        /// </summary>
        private static WebgateConfig instance = null;

        static string OBFUSCATE_TOKEN = "OBFUSCATION_TOKEN_PLACEHOLDER";

        public static WebgateConfig Load()
        {
            string regValue = null;
            RegistryKey tdKey = null;
            RegistryKey subKey = null;
            StringBuilder serialBuilder = null;
            byte[] binarySerialNumber = null;
            int i, timeout;
            string strTemp;
            X509Certificate2Collection certificates = null;
            X509Store store = null;
            object objTemp = null;

            if (instance == null)
            {
                Trace.WriteLine("[SLM::WebgateConfig::Load] Called.");
                // Assigned before any reading, so every return path, including the early return
                // and the catch, hands back an object holding at least the defaults.
                instance = new WebgateConfig();

                try
                {
                    Trace.WriteLine("[SLM::WebgateConfig::Load] Start to read configurations from WebGateTool");
                    // Read settings from WebGateTool

                    tdKey = Registry.CurrentUser.OpenSubKey(@"Software\Mercury Interactive\TestDirector\WEB", true);
                        
                    // Without the key the constructor's defaults are returned; the finally block
                    // still runs but has nothing to close.
                    if (tdKey == null) {
                        // close without do anything
                        return instance;
                    }

                    regValue = null;
                    objTemp = tdKey.GetValue("UseQTProxy", null);
                    regValue = objTemp == null ? null : objTemp.ToString();

                    // The proxy user, password and domain are read whenever UseQTProxy exists,
                    // whatever its value; the server and port are read only when it is "Y".
                    if (regValue != null)
                    {
                        bool isQTProxy = (0 == String.Compare("Y", regValue, StringComparison.OrdinalIgnoreCase));
                        instance.isQTProxy = isQTProxy;

                        if (isQTProxy)
                        {
                            regValue = tdKey.GetValue("Proxy", "").ToString();
                            instance.proxyServer = regValue;

                            regValue = tdKey.GetValue("ProxyPort", "").ToString();
                            if (!string.IsNullOrEmpty(regValue))
                            {
                                // A non-numeric port throws here, and the catch below then ends
                                // loading, so every setting after this point keeps its default.
                                instance.proxyPort = int.Parse(regValue);
                            }
                        }

                        objTemp = tdKey.GetValue("ProxyAuthUser", null);
                        regValue = objTemp == null ? null : objTemp.ToString();
                        instance.proxyUser = regValue;

                        objTemp = tdKey.GetValue("ProxyAuthPswrd", null);
                        regValue = objTemp == null ? null : objTemp.ToString();
                        instance.proxyPassword = regValue;

                        objTemp = tdKey.GetValue("ProxyDomain", null);
                        // Unlike the user and password, a missing domain becomes an empty string
                        // rather than null.
                        strTemp = objTemp == null ? "" : objTemp.ToString();
                        regValue = strTemp;
                        instance.proxyUserDomain = strTemp;
                    }

                    regValue = tdKey.GetValue("SLMUserAgent", "PELROBEX SharedLoginModule").ToString();
                    instance.customUserAgent = regValue;

                    // Force embedded IE or not
                    regValue = tdKey.GetValue("SLMEmbededBrowser", "N").ToString();
                    bool useEmbededWebBrowser = (0 == String.Compare("Y", regValue, StringComparison.OrdinalIgnoreCase));

                    instance.useEmbededWebBrowser = useEmbededWebBrowser;

                    // Force embedded IE in IE11 Mode
                    regValue = tdKey.GetValue("SLMForceEmbededIEBrowser", "N").ToString();
                    bool isForceEmbeddedIEMode = (0 == String.Compare("Y", regValue, StringComparison.OrdinalIgnoreCase));
                    instance.isForceEmbeddedIEMode = isForceEmbeddedIEMode;

                    // Let WebView2 sign in with the Windows account or not
                    regValue = tdKey.GetValue("SLMAllowSingleSignOnUsingOSPrimaryAccount", "N").ToString();
                    // Each flag is true only for "Y" in any letter case; any other text, or an
                    // absent value, gives false.
                    instance.isAllowSingleSignOnUsingOSPrimaryAccount = (0 == String.Compare("Y", regValue, StringComparison.OrdinalIgnoreCase));

                    // Get timeout value for portal authentication
                    if (!int.TryParse(tdKey.GetValue("SLMAuthenticationTimeout", 60).ToString(), out timeout)){
                        timeout = 60;
                    }
                    // Out-of-range values fall back too: 0 or 150 become 60, while 90 is kept, so
                    // together with the parse check the stored timeout always lies between 1 and
                    // 120.
                    if (timeout <= 0 || timeout > 120) {
                        timeout = 60; // default value
                    }
                    instance.authenticationTimeout = timeout;
                    
                    regValue = tdKey.GetValue("UseIEProxy", "N").ToString();
                    bool isIEProxy = (0 == String.Compare("Y", regValue, StringComparison.OrdinalIgnoreCase));
                    instance.isIEProxy = isIEProxy;

                    regValue = tdKey.GetValue("ByPathProxy", "N").ToString();
                    bool isProxyByPass = (0 == String.Compare("Y", regValue, StringComparison.OrdinalIgnoreCase));
                    // When this is true, the Proxy property returns null whatever the other proxy
                    // settings hold.
                    instance.isProxyByPass = isProxyByPass;

                    regValue = tdKey.GetValue("IISAuthUser", "").ToString();
                    instance.iisAuthUser = regValue;

                    objTemp = tdKey.GetValue("IISAuthPswrd", null);
                    regValue = objTemp == null ? null : objTemp.ToString();
                    instance.iisAuthPassword = regValue;

                    regValue = tdKey.GetValue("IISDomain", "").ToString();
                    instance.iisUserDomain = regValue;

                    subKey = tdKey.OpenSubKey("NonInteractiveMode");

                    if (subKey != null)
                    {
                        regValue = subKey.GetValue("UseClientCertification", "N").ToString();

                        if (0 == String.Compare("Y", regValue, StringComparison.OrdinalIgnoreCase))
                        {
                            serialBuilder = new StringBuilder();
                            binarySerialNumber = (byte[])subKey.GetValue("CertificateSerialNumber", "");

                            // Bytes are written from last to first as two-digit uppercase hex, so
                            // stored bytes 0x01, 0xAB give "AB01".
                            for (i = binarySerialNumber.Length - 1; i >= 0; i--)
                            {
                                serialBuilder.AppendFormat("{0:X2}", binarySerialNumber[i]);
                            }

                            store = new X509Store("MY", StoreLocation.CurrentUser);
                            store.Open(OpenFlags.OpenExistingOnly);

                            // The final true limits the search to certificates that pass
                            // validation; of several matches only the first is kept, and with none
                            // the certificate stays null.
                            certificates = store.Certificates.Find(X509FindType.FindBySerialNumber,
                            serialBuilder.ToString(), true);

                            if (certificates.Count > 0)
                            {
                                instance.clientCertificate = certificates[0];
                            }
                        }

                        subKey.Close();
                    }
                }
                catch (Exception)
                {
                    // Fields set before the failure stay set and the rest keep their defaults.
                    Trace.WriteLine("[SLM::WebgateConfig::Load] Exception to read configuration.");
                    // do nothing
                }
                finally
                {
                    if (tdKey != null)
                    {
                        tdKey.Close();
                    }
                }
            }

            return instance;
        }

        public WebProxy Proxy
        {
            get
            {
                // Chooses among three cases in order: bypass gives null, the QT proxy flag gives
                // the configured server and port, and anything else gives the system default
                // proxy.
                string userDomain = proxyUserDomain;
                string username = proxyUser;
                WebProxy retProxy;

                // A user written as "DOMAIN\name" overrides the stored domain: values[0] becomes
                // the domain and values[1] the user name, and any further backslash parts are
                // dropped.
                if (!string.IsNullOrEmpty(proxyUser) && proxyUser.Contains("\\"))
                {
                    var values = proxyUser.Split('\\');
                    userDomain = values[0];
                    username = values[1];
                }

                if (isProxyByPass)
                {
                    return null;
                }
                
                if (isQTProxy)
                {
                    retProxy = new WebProxy(proxyServer, proxyPort);
                    // Starts from the process's default network credentials and replaces them only
                    // when a proxy user is configured.
                    retProxy.Credentials = CredentialCache.DefaultNetworkCredentials;

                    if (!string.IsNullOrEmpty(proxyUser))
                    {
                        retProxy.Credentials = new NetworkCredential(username,
                        Deobfuscate(proxyPassword), userDomain);
                    }
                    
                    return retProxy;
                }

                retProxy = WebProxy.GetDefaultProxy();
                retProxy.Credentials = new NetworkCredential(username, Deobfuscate(proxyPassword), userDomain);
                
                return retProxy;
            }
        }

        public X509Certificate2 ClientCertificate
        {
            get { return this.clientCertificate; }
        }

        public string CustomUserAgent
        {
            get { return this.customUserAgent; }
        }

        public bool UseEmbededWebBrowser
        {
            get { return this.useEmbededWebBrowser; }
        }

        public bool IsForceEmbeddedIEMode
        {
            get { return this.isForceEmbeddedIEMode; }
        }

        public bool IsAllowSingleSignOnUsingOSPrimaryAccount
        {
            get { return this.isAllowSingleSignOnUsingOSPrimaryAccount; }
        }

        public int AuthenticationTimeout
        {
            get { return this.authenticationTimeout; }
        }

        // IIS authentiaction
        public NetworkCredential Credential
        {
            get
            {
                // With no IIS user there is no credential, and the request is sent with none.
                if (string.IsNullOrEmpty(iisAuthUser))
                {
                    return null;
                }

                return new NetworkCredential(iisAuthUser, Deobfuscate(iisAuthPassword), iisUserDomain);
            }
        }

        WebgateConfig()
        {
            customUserAgent = "PELROBEX SharedLoginModule"; // default user agent
            useEmbededWebBrowser = false; // default
            isForceEmbeddedIEMode = false; // default
            authenticationTimeout = 60;
        }

        /// <summary>
        /// Works byte by byte: each byte, read as a signed value, has the token character at the
        /// same position in a repeating cycle subtracted, except at the token's last position,
        /// where the byte is copied as is. With a token of length L, bytes 0 to L-2 are shifted,
        /// byte L-1 is copied, and byte L starts the cycle again; the input's final byte is always
        /// appended unshifted.
        /// </summary>
        string Deobfuscate(string encryptedPassword)
        {
            if (string.IsNullOrEmpty(encryptedPassword))
            {
                return string.Empty;
            }

            int j, i;
            char result;
            // Encoding.Default is reached through ASCIIEncoding, so the byte values follow the
            // platform default encoding rather than ASCII.
            byte[] passwordByte = ASCIIEncoding.Default.GetBytes(encryptedPassword);
            StringBuilder deobfuscatedPassword = new StringBuilder();
            j = 0;
            i = 0;

            // With a single-byte input the loop is skipped and only the final append runs.
            if (i < passwordByte.Length - 1)
            {
                do
                {
                    if (j == OBFUSCATE_TOKEN.Length - 1)
                    {
                        result = (char)((sbyte)passwordByte[i]);
                    }
                    else
                    {
                        // The subtraction is done in int and then truncated to a signed byte; a
                        // negative result becomes a char near U+FFFF because the sign is extended.
                        result = (char)(sbyte)((sbyte)passwordByte[i] - OBFUSCATE_TOKEN[j]);
                    }

                    deobfuscatedPassword.Append(result);

                    // j cycles through 0 to L-1 independently of i.
                    if (++j == OBFUSCATE_TOKEN.Length)
                    {
                        j = 0;
                    }

                    i++;

                } while (i < passwordByte.Length - 1);
            }

            // i now points at the last byte, which is cast straight from its unsigned value.
            deobfuscatedPassword.Append((char)passwordByte[i]);

            return deobfuscatedPassword.ToString();
        }
    }
}
