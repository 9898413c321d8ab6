using System;
using System.Diagnostics;
using Microsoft.Web.WebView2.Core;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    public partial class AuthenticationFromCreator
    {
        /// <summary>
        /// True when a WebView2 runtime that this module can use is installed.
        /// </summary>
        static bool IsWebView2RuntimeInstalled()
        {
            try
            {
                return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
            }
            catch (Exception ex)
            {
                // WebView2RuntimeNotFoundException, or no WebView2 loader on this platform.
                Trace.WriteLine(string.Format("[SLM::AuthenticationFromCreator::IsWebView2RuntimeInstalled] {0}", ex.Message));
                return false;
            }
        }
    }
}
