/*
 * Hosts the sign-in page in a WebView2 control inside an AuthenticationForm and collects the
 * session cookies once the browser reaches the target address or a bare /qcbin path. OnLoad
 * assigns the starting address. NavigationStarting and NavigationCompleted switch the wait cursor
 * and decide whether the browser or the redirect label is in front. A successful navigation stops
 * the browser, asks WebViewUtils for the cookies and starts a 50 ms timer that polls
 * WebViewUtils.IsReady before handing the result to ParseCookie. Connection-level failures are
 * retried by a second timer that reloads the page up to five times with a growing delay.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WebViewUtils = DRARORO.MITEVEX.SharedLogin.CommonUtilities.WebViewUtils;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    public class AuthenticationEmbeddedEdgeForm : AuthenticationForm
    {
        /// <summary>
        /// Polls every 50 ms on the UI thread for the cookie read started in NavigationCompleted,
        /// and stops itself once WebViewUtils reports ready.
        /// </summary>
        private Timer CookieTimer_ = new Timer();
        /// <summary>
        /// Delays each reload after a connection failure. It is stopped on every tick and its
        /// Interval grows by 100 ms per tick, so reloads happen after waits of 100, 200, 300, 400
        /// and 500 ms.
        /// </summary>
        private Timer RetryTimer_ = new Timer();
        /// <summary>
        /// Counts retry ticks for the whole life of the form and is never reset here. Ticks 1 to 5
        /// reload and tick 6 gives up; any value of 6 or more blocks further retries.
        /// </summary>
        private int retryCount_ = 0;
        private WebView2 webView_;

        /// <summary>
        /// The try has no catch. If InitEdgeBrowser or the handler wiring throws, success stays
        /// false, the finally block disposes the half-built form, and the exception still reaches
        /// the caller of GetInstance.
        /// </summary>
        protected AuthenticationEmbeddedEdgeForm(FormAuthenticator authenticator) :
            base(authenticator)
        {
            bool success = false;
            try
            {
                InitEdgeBrowser(authenticator.InPrivateMode, authenticator.AzureAccountMode);
                FormClosed += AuthenticationEmbeddedEdgeForm_FormClosed;
                Trace.WriteLine("\n[SLM::AuthenticationEmbeddedEdgeForm::AuthenticationEmbededEdgeForm] Created.");
                success = true;
            }
            finally
            {
                if (!success)
                {
                    this.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Factory used by AuthenticationFromCreator in place of the protected constructor.
        /// </summary>
        internal static AuthenticationEmbeddedEdgeForm GetInstance(FormAuthenticator authenticator)
        {
            return new AuthenticationEmbeddedEdgeForm(authenticator);
        }

        /// <summary>
        /// Runs after every WebView2 navigation. It first settles which control is visible, then
        /// starts the cookie harvest for a successful load at the target or at a /qcbin path.
        /// </summary>
        private void webView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            ShowNavigationStatusMessage(webView_.Source.AbsoluteUri);
            Activate();
            this.UseWaitCursor = false;

            string absPath = webView_.Source.AbsolutePath;
            Trace.WriteLine(string.Format("\n[SLM::AuthenticationEmbeddedEdgeForm::NavigationCompleted] : '{0} {1} {2}'", absPath, e.IsSuccess, e.WebErrorStatus));

            if (!e.IsSuccess)
            {
                switch (e.WebErrorStatus)
                {
                    // These statuses are treated as transient and retried; any other failure shows
                    // the browser with its own error page.
                    case CoreWebView2WebErrorStatus.ConnectionReset:
                    case CoreWebView2WebErrorStatus.ConnectionAborted:
                    case CoreWebView2WebErrorStatus.Disconnected:
                    case CoreWebView2WebErrorStatus.Unknown:
                        // A retry starts only if none is pending and the budget is not spent. Once
                        // the give-up tick has raised retryCount_ to 6, later failures schedule no
                        // further reload.
                        if (!RetryTimer_.Enabled && retryCount_ < 6)
                        {
                            webView_.Visible = false;
                            redirectLabel_.BringToFront();
                            RetryTimer_.Start();
                        }
                        break;

                    default:
                        webView_.Visible = true;
                        webView_.BringToFront();
                        break;
                }
            }
            else
            {
                webView_.Visible = true;
                webView_.BringToFront();
            }

            if (e.IsSuccess)
            {
                // Any other page is an intermediate step of the sign-in flow unless its path is
                // exactly '/qcbin' or '/qcbin/'. The flag records which case applied for
                // ParseCookie; when the address equals the target, it keeps its earlier value.
                if (!IsSameUri(webView_.Source, targetUri_))
                {
                    var isQcbinApiUrl = (string.CompareOrdinal(absPath, "/qcbin") == 0 || string.CompareOrdinal(absPath, "/qcbin/") == 0);
                    this.isQcbinContext_ = isQcbinApiUrl;
                    if (!isQcbinApiUrl) return;
                }

                try
                {
                    //Read cookie from WebView2
                    Trace.WriteLine(string.Format("[SLM::AuthenticationEmbeddedEdgeForm::NavigationCompleted] ReadCookieHeadersAsString() for '{0}'", webView_.Source.ToString()));

                    // The browser is stopped before the cookie read and sent to the back while
                    // OnCookieTick waits for the result.
                    webView_.Stop();
                    WebViewUtils.GetCookies(webView_.CoreWebView2.CookieManager, webView_.Source.ToString());
                    webView_.SendToBack();

                    CookieTimer_.Start();
                }
                catch (Exception ex)
                {
                    // A failure is reported both on the form and through the authenticator's
                    // OnError, and no cookie polling is started.
                    Trace.WriteLine(string.Format("[SLM::AuthenticationEmbeddedEdgeForm::NavigationCompleted] ReadCookieHeadersAsString() Failed. '{0}'", ex.Message));
                    ShowInformationMessage(ERROR_READ_RESPONSE_MSG);
                    ShowNavigationStatusMessage(STATUS_ERROR_MSG);

                    // Fire error event
                    var ex_ = new Exception("Can't read response cookie headers");
                    var errorArgs = new CommonErrorEventArgs(ex_, webView_.Source.ToString(), this);
                    this.authenticator_.OnError(errorArgs);
                }
            }
        }

        void AuthenticationEmbeddedEdgeForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs on every close, whatever the sign-in outcome.
            WebViewUtils.ClearWebViewProfile(webView_, true);
        }

        /// <summary>
        /// Fires every 50 ms until WebViewUtils.IsReady. The timer is stopped before ParseCookie,
        /// so no later tick repeats the parse.
        /// </summary>
        private void OnCookieTick(object sender, EventArgs e)
        {
            if (WebViewUtils.IsReady)
            {
                CookieTimer_.Stop();

                var cookies = WebViewUtils.Cookies;

                // isQcbinContext_ still holds the value set by the NavigationCompleted that
                // started this read.
                ParseCookie(webView_.Source, isQcbinContext_, cookies);

                Trace.WriteLine("[SLM::AuthenticationEmbeddedEdgeForm::Navigated] Done.");
            }
        }

        /// <summary>
        /// Worked trace: the first failure starts the timer at 100 ms. Tick 1 reloads and raises
        /// Interval to 200; if that reload fails too, the next wait is 200 ms, and so on. Tick 6,
        /// after a 600 ms wait, shows the browser instead of reloading.
        /// </summary>
        private void OnRetryTick(object sender, EventArgs e)
        {
            retryCount_ += 1;
            // Reload when error
            if (retryCount_ > 5)
            {
                Trace.WriteLine("[SLM::AuthenticationEmbeddedEdgeForm:: connection Error, maximum retry count reached, give up");

                webView_.Visible = true;
                webView_.BringToFront();
            }
            else
            {
                Trace.WriteLine($"[SLM::AuthenticationEmbeddedEdgeForm:: connection Error Retry {retryCount_}/5] ");

                webView_.Reload();
            }

            // Stopped after every tick, so the next retry is armed only by another failed
            // NavigationCompleted.
            RetryTimer_.Stop();

            RetryTimer_.Interval += 100;
        }

        /// <summary>
        /// While retries remain, an error page brings the redirect label forward and repaints it at
        /// once, so the label is drawn over the browser.
        /// </summary>
        private void OnContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            if (e.IsErrorPage)
            {
                Trace.WriteLine($"[SLM::AuthenticationEmbeddedEdgeForm::OnContentLoading error happened, retry]");
                if (retryCount_ < 6)
                {
                    redirectLabel_.BringToFront();
                    redirectLabel_.Refresh();
                }
            }
        }

        private void OnServerCertificateErrorDetected(object sender, CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            // Only an invalid certificate is explicitly cancelled; other certificate statuses
            // leave Action unchanged.
            if (e.ErrorStatus == CoreWebView2WebErrorStatus.CertificateIsInvalid)
            {
                e.Action = CoreWebView2ServerCertificateErrorAction.Cancel;
            }
        }

        /// <summary>
        /// Builds the WebView2 control docked to fill the form and wires its navigation events and
        /// both timers. Handlers that live on CoreWebView2 are attached later in
        /// OnCoreWebView2InitializationCompleted, since the core may not exist yet here.
        /// </summary>
        private void InitEdgeBrowser(
            [MarshalAs(UnmanagedType.U1)]
            bool inPrivateMode,
            [MarshalAs(UnmanagedType.U1)]
            bool azureAccountMode
        )
        {
            webView_ = new WebView2();
            WebViewUtils.SetWebViewEnv(webView_, inPrivateMode, azureAccountMode);

            this.webView_.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webView_.Dock = System.Windows.Forms.DockStyle.Fill;
            var webView_Location_ = new System.Drawing.Point(0, 0);
            this.webView_.Location = webView_Location_;
            var webView_MinimumSize_ = new System.Drawing.Size(20, 20);
            this.webView_.MinimumSize = webView_MinimumSize_;
            this.webView_.Name = "WebView_";
            var webView_Size_ = new System.Drawing.Size(584, 736);
            this.webView_.Size = webView_Size_; ;
            this.webView_.TabIndex = 0;
            this.webView_.NavigationCompleted += webView_NavigationCompleted;
            this.webView_.NavigationStarting += OnNavigationStarting;

            this.Controls.Add(this.webView_);

            // Both timers start disabled; only NavigationCompleted starts them.
            CookieTimer_.Tick += new EventHandler(OnCookieTick);
            CookieTimer_.Interval = 50;
            CookieTimer_.Enabled = false;

            RetryTimer_.Tick += new EventHandler(OnRetryTick);
            RetryTimer_.Interval = 100;
            RetryTimer_.Enabled = false;
        }

        /// <summary>
        /// ContentLoading and ServerCertificateErrorDetected belong to CoreWebView2, so they can be
        /// attached only after initialization has created it.
        /// </summary>
        private void OnCoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            webView_.CoreWebView2.ContentLoading += this.OnContentLoading;

            webView_.CoreWebView2.ServerCertificateErrorDetected += OnServerCertificateErrorDetected;

            var userdataFolder = webView_.CoreWebView2.Environment.UserDataFolder;
            Trace.WriteLine(String.Format("[SLM::AuthenticationEmbeddedEdgeForm::OnCoreWebView2InitializationCompleted] WebView2 user folder: {0}", userdataFolder));
        }

        private void OnNavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Every new navigation resets the base form's authenticated flag.
            isAuthenticated_ = false;

            Trace.WriteLine(string.Format("\n[SLM::AuthenticationEmbeddedEdgeForm::OnNavigationStarting] redirect :{0} :, '{1}'", e.IsRedirected, e.Uri));

            this.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;

            ShowNavigationStatusMessage(STATUS_NAVIGATING_MSG + " " + e.Uri);

            // The path and query come from webView_.Source, not from e.Uri.
            string absPath = webView_.Source.AbsolutePath;
            var query = webView_.Source.Query;
            // && binds tighter than ||. '/qcbin' matches with any query, while '/qcbin/' matches
            // only when the query contains idpId= in any letter case. For example,
            // '/qcbin/?IDPID=x' matches but '/qcbin/?a=1' does not.
            if (string.CompareOrdinal(absPath, "/qcbin") == 0 ||
                (string.CompareOrdinal(absPath, "/qcbin/") == 0 &&
                 query.IndexOf("idpId=", System.StringComparison.OrdinalIgnoreCase) >= 0))
            {
                Trace.WriteLine(string.Format("\n[SLM::AuthenticationEmbeddedEdgeForm::OnNavigationStarting] : 'Redirect with idpId'"));
                this.webView_.Visible = true;
                this.webView_.BringToFront();
            }
        }

        /// <summary>
        /// Hides the browser so that it does not cover the message shown by the base form.
        /// </summary>
        protected override void ShowInformationMessage(
            string message,
            [MarshalAs(UnmanagedType.U1)]
            bool useWaitCursor = false
        )
        {
            this.webView_.Visible = false;
            base.ShowInformationMessage(message, useWaitCursor);
        }

        /// <summary>
        /// The initialization handler is subscribed before Source is assigned, and assigning Source
        /// starts the first navigation.
        /// </summary>
        protected override void OnLoad(EventArgs args)
        {
            base.OnLoad(args);
            webView_.CoreWebView2InitializationCompleted += this.OnCoreWebView2InitializationCompleted;


            // The workaround below is to fix the silent failure issue (ConnectionReset) of WebView2,
            //    first "Navigate" command doesn't work and second attempt makes to stack always. 
            //    So the first "Navigate" commend is put into OnLoad() instead of Show()

            // Encode for URL special characters
            var builder = new UriBuilder(this.authenticator_.TargetUrl);
            var targetUrl__ = builder.Uri.ToString();
            // builder.Uri, the value that is also logged below, becomes the first navigation
            // target.
            this.webView_.Source = builder.Uri;

            Trace.WriteLine(String.Format("[SLM::AuthenticationEmbeddedEdgeForm::OnLoad] : Start URL: {0}", targetUrl__));
        }
    }
}
