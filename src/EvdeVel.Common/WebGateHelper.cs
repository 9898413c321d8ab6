/*
 * Reads proxy and web server credentials from the current user's WEB key into static fields, which
 * SetWebGateSettings then applies to each request. LoadWebGateSettings must run first; before it,
 * requests are left unchanged.
 */
using Microsoft.Win32;
using System;
using System.Net;

namespace EvdeVel.Common
{
    /// <summary>
    /// Applies the web gate settings (proxy and web server credentials) that the user
    /// stored under the TestDirector WEB key, the same values SharedLogin reads, to the launcher's
    /// requests.
    /// </summary>
    public static class WebGateHelper
    {
        private const string WEB_KEY_NAME = @"Software\Mercury Interactive\TestDirector\WEB";

        /// <summary>
        /// Starts non-null because SetWebGateSettings reads WebServerUserName even when nothing was
        /// loaded.
        /// </summary>
        private static WebClientSettings m_settings = new WebClientSettings();
        private static WebProxy m_proxy;
        /// <summary>
        /// When set, it wins over any configured proxy.
        /// </summary>
        private static bool m_bypassProxy;

        public static void LoadWebGateSettings()
        {
            WebClientSettings settings = new WebClientSettings();
            WebProxy proxy = null;
            // Values are built in locals and stored after the catch, so a failure partway still
            // stores what was read before it.
            bool bypassProxy = false;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(WEB_KEY_NAME, false))
                {
                    if (key != null)
                    {
                        // Only "Y", in any case, counts as yes.
                        bypassProxy = IsYes(key.GetValue("ByPathProxy"));
                        if (IsYes(key.GetValue("UseQTProxy")))
                        {
                            // A missing host gives an empty string; a missing or non-numeric port
                            // gives 0.
                            proxy = new WebProxy(Convert.ToString(key.GetValue("Proxy", string.Empty)),
                                Utility.ConvertToInt32(Convert.ToString(key.GetValue("ProxyPort", "0"))));
                            settings.ProxyUserName = key.GetValue("ProxyAuthUser") as string;
                            settings.ProxyPassword = key.GetValue("ProxyAuthPswrd") as string;
                        }
                        // Read whether or not a proxy is used.
                        settings.WebServerUserName = key.GetValue("IISAuthUser") as string;
                        settings.WebServerPassword = key.GetValue("IISAuthPswrd") as string;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            m_settings = settings;
            m_proxy = proxy;
            m_bypassProxy = bypassProxy;
        }

        public static void SetWebGateSettings(HttpWebRequest request)
        {
            if (request == null)
            {
                return;
            }

            if (m_bypassProxy)
            {
                // A null proxy sends the request directly.
                request.Proxy = null;
            }
            else if (m_proxy != null)
            {
                if (!string.IsNullOrEmpty(m_settings.ProxyUserName))
                {
                    // Set on the one shared WebProxy that every request gets.
                    m_proxy.Credentials = new NetworkCredential(m_settings.ProxyUserName, m_settings.ProxyPassword);
                }
                request.Proxy = m_proxy;
            }

            // Without a user name, the request keeps its existing credentials.
            if (!string.IsNullOrEmpty(m_settings.WebServerUserName))
            {
                request.Credentials = new NetworkCredential(m_settings.WebServerUserName, m_settings.WebServerPassword);
            }
        }

        private static bool IsYes(object value)
        {
            // Convert.ToString gives an empty string for a missing value, so it counts as no.
            return "Y".Equals(Convert.ToString(value), StringComparison.OrdinalIgnoreCase);
        }
    }
}
