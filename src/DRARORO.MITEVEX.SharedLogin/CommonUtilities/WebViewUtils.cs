/*
 * Hosts WebView2 controls in a private user-data folder under the signed-in user's temp directory,
 * reads cookies into a shared string, and clears or deletes that profile data on request and again
 * at application exit. SetWebViewEnv picks the folder once and reuses it for every later control.
 * ClearWebViewProfile records the browser process id, which the exit handler uses to wait for the
 * browser before it deletes the folder. GetCookies resets the static Cookies and IsReady fields
 * and fills them asynchronously, so callers poll IsReady.
 */
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Web.WebView2.WinForms;

namespace DRARORO.MITEVEX.SharedLogin.CommonUtilities
{
    public class WebViewUtils
    {
        /// <summary>
        /// Makes sure the ApplicationExit cleanup handler is subscribed only once, however often
        /// the temp folder is looked up.
        /// </summary>
        private static bool m_CleanUpEventFlag = false;
        /// <summary>
        /// A value of -1 means no browser process has been recorded yet. ClearWebViewProfile sets
        /// it, and the exit handler reads it.
        /// </summary>
        private static int m_EdgeProcId = -1;

        /// <summary>
        /// Holds the cookies from the most recent GetCookies call. It is only complete once IsReady
        /// is true.
        /// </summary>
        public static string Cookies = string.Empty;
        private const string TEMPFOLDER = "TD_80";
        /// <summary>
        /// Stays empty until the first SetWebViewEnv call. After that, every environment and the
        /// exit cleanup share this one folder.
        /// </summary>
        private static string WebView2PrivateFolder = string.Empty;
        private enum WtsInfoClass
        {
            WTSUserName = 5,
            WTSDomainName = 7,
        }

        [DllImport("Wtsapi32.dll")]
        static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId,
                 WtsInfoClass wtsInfoClass, out IntPtr ppBuffer, out int pBytesReturned);

        [DllImport("Wtsapi32.dll")]
        static extern void WTSFreeMemory(IntPtr pointer);

        public static bool IsReady = false;

        /// <summary>
        /// Each cookie becomes "name=value; ". For example, cookies a=1 and b=2 give "a=1; b=2; ".
        /// An empty list leaves Cookies empty and still sets IsReady.
        /// </summary>
        private async static void GetCookiesInternal(CoreWebView2CookieManager cookiemanager, string url)
        {
            List<CoreWebView2Cookie> cookies = await cookiemanager.GetCookiesAsync(url);
            StringBuilder sb = new StringBuilder();

            //each key-value pair ends with the delimiter character
            foreach (CoreWebView2Cookie cookie in cookies)
            {
                sb.Append(cookie.Name);
                sb.Append('=');
                sb.Append(cookie.Value);
                sb.Append("; ");
            }
            Cookies = sb.ToString();
            IsReady = true;
        }

        /// <summary>
        /// Returns an empty string if the session query fails or returns a length of 1 or less. The
        /// native buffer is freed only on the path that read it.
        /// </summary>
        private static string GetLoginSessionUsername(int sessionId)
        {
            string username = "";

            IntPtr nameBuffer;
            int strLen;

            if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out nameBuffer, out strLen) && strLen > 1)
            {
                username = Marshal.PtrToStringAnsi(nameBuffer);
                WTSFreeMemory(nameBuffer);
            }
            return username;
        }

        private static string GetUserTempFolder()
        {
            // The exit handler is hooked here because this method runs when the private folder is
            // first chosen, and that folder is what the handler deletes.
            if (!m_CleanUpEventFlag)
            {
                Application.ApplicationExit += Application_ApplicationExit;
                m_CleanUpEventFlag = true;
            }
            string loginUser = GetLoginSessionUsername(System.Diagnostics.Process.GetCurrentProcess().SessionId);

            System.Diagnostics.Trace.WriteLine("SLM: loginuser: " + loginUser);
            System.Diagnostics.Trace.WriteLine("SLM: process user: " + Environment.UserName);

            string tempPath = System.IO.Path.GetTempPath();

            System.Diagnostics.Trace.WriteLine("SLM:tmp path: " + tempPath);

            // When the process runs under another account than the session's signed-in user, the
            // temp path belongs to the process user, so the user-name segment is swapped for the
            // signed-in user. For example, C:\Users\svc\AppData\Local\Temp\ with login user alice
            // becomes C:\Users\alice\AppData\Local\Temp\. Replace changes every occurrence of the
            // name in the path. An empty login user (the query failed) keeps the path as it is.
            if (!string.IsNullOrEmpty(loginUser) && loginUser != Environment.UserName && tempPath.Contains(@"\" + Environment.UserName + @"\"))
            {
                tempPath = tempPath.Replace(Environment.UserName, loginUser);
            }

            System.Diagnostics.Trace.WriteLine("SLM: final tmp path: " + tempPath);

            return tempPath;
        }

        /// <summary>
        /// Runs only when a folder was chosen, still exists, and a browser process was recorded. It
        /// waits up to 2 seconds for the browser to exit so it releases its files before the
        /// recursive delete. Any failure to find or wait on the process, such as when it has
        /// already exited, is ignored.
        /// </summary>
        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(WebView2PrivateFolder) && System.IO.Directory.Exists(WebView2PrivateFolder) && m_EdgeProcId != -1)
            {
                try
                {
                    System.Diagnostics.Process p = System.Diagnostics.Process.GetProcessById(m_EdgeProcId);
                    p.WaitForExit(2 * 1000);
                }
                catch
                {
                }

                try
                {
                    System.IO.Directory.Delete(WebView2PrivateFolder, true);
                    System.Diagnostics.Trace.WriteLine("SLM: exit, user data folder deleted");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("SLM: exit,can't delete user data folder, {0}", ex.Message));
                }
            }
        }
        /// <summary>
        /// Resets the state synchronously and starts the fetch without waiting for it. The method
        /// returns before the cookies arrive.
        /// </summary>
        public static void GetCookies(CoreWebView2CookieManager cookiemanager, string url)
        {
            IsReady = false;
            Cookies = "";
            GetCookiesInternal(cookiemanager, url);
        }

        public async static void SetWebViewEnv(WebView2 webView, bool privateMode = false, bool azureAccountMode = false)
        {
            if (String.IsNullOrEmpty(WebView2PrivateFolder))
            {
                // Next(0, 99) yields 0 to 98, so a roll of 42 gives <temp>\TD_80\Edge42. A
                // leftover folder with the same name from an earlier run is removed first, and a
                // failed delete is only traced.
                WebView2PrivateFolder = System.IO.Path.Combine(GetUserTempFolder(), TEMPFOLDER, "Edge" + new Random().Next(0, 99).ToString());

                if (System.IO.Directory.Exists(WebView2PrivateFolder))
                {
                    //delete the folder
                    try
                    {
                        System.IO.Directory.Delete(WebView2PrivateFolder, true);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("SLM: SetWebViewEnv, can't delete temp folder, {0}", ex.Message));
                    }
                }
            }

            if (privateMode)
            {
                // The variable is read when the environment is created, so it must be set before
                // CreateAsync. It is process-wide and stays set for later environments.
                Environment.SetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS", "--disable-features=msSmartScreenProtection");
            }

            // In Azure account mode WebView2 signs in with the account the user is signed in to
            // Windows with.
            var options = new CoreWebView2EnvironmentOptions { AllowSingleSignOnUsingOSPrimaryAccount = azureAccountMode };
            // A null browser folder uses the installed WebView2 runtime, with the shared private
            // folder as its user-data folder.
            var env = await CoreWebView2Environment.CreateAsync(null, WebView2PrivateFolder, options);
            await webView.EnsureCoreWebView2Async(env);
        }

        public async static void ClearWebViewProfile(WebView2 webView, bool deleteUDF)
        {
            System.Diagnostics.Trace.WriteLine("SLM: clear browsing data");
            if (webView != null && webView.CoreWebView2 != null && webView.CoreWebView2.Environment != null)
            {
                // The browser process id is captured before Dispose, while CoreWebView2 is still
                // reachable, so the exit handler can wait on that process.
                m_EdgeProcId = (int)webView.CoreWebView2.BrowserProcessId;
                string folder = webView.CoreWebView2.Environment.UserDataFolder;
                if (deleteUDF)
                {
                    try
                    {
                        // Clears the profile's data while the control still holds it, since
                        // disposing the control ends the profile.
                        await webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("SLM: ClearWebViewProfile, can't clear browsing data, {0}", ex.Message));
                    }
                }

                // Disposing releases the control's hold on the browser, which must happen before
                // its user-data folder can be deleted.
                if (!webView.IsDisposed)
                {
                    webView.Dispose();
                }

                if (deleteUDF)
                {
                    try
                    {
                        // Gives the browser a short pause to release files after disposal. If the
                        // delete still fails, it is only traced, and the exit handler tries the
                        // private folder again.
                        System.Threading.Thread.Sleep(200);

                        //remove the profile data
                        System.IO.Directory.Delete(folder, true);

                        System.Diagnostics.Trace.WriteLine("SLM: user data folder deleted");
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("SLM: ClearWebViewProfile, can't delete temp folder, {0}", ex.Message));
                    }
                }
            }
        }
    }
}
