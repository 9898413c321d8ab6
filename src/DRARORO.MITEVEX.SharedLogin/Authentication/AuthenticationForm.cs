/*
 * Drives an interactive sign-in and turns its outcome into events on the FormAuthenticator given
 * to the constructor. In the embedded route, a WebBrowser or WebView2 control navigates until a
 * page matches targetUri_ by scheme, host, port and path, or has the path /qcbin or /qcbin/. The
 * cookies for that page are then read and handed to ParseCookie, which checks the user and raises
 * OnAuthenticated or OnError. In the default-browser route, PrepareDefaultBrowser launches an
 * external browser at an SSO confirmation URL, and a BackgroundWorker polls the REST client until
 * a token arrives or the configured timeout passes; OnRunWorkerCompleted reports the outcome. The
 * navigation handlers share isAuthenticated_, isQcbinContext_ and retryCount_, and
 * ShowInformationMessage swaps the browser for a centred message label. GetInstance must build the
 * form before PrepareDefaultBrowser runs, because the polling uses the client it sets.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Text;
using DRARORO.MITEVEX.SharedLogin.CommonUtilities;
using System.ComponentModel;
using System.Web;
using Microsoft.Win32;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    /// <summary>
    /// A top-most window with a browser area above a one-line status bar; a form shown through
    /// RunComClientShowDialog closes itself after a successful sign-in.
    /// </summary>
    public class AuthenticationForm : Form
    {
        /// <summary>
        /// True when the last page that did not match targetUri_ had the exact path /qcbin or
        /// /qcbin/; ParseCookie then requires a username taken from the cookies.
        /// </summary>
        internal bool isQcbinContext_;
        /// <summary>
        /// Parsed once from authenticator.TargetUrl; the Uri constructor throws for a relative or
        /// malformed string, so construction fails before any control is created.
        /// </summary>
        internal Uri targetUri_;
        /// <summary>
        /// Set only by the RunComClientShowDialog overloads; on success it makes the form close,
        /// and in ParseCookie the result is stored through SetAuthenticatedEventArgs instead of
        /// being raised through OnAuthenticated.
        /// </summary>
        private bool isRunComShowDialog_;
        private bool isWebView2Installed_;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView_;
        /// <summary>
        /// Number of RetryTimer_ ticks so far; it only counts up, the handlers schedule retries
        /// while it is below 6, and OnRetryTick gives up once it passes 5.
        /// </summary>
        private int retryCount_;
        private System.Windows.Forms.WebBrowser webBrowser_;
        internal System.Windows.Forms.Label redirectLabel_;
        private System.Windows.Forms.Label statusLabel_;
        /// <summary>
        /// Receives every outcome through OnError, OnValidateAuthentication, OnAuthenticated or
        /// SetAuthenticatedEventArgs, and supplies TargetUrl, ExpectedUsername and InPrivateMode.
        /// </summary>
        internal FormAuthenticator authenticator_;
        /// <summary>
        /// Cleared at the start of every navigation and set only after ParseCookie accepts the
        /// cookies; webBrowser_DocumentCompleted reads it to decide whether to reveal the loaded
        /// page.
        /// </summary>
        internal bool isAuthenticated_;
        /// <summary>
        /// Windows Forms timers, so their ticks run on the UI thread; CookieTimer_ waits for
        /// WebView2 cookies and RetryTimer_ spaces out reloads after connection errors.
        /// </summary>
        internal Timer CookieTimer_;
        internal Timer RetryTimer_;

        private System.ComponentModel.Container components;

        #region Constants
        const string INFO_AUTHENTICATED_MSG = "Authenticated.";
        const string INFO_AUTHENTICATING_MSG = "Authenticating with your default web browser...";
        const string INFO_AUTHENTICATING_EMBED_MSG = "Authenticating with the embedded web browser...";

        internal const string ERROR_READ_RESPONSE_MSG = "Authentication failed.\nError reading server response";
        const string ERROR_AUTH_FAILED_MSG = "Authentication failed.\nContact your system administrator for help.";
        const string ERROR_UNEXPECTED_MSG = "Authentication failed.";
        const string ERROR_AUTH_TIMEOUT_MSG = "Authentication failed.\nAuthentication timed out.";

        const string STATUS_DONE_MSG = "Done";
        internal const string STATUS_ERROR_MSG = "Error";
        internal const string STATUS_NAVIGATING_MSG = "Navigating";


        #endregion

        #region Const for Private
        const string SLM_USER_AGENT_VALUE = "PELROBEX SharedLoginModule";
        /// <summary>
        /// Format for a single header line ending in CR LF; GetSLMUserAgent fills it from the
        /// configuration.
        /// </summary>
        const string SLM_USER_AGENT = "User-Agent:{0}\r\n";

        #endregion

        #region WebgateConfig
        /// <summary>
        /// Loaded in the constructor; its AuthenticationTimeout sets how many seconds
        /// WaitForSsoToken keeps polling.
        /// </summary>
        private WebgateConfig webgateConfig;
        #endregion

        #region For private method
        #region Caching constants 
        private int INTERNET_OPTION_SUPPRESS_BEHAVIOR;
        private int INTERNET_SUPPRESS_COOKIE_PERSIST;
        #endregion

        #region DLL imports

        /// <summary>
        /// Gets information about the cookies associated with a specified URL in - IE6
        /// </summary>
        /// <param name="url">The URL</param>
        /// <param name="cookieName">The cookie name</param>
        /// <param name="cookieData">A pointer to a buffer that receives the data</param>
        /// <param name="size">A pointer to the size of the buffer</param>
        /// <returns>Success = true || Failure = false</returns>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size, int flags, IntPtr reserved);

        /// <summary>
        /// Sets an Internet option 
        /// </summary>
        /// <param name="hInternet">Handle to Internet session, request handle, or null</param>
        /// <param name="dwOption">Internet option</param>
        /// <param name="lpBuffer">Pointer to buffer containing option setting</param>
        /// <param name="lpdwBufferLength">Size of lpBuffer, in bytes</param>
        /// <returns>Success = true || failure = false</returns>
        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int lpdwBufferLength);
        #endregion
        #region Private Fields and Methods

        /// <summary>
        /// Set only by GetInstance; WaitForSsoToken calls VerifyAuthentication on it, so the
        /// default-browser route needs a form built through GetInstance.
        /// </summary>
        private PelrobexRestClient client;

        #endregion

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {

            // Only a disposing call releases the component container, and the finally makes
            // base.Dispose run even if that release throws.
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {

                        components.Dispose();
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
            else
            {
                base.Dispose(disposing);
            }
        }

        #region Method, Event

        /// <summary>
        /// Sets the target URI, the web gate settings and the timers of the login window.
        /// </summary>
        internal AuthenticationForm(FormAuthenticator authenticator)
        {
            authenticator_ = authenticator;
            targetUri_ = new Uri(authenticator.TargetUrl);
            webgateConfig = WebgateConfig.Load();
            // Both timers exist from construction on, so handlers can test RetryTimer_.Enabled
            // before InitEdgeBrowser sets intervals and attaches Tick handlers.
            CookieTimer_ = new Timer();
            RetryTimer_ = new Timer();
            // Removed again when the form closes.
            AppDomain.CurrentDomain.AssemblyResolve += Module1.OnWebView2AssemblyResolve;
            // Controls are created last, after the fields that their handlers read have been set.
            InitializeComponent();
        }

        /// <summary>
        /// The window that waits while the user signs in with the default web browser.
        /// </summary>
        internal static AuthenticationForm GetInstance(FormAuthenticator authenticator, PelrobexRestClient client)
        {
            // Builds the form through the constructor and then attaches the REST client used for
            // polling.
            AuthenticationForm form = new AuthenticationForm(authenticator);
            form.client = client;
            return form;
        }

        /// <summary>
        /// Opens the SSO confirmation of the initiation in the default web browser, then polls the
        /// initiation in the background until it carries a token or the authentication timeout
        /// passes. False when the browser cannot be opened.
        /// </summary>
        internal bool PrepareDefaultBrowser(OspAuthEntity osp)
        {
            try
            {
                // The argument is the initiation id, which becomes part of the confirmation path;
                // any launch failure, including the exception GetStartUrlByWebBrowser throws for
                // an unmatched browser, is logged and returned as false without starting the
                // worker.
                OpenPelrobexInDefaultWebBrowser(osp.Entity.InitiationId);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format("[SLM::AuthenticationForm::PrepareDefaultBrowser] Failed: '{0}'", ex.Message));
                return false;
            }

            // The waiting message goes up with the wait cursor on before polling starts.
            ShowInformationMessage(INFO_AUTHENTICATING_MSG, true);
            // The worker runs WaitForSsoToken off the UI thread so the form stays responsive; its
            // return value, or any exception thrown by VerifyAuthentication, reaches
            // OnRunWorkerCompleted through e.Result or e.Error.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (sender, e) => e.Result = WaitForSsoToken(osp);
            worker.RunWorkerCompleted += OnRunWorkerCompleted;
            worker.RunWorkerAsync();
            return true;
        }

        private OspAuthEntity WaitForSsoToken(OspAuthEntity osp)
        {
            // The deadline is fixed once. With an AuthenticationTimeout of 120, the loop makes
            // roughly 120 calls, one per second plus request time; with 0 or less it makes none
            // and returns null, which OnRunWorkerCompleted reports as a timeout.
            DateTime deadline = DateTime.Now.AddSeconds(webgateConfig.AuthenticationTimeout);
            while (DateTime.Now < deadline)
            {
                OspAuthEntity result = client.VerifyAuthentication(osp);
                // A reply counts only when it has an entity with a non-empty token; anything else,
                // including null, leads to another attempt after one second.
                if (result != null && result.Entity != null && !string.IsNullOrEmpty(result.Entity.Token))
                {
                    return result;
                }
                System.Threading.Thread.Sleep(1000);
            }
            return null;
        }

        /// <summary>
        /// This method will be called by .NET COM Client. 
        /// </summary>
        internal void RunComClientShowDialog(System.Windows.Forms.Control parent)
        {
            // Makes the success paths close this dialog, because a modal ShowDialog only returns
            // once the form closes.
            this.isRunComShowDialog_ = true;
            StartPosition = FormStartPosition.CenterScreen;
            // 1. Must assign parent form to avoid loss focus
            ShowDialog(parent);
        }

        /// <summary>
        /// This method will be called by .NET COM Client. 
        /// </summary>
        internal void RunComClientShowDialog()
        {
            // Same as the overload above, but the dialog has no owner window.
            this.isRunComShowDialog_ = true;
            StartPosition = FormStartPosition.CenterScreen;
            // 1. Must assign parent form to avoid loss focus
            ShowDialog();
        }

        #region Form initialization and members
        /// <summary>
        /// Lays out a 584 by 761 client area. webBrowser_ and redirectLabel_ share the top 584 by
        /// 736 region and are switched with Visible and BringToFront, while statusLabel_ sits below
        /// at y 739 with a height of 22. The form stays top-most and out of the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.redirectLabel_ = new System.Windows.Forms.Label();
            this.statusLabel_ = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // webBrowser_
            // 
            this.webBrowser_ = new System.Windows.Forms.WebBrowser();
            this.webBrowser_.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webBrowser_.Location = new System.Drawing.Point(0, 0);
            this.webBrowser_.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser_.Name = "webBrowser_";
            this.webBrowser_.Size = new System.Drawing.Size(584, 736);
            this.webBrowser_.TabIndex = 0;
            this.webBrowser_.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            this.webBrowser_.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            this.webBrowser_.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowser_Navigating);
            // 
            // redirectLabel_
            // 
            this.redirectLabel_.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))); 
            this.redirectLabel_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.redirectLabel_.BackColor = System.Drawing.SystemColors.Window;
            this.redirectLabel_.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.redirectLabel_.Location = new System.Drawing.Point(0, 0);
            this.redirectLabel_.Name = "redirectLabel_";
            this.redirectLabel_.Size = new System.Drawing.Size(584, 736);
            this.redirectLabel_.TabIndex = 1;
            this.redirectLabel_.Text = "Redirecting to sign-in ...";
            this.redirectLabel_.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // statusLabel_
            // 
            this.statusLabel_.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right))); 
            this.statusLabel_.AutoEllipsis = true;
            this.statusLabel_.BackColor = System.Drawing.SystemColors.Window;
            this.statusLabel_.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.statusLabel_.Location = new System.Drawing.Point(0, 739);
            this.statusLabel_.Name = "statusLabel_";
            this.statusLabel_.Size = new System.Drawing.Size(584, 22);
            this.statusLabel_.TabIndex = 2;
            this.statusLabel_.Text = "Ready";
            this.statusLabel_.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AuthenticationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 761);
            this.Controls.Add(this.statusLabel_);
            this.Controls.Add(this.webBrowser_);
            this.Controls.Add(this.redirectLabel_);
            this.Name = "AuthenticationForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.AuthenticationForm_FormClosed);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Build SLM User-Agent. <para/>
        /// </summary>
        private string GetSLMUserAgent()
        {
            // For a configured value X the result is "User-Agent:X" followed by CR LF.
            return string.Format(SLM_USER_AGENT, webgateConfig.CustomUserAgent);
        }

        /// <summary>
        /// Parse Credential Token(SSOToken).
        /// </summary>
        internal bool ParseCookie(Uri uri, bool isQcbinContext, string cookieHeaders)
        {
            // An empty or null cookie string means the sign-in produced no session, so the error
            // is shown and raised and the method stops.
            if (String.IsNullOrEmpty(cookieHeaders))
            {
                System.Diagnostics.Trace.WriteLine("[SLM::AuthenticationForm::Navigated] Failed - There's no cookie!");
                ShowInformationMessage(ERROR_AUTH_FAILED_MSG, false);
                ShowNavigationStatusMessage(STATUS_ERROR_MSG);
                CommonErrorEventArgs errorEventArgs = new CommonErrorEventArgs(new Exception("Response cookie headers are either null or empty"), uri.ToString(), this);
                authenticator_.OnError(errorEventArgs);
                return false;
            }
            else
            {
                string username = null;
                // In the /qcbin context the username must come from the cookies themselves; it is
                // passed on so ValidateUsername does not derive it a second time.
                if (isQcbinContext)
                {
                    username = authenticator_.GetUsernameAfterAuthentication(cookieHeaders);
                    if (String.IsNullOrEmpty(username))
                    {
                        // Avoid recurring call 'Navigation' event next time.
                        webBrowser_.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
                        ShowInformationMessage(ERROR_AUTH_FAILED_MSG, false);
                        ShowNavigationStatusMessage(STATUS_ERROR_MSG);
                        CommonErrorEventArgs errorEventArgs = new CommonErrorEventArgs(new Exception("Authentication failure: cannot verify current logged on user."), uri.ToString(), this);
                        authenticator_.OnError(errorEventArgs);
                        return false;
                    }
                }
                // This one args object goes to the ValidateAuthentication handlers and then to
                // OnAuthenticated or SetAuthenticatedEventArgs.
                AuthenticatedEventArgs authenticatedEventArgs = new AuthenticatedEventArgs(cookieHeaders, authenticator_.TargetUrl, this);
                // Validate the AuthenticationValidationUrl if it's provided by user.
                try
                {
                    // Any exception from a ValidateAuthentication handler or from the reachability
                    // check below lands in the catch, so a handler can reject the sign-in by
                    // throwing.
                    System.Diagnostics.Trace.WriteLine("[SLM::FormAuthenticator::Navigated] Call 'ValidateAuthentication' event.");
                    // Create AuthenticatedEventArgs to raise 'ValidateAuthentication' event.
                    authenticator_.OnValidateAuthentication(authenticatedEventArgs);
                    System.Diagnostics.Trace.WriteLine("[SLM::FormAuthenticator::Navigated] ValidateAuthentication succeeded.");
                    // Call to the base resource the user wants to access after authentication is complete
                    string tempAuthValidationUrl = authenticator_.AuthenticationValidationUrl;
                    if ( ! string.IsNullOrEmpty(tempAuthValidationUrl))
                    {
                        Uri parsedCookiesValidationUri = new Uri(uri, tempAuthValidationUrl);
                        System.Diagnostics.Trace.WriteLine(String.Format("[SLM::FormAuthenticator::Navigated] parsedCookiesValidationUri: {0}; targetUri: {1}", parsedCookiesValidationUri, targetUri_));
                        // A false reply is turned into an exception so that it takes the same
                        // error path as a failing handler.
                        if (!authenticator_.IsServerAvailableAfterAuthentication(parsedCookiesValidationUri, cookieHeaders))
                        {
                            throw new Exception(string.Format("Cookies validation failed. Can't access {0}", parsedCookiesValidationUri.ToString()));
                        }                
                    }
                }
                catch (Exception exception)
                {
                    // Every validation failure stops further DocumentCompleted handling, shows the
                    // generic failure text and raises OnError with the original exception.
                    System.Diagnostics.Trace.WriteLine(string.Format("[SLM::FormAuthenticator::Navigated] Validate authentication failed. {0}.", exception.Message));
                    // Avoid recurring call 'Navigation' event next time.
                    webBrowser_.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
                    ShowInformationMessage(ERROR_AUTH_FAILED_MSG, false);
                    ShowNavigationStatusMessage(STATUS_ERROR_MSG);
                    // raise 'Error' event
                    CommonErrorEventArgs errorEventArgs = new CommonErrorEventArgs(exception, uri.ToString(), this);
                    authenticator_.OnError(errorEventArgs);
                    return false;
                }

                // On a mismatch with ExpectedUsername this returns false without showing a
                // message, because ValidateUsername has already raised OnError.
                if (ValidateUsername(username, cookieHeaders))
                {
                    isAuthenticated_ = true;
                    // 1. Save cookie for further use
                    authenticator_.Cookies = cookieHeaders;

                    // 2. Call method. - Dispatch by Extends or Conformance
                    ShowInformationMessage(INFO_AUTHENTICATED_MSG, false);
                    ShowNavigationStatusMessage(STATUS_DONE_MSG);
                    this.TopMost = true;
                    if (isRunComShowDialog_)
                    {
                        System.Diagnostics.Trace.WriteLine("[SLM::AuthenticationForm::Navigated] COM Dialog: Close form and pass event args data to 'Authenticator'");
                        // On the COM dialog path the modal dialog is ended, and the args are
                        // stored on the authenticator rather than raised as an event.
                        Close();
                        // The 'Closed' event will run after passing in ContinueTo[User]Operation(CommonClientOperation commonClient).
                        authenticator_.SetAuthenticatedEventArgs(authenticatedEventArgs);
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine("[SLM::AuthenticationForm::Navigated] Call 'OnAuthenticated'");
                        authenticator_.OnAuthenticated(authenticatedEventArgs);
                    }
                    return true;
                }
                return false;
            }
        }



        /// <summary>
        /// Capture the navigation information.
        /// </summary>
        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(@"[SLM::AuthenticationForm::Navigating] : '{0}'", e.Url.ToString()));
            // Each new navigation voids an earlier success until ParseCookie accepts cookies
            // again.
            isAuthenticated_ = false;
            this.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
            ShowNavigationStatusMessage(STATUS_NAVIGATING_MSG + " " + e.Url.ToString());
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            Uri webBrowserUri = e.Url;
            System.Diagnostics.Trace.WriteLine(string.Format("\n[SLM::AuthenticationForm::Navigated] : '{0}'", webBrowserUri.ToString()));

            this.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;
            string absolutePath = webBrowserUri.AbsolutePath;
            // Pages other than the target pass through unless their path is exactly /qcbin or
            // /qcbin/; the comparison is ordinal, so /QCBIN does not match. When the page is the
            // target itself, isQcbinContext_ keeps the value left by an earlier page.
            if (!IsSameUri(webBrowserUri, targetUri_))
            {
                // Assume to determine which context is between 'Extends context' and 'Conformance context'?
                isQcbinContext_ = string.CompareOrdinal(absolutePath, "/qcbin") == 0 ||
                                  string.CompareOrdinal(absolutePath, "/qcbin/") == 0;
                if (!isQcbinContext_)
                {
                    // "Navigating" URL
                    ShowNavigationStatusMessage(webBrowserUri.ToString());
                    System.Diagnostics.Trace.WriteLine("[SLM::AuthenticationForm::Navigated] Done.");
                    return;
                }
            }

            #region Parse cookies after authentication is complete
            // Stop navigation to targetUri_.
            webBrowser_.Stop();
            // Cookies are read through InternetGetCookieEx for the exact URL reached.
            String cookieHeaders = null;
            try
            {
                System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::Navigated] ReadCookieHeadersAsString() for '{0}'", webBrowserUri.ToString()));
                cookieHeaders = ReadCookieHeadersAsString(webBrowserUri);
            }
            catch (Exception ex)
            {
                // A read failure is reported with a generic exception instead of the Win32 one,
                // and ParseCookie is not called.
                System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::Navigated] ReadCookieHeadersAsString() Failed. '{0}'", ex.Message));
                // 1. Show error message only
                ShowInformationMessage(ERROR_READ_RESPONSE_MSG, false);
                ShowNavigationStatusMessage(STATUS_ERROR_MSG);
                // 2. raise the 'Error' event
                CommonErrorEventArgs errorEventArgs = new CommonErrorEventArgs(new Exception("Can't read response cookie headers"), e.Url.ToString(), this);
                authenticator_.OnError(errorEventArgs);
                return;
            }
            // The boolean result is not needed here, since ParseCookie raises its own events.
            ParseCookie(webBrowserUri, isQcbinContext_, cookieHeaders);
            #endregion

            System.Diagnostics.Trace.WriteLine("[SLM::AuthenticationForm::Navigated] Done.");
        }

        /// <summary>
        /// Called when a frame (inside a window) is done navigating and .NET client finishes the creation of the document object's properties. 
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            System.Diagnostics.Trace.WriteLine(@"[SLM::AuthenticationForm::DocumentCompleted] Hide 'Redirect' message");
            // Acts only while the browser is hidden. If no sign-in has succeeded, the page that
            // just loaded is revealed in place of the label; either way the handler removes
            // itself, so it acts at most once per subscription.
            if (!webBrowser_.Visible)
            {
                if (!isAuthenticated_)
                {
                    // Restore WebBrowser
                    webBrowser_.Visible = true;
                    webBrowser_.BringToFront();
                    // Keeps the label visible exactly when the browser is not.
                    redirectLabel_.Visible = !webBrowser_.Visible;
                    this.UseWaitCursor = false;
                }
                // Avoid recurring call final document completed event 
                webBrowser_.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            }
        }

        private void webView_NavigationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            this.UseWaitCursor = false;
            var absolutePath = webView_.Source.AbsolutePath;
            System.Diagnostics.Trace.WriteLine(string.Format("\n[SLM::AuthenticationForm::NavigationCompleted] : '{0} {1} {2}'", absolutePath, e.IsSuccess, e.WebErrorStatus));
            // Failed navigations split into transient connection errors, which are retried through
            // RetryTimer_, and all others, which leave the WebView2 error page on view.
            if (!e.IsSuccess)
            {
                switch (e.WebErrorStatus)
                {
                    //retry connection
                    case Microsoft.Web.WebView2.Core.CoreWebView2WebErrorStatus.ConnectionReset:
                    case Microsoft.Web.WebView2.Core.CoreWebView2WebErrorStatus.Disconnected:
                    case Microsoft.Web.WebView2.Core.CoreWebView2WebErrorStatus.ConnectionAborted:
                    case Microsoft.Web.WebView2.Core.CoreWebView2WebErrorStatus.Unknown:
                        {
                            //retry the webView due to the connection failure
                            //hide the white page, show again the loading message
                            if (!RetryTimer_.Enabled && retryCount_ < 6)
                            {
                                webView_.Visible = false;
                                redirectLabel_.BringToFront();
                                RetryTimer_.Start();
                            }
                            break;
                        }
                    default:
                        {
                            //if we have a failure which is not in the list above, e.g. host not found, we are in a very bad situation
                            //display the webView
                            webView_.Visible = true;
                            webView_.BringToFront();
                            break;
                        }
                }
            }

            else
            {
                // navigation succeeded, display the webview
                webView_.Visible = true;
                webView_.BringToFront();
            }

            // The page is checked against the target or the /qcbin path just as in
            // webBrowser_Navigated.
            if (e.IsSuccess)
            {
                if (!IsSameUri(webView_.Source, targetUri_))
                {
                    // Assume to determine which context is between 'Extends context' and 'Conformance context'?
                    isQcbinContext_ = string.CompareOrdinal(absolutePath, "/qcbin") == 0 ||
                                      string.CompareOrdinal(absolutePath, "/qcbin/") == 0;
                    if (!isQcbinContext_)
                    {
                        return;
                    }
                }
                #region Parse cookies after authentication is complete
                // Stop navigation to targetUri_.
                try
                {
                    System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::NavigationCompleted] ReadCookieHeadersAsString() for '{0}'", webView_.Source.ToString()));
                    // Cookies are not read here: GetCookies is called for the current URL, the
                    // view is sent back, and CookieTimer_ then waits in OnCookieTick until
                    // WebViewUtils.IsReady before passing WebViewUtils.Cookies to ParseCookie.
                    webView_.Stop();
                    var cookieManager = webView_.CoreWebView2.CookieManager;
                    var url = webView_.Source.ToString();
                    WebViewUtils.GetCookies(cookieManager, url);
                    webView_.SendToBack();
                    CookieTimer_.Start();
                }
                catch (Exception ex)
                {
                    // Any exception in these steps is reported like a failed cookie read, and the
                    // method returns without further steps.
                    System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::NavigationCompleted] ReadCookieHeadersAsString() Failed. '{0}'", ex.Message));
                    // 1. Show error message only
                    ShowInformationMessage(ERROR_READ_RESPONSE_MSG, false);
                    ShowNavigationStatusMessage(STATUS_ERROR_MSG);
                    // 2. raise the 'Error' event
                    CommonErrorEventArgs errorEventArgs = new CommonErrorEventArgs(new Exception("Can't read response cookie headers"), webView_.Source.ToString(), this);
                    authenticator_.OnError(errorEventArgs);
                    return;
                }
 
                #endregion
            }
        }

        private void AuthenticationForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Logs the authenticator settings that shaped this session.
            System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::AuthenticationForm_FormClosed] Form closed. InPrivateMode:'{0}', IsEmbeddedBrowser:'{1}', IsForceEmbeddedIEMode:'{2}', ExpectedUsername:'{3}', IsForceAuthMode:'{4}'.",
                authenticator_.InPrivateMode, authenticator_.IsEmbeddedBrowser, authenticator_.IsForceEmbeddedIEMode, authenticator_.ExpectedUsername, authenticator_.IsForceAuthMode));
            // Remove webView_
            var webView = webView_;
            // Only a form that created a WebView2 control removes it and calls
            // ClearWebViewProfile, passing the InPrivateMode flag along.
            if (webView != null)
            {
                this.Controls.Remove(webView);
                WebViewUtils.ClearWebViewProfile(webView_, authenticator_.InPrivateMode);
            }
            // Remove the event handler because it will be duplicated when second time authentication.
            AppDomain.CurrentDomain.AssemblyResolve -= Module1.OnWebView2AssemblyResolve;
        }

        internal string ReadCookieHeadersAsString(Uri uri)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("\n[SLM::AuthenticationForm::ReadCookieHeadersAsString] Uri: '{0}'", uri.AbsoluteUri));

            // The buffer starts with room for 10240 characters; dataSize is passed by reference,
            // so after a failed first call it holds the size the second call is given.
            int dataSize = 1024 * 10;
            StringBuilder cookieData = new StringBuilder(dataSize);

            // Call #01: InternetGetCookieEx()
            System.Diagnostics.Trace.WriteLine("[SLM::AuthenticationForm::ReadCookieHeadersAsString] Call InternetGetCookieEx()");

            // Both calls use the same URL, null cookie name and flag, so the second call returns
            // what the first one sized. Either failure puts the Win32 error code, available
            // because the import sets SetLastError, into the message and into an inner
            // Win32Exception.
            if (!InternetGetCookieEx(uri.ToString(), null, cookieData, ref dataSize, 0x2000, IntPtr.Zero))
            {
                #region If the result is fail
                if (dataSize < 0)
                {
                    var lastError = Marshal.GetLastWin32Error();
                    System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::ReadCookieHeadersAsString][InternetGetCookieEx] 1: Error({0}): InternetGetCookieEx() failed!", lastError));
                    var win32Exception = new Win32Exception(lastError);
                    throw new Exception(string.Format("Failed reading response cookies. ({0}).", lastError), win32Exception);
                }

                // Call #02: InternetGetCookieEx()
                // dataSize: required buffer size -> allocate cookieData
                cookieData = new StringBuilder(dataSize);
                if (!InternetGetCookieEx(uri.ToString(), null, cookieData, ref dataSize, 0x2000, IntPtr.Zero))
                {
                    var lastError = Marshal.GetLastWin32Error();
                    System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::ReadCookieHeadersAsString][InternetGetCookieEx] 2: Error({0}): InternetGetCookieEx() failed!", lastError));
                    var win32Exception = new Win32Exception(lastError);
                    throw new Exception(string.Format("Failed reading response cookies. ({0}).", lastError), win32Exception);
                }
                #endregion
            }

            System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::ReadCookieHeadersAsString] Raw Cookies length: '{0}'", cookieData.Length));

            // This string is what ParseCookie and the authenticator receive as the cookie headers.
            return cookieData.ToString();
        }

        internal bool IsSameUri(Uri webBrowserUri, Uri targetUri)
        {
            // Two references to the same object, including two nulls, count as equal without any
            // parsing; a single null never matches.
            if (ReferenceEquals(webBrowserUri, targetUri))
            {
                return true;
            }
            if (webBrowserUri == null || targetUri == null)
            {
                return false;
            }
            // https://msdn.microsoft.com/en-us/library/system.uri.compare(v=vs.110).aspx
            return Uri.Compare(webBrowserUri, targetUri, UriComponents.Scheme | UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.SafeUnescaped, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        protected virtual void ShowInformationMessage(string message, Boolean useWaitCursor = false)
        {

            System.Diagnostics.Trace.WriteLine(string.Format(@"[SLM::AuthenticationForm::ShowInformationMessage] '{0}'", message));
            // Hides whichever browser control exists and raises the label over it, so the message
            // replaces the page; the method is virtual, so subclasses can change this.
            webBrowser_.Visible = false;
            if (webView_ != null)
            {
                webView_.Visible = false;
            }
            redirectLabel_.Text = message;
            redirectLabel_.Visible = true;
            redirectLabel_.BringToFront();
            // The cursor follows the argument, so callers showing a final result pass false.
            this.UseWaitCursor = useWaitCursor;
        }

        internal void ShowNavigationStatusMessage(string message)
        {
            System.Diagnostics.Trace.WriteLine(string.Format(@"[SLM::AuthenticationForm::ShowNavigationStatusMessage] '{0}'", message));
            statusLabel_.Text = message;
        }
        #endregion

        private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A worker that threw has no result; its error is reported instead.
            if (e.Error != null)
            {
                ShowInformationMessage(e.Error.Message, false);
                authenticator_.OnError(new CommonErrorEventArgs(e.Error, authenticator_.TargetUrl, this));
                return;
            }
            // WaitForSsoToken returns either null on timeout or an entity whose token is
            // non-empty.
            OspAuthEntity app = ((OspAuthEntity)e.Result);
            this.TopMost = true;
            if (app != null && !string.IsNullOrEmpty(app.Entity.Token))
            {
                ShowInformationMessage(INFO_AUTHENTICATED_MSG, false);
                // The token is handed over as the cookie string from which ValidateUsername
                // derives the username when one is expected.
                if(ValidateUsername(null, app.Entity.Token))
                {
                    // Here OnAuthenticated is raised first and the COM dialog closes afterwards,
                    // whereas ParseCookie closes first and stores the args instead.
                    AuthenticatedEventArgs authenticatedEventArgs = new AuthenticatedEventArgs(app.Entity.Token, authenticator_.TargetUrl, this);
                    authenticator_.OnAuthenticated(authenticatedEventArgs);
                    if (isRunComShowDialog_) Close();
                    return;
                }
                Trace.WriteLine(string.Format("Fail to validate the exepcted user: {0}", authenticator_.ExpectedUsername));
                // ValidateUsername has already raised the error event.
                return;
            }
            // Reached when the deadline passed without a token.
            ShowInformationMessage(ERROR_AUTH_TIMEOUT_MSG, false);
            CommonErrorEventArgs errorEventArgs = new CommonErrorEventArgs(new Exception(ERROR_AUTH_TIMEOUT_MSG), authenticator_.TargetUrl, this);
            authenticator_.OnError(errorEventArgs);
        }

        private bool ValidateUsername(string username, string cookie)
        {
            // Without an ExpectedUsername every sign-in is accepted. Otherwise a missing username
            // is derived from the cookie string and compared ordinally ignoring case, so "Alice"
            // matches "alice"; a username that cannot be derived never equals a non-empty
            // expectation and fails.
            if (!String.IsNullOrEmpty(authenticator_.ExpectedUsername))
            {
                Trace.WriteLine("[SLM::AuthenticationForm::ValidateUsername] Validate ExpectedUsername.");
                if(string.IsNullOrEmpty(username))
                {
                    username = authenticator_.GetUsernameAfterAuthentication(cookie);
                }
                if (String.Compare(authenticator_.ExpectedUsername, username, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    CommonErrorEventArgs errorEventArgs = new CommonErrorEventArgs(
                        new Exception(string.Format("Actual authenticated user {0} is not same as expected username {1}", username, authenticator_.ExpectedUsername)), authenticator_.TargetUrl, this);
                    authenticator_.OnError(errorEventArgs);
                    return false;
                }
            }
            return true;
        }
        private void OpenPelrobexInDefaultWebBrowser(string url)
        {
            var uriBuilder = new UriBuilder(authenticator_.TargetUrl);
            uriBuilder.Path = uriBuilder.Path + $"rest/sso/initiations/{url}/sso-confirmations";
            string startUrl = uriBuilder.Uri.ToString(); // Build start string of the URI
            // Dropping top-most status lets the external browser window appear above this waiting
            // form.
            TopMost = false;
            if (authenticator_.InPrivateMode)
            {
                // Build 'ProcessStartInfo'
                Trace.WriteLine("[SLM::AuthenticationForm::OpenPelrobexInDefaultWebBrowser]: Start with Private Mode.");
                // In private mode a ProcessStartInfo for a specific browser executable is built;
                // otherwise the bare URL is passed to Process.Start.
                Process.Start(GetStartUrlByWebBrowser(startUrl));
            }
            else
            {
                Process.Start(startUrl);
            }
            Trace.WriteLine(String.Format("[SLM::AuthenticationForm::OpenPelrobexInDefaultWebBrowser] : Start URL: {0}", startUrl));
        }

        private ProcessStartInfo GetStartUrlByWebBrowser(string url)
        {
            DirectoryInfo dircf = null;
            // These defaults apply when no per-user http association can be read: iexplore.exe
            // with its private flags and no profile folder.
            var browser = "iexplore.exe";
            var args = "-private -noframemerging";
            RegistryKey regKey = null;
            try
            {
                // The ProgId under this key names the browser the current user chose for http
                // links.
                regKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");
                if (regKey != null)
                {
                    var value = regKey.GetValue("Progid");
                    var InstanceTemps = Path.Combine(Path.GetTempPath(), "SharedLoginModule");
                    dircf = null;
                    try
                    {
                        // The shared SharedLoginModule folder under the temp path is deleted with
                        // all its contents and recreated, which removes profiles from earlier
                        // launches; if that fails, the folder is used as it stands.
                        if (Directory.Exists(InstanceTemps))
                        {
                            Directory.Delete(InstanceTemps, true);
                        }
                        dircf = Directory.CreateDirectory(InstanceTemps);
                    }
                    catch (Exception)
                    {
                        dircf = (new DirectoryInfo(InstanceTemps));
                    }

                    #region Create SLM directory into temp folder.
                    Guid gui = Guid.NewGuid();
                    // Each launch gets a fresh subfolder named by a new GUID, passed to the
                    // browser as its user-data or profile directory, so it starts without earlier
                    // session data.
                    dircf = dircf.CreateSubdirectory(gui.ToString());
                    #endregion

                    #region Check and match every webbrowser(Chrome,Edge,Firefox,Internet Explorer) that user use.
                    if (value != null)
                    {
                        // The lowered ProgId is matched by substring in a fixed order, and the
                        // first of "edge", "chrome", "firefox" and "ie" found wins; a ProgId
                        // matching none throws, which PrepareDefaultBrowser turns into false.
                        var progId = value.ToString().ToLower();
                        if (progId.Contains("edge"))
                        {
                            browser = "msedge.exe";
                            args = string.Format("-inprivate --user-data-dir=\"{0}\"", dircf.FullName);
                        }
                        else if (progId.Contains("chrome"))
                        {
                            browser = "chrome.exe";
                            args = string.Format("-incognito --user-data-dir=\"{0}\"", dircf.FullName);
                        }
                        else if (progId.Contains("firefox"))
                        {
                            browser = "firefox.exe";
                            args = string.Format("-private -profile \"{0}\"", dircf.FullName);
                        }
                        else if (progId.Contains("ie"))
                        {
                            browser = "iexplore.exe";
                            args = "-private -noframemerging";
                        }
                        else
                        {
                            throw new Exception("We support Chrome, Edge, Firefox and Internet Explorer with Private Mode in SharedLoginModule.");
                        }
                    }
                    #endregion
                }
            }
            finally
            {
                // The registry key is closed even when the exception for an unmatched browser is
                // thrown.
                if (regKey != null)
                    regKey.Close();
            }
            
            var processStartInfo = new ProcessStartInfo();
            processStartInfo.FileName = browser;
            // Quotes in the URL become %22, so the URL stays one quoted argument; for chrome.exe
            // the arguments read -incognito --user-data-dir="<folder>" "<url>".
            processStartInfo.Arguments = string.Format("{0} \"{1}\"", args, (url ?? string.Empty).Replace("\"", "%22"));
            System.Diagnostics.Trace.WriteLine(String.Format("[SLM::AuthenticationForm::GetStartUrlByWebBrowser] Start {0} with arguments: '{1}'", processStartInfo.FileName, processStartInfo.Arguments));
            return processStartInfo;
        }

        /// <summary>
        /// Replaces the WebBrowser control with a WebView2 control that fills the form and sets up
        /// its environment through WebViewUtils with the private-mode flag. It wires the navigation
        /// handlers and both timers, cookie polling every 50 ms and a first retry delay of 100 ms,
        /// and leaves both timers stopped until a handler starts them.
        /// </summary>
        private void InitEdgeBrowser(bool inPrivateMode)
        {
            this.Controls.Remove(webBrowser_);
            webView_ = new Microsoft.Web.WebView2.WinForms.WebView2();
            WebViewUtils.SetWebViewEnv(webView_, inPrivateMode);
            // 
            // webView_
            // 
            this.webView_.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webView_.Dock = DockStyle.Fill;
            this.webView_.Location = new System.Drawing.Point(0, 0);
            this.webView_.MinimumSize = new System.Drawing.Size(20, 20);
            this.webView_.Name = "WebView_";
            this.webView_.Size = new System.Drawing.Size(584, 736);
            this.webView_.TabIndex = 0;
            this.webView_.NavigationCompleted += new System.EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs>(this.webView_NavigationCompleted);
            this.webView_.NavigationStarting += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs>(this.OnNavigationStarting);
            this.Controls.Add(this.webView_);
            CookieTimer_.Tick += OnCookieTick;
            CookieTimer_.Interval = 50;
            CookieTimer_.Enabled = false;
            RetryTimer_.Tick += OnRetryTick;
            RetryTimer_.Interval = 100;
            RetryTimer_.Enabled = false;
        }

        private void OnServerCertificateErrorDetected(object sender, Microsoft.Web.WebView2.Core.CoreWebView2ServerCertificateErrorDetectedEventArgs e)
        {
            var webViewException = e.ErrorStatus;
            System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::OnServerCertificateErrorDetected] '{0}' for '{1}'", webViewException, e.RequestUri));

            // Let WebView2 handle the server certificate error with its default behavior
            e.Action = Microsoft.Web.WebView2.Core.CoreWebView2ServerCertificateErrorAction.Default;
        }
        #region Event handle
        private void OnNavigationStarting(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs e)
        {
            // Mirrors webBrowser_Navigating for WebView2: any new navigation, redirects included,
            // voids an earlier success.
            isAuthenticated_ = false;
            System.Diagnostics.Trace.WriteLine(string.Format("\n[SLM::AuthenticationForm::OnNavigationStarting] redirect :{0} :, '{1}'", e.IsRedirected, e.Uri));
            this.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;
            ShowNavigationStatusMessage(STATUS_NAVIGATING_MSG + " " + e.Uri);
        }

        private void OnCookieTick(object sender, EventArgs e)
        {
            // Polled on each tick until WebViewUtils reports ready; the timer stops first, so
            // ParseCookie, which may close the form, runs only once.
            if (WebViewUtils.IsReady)
            {
                CookieTimer_.Stop();
                var cookieHeaders = WebViewUtils.Cookies;

                ParseCookie(webView_.Source, isQcbinContext_, cookieHeaders);
                System.Diagnostics.Trace.WriteLine("[SLM::AuthenticationForm::Navigated] Done.");
            }
        }

        /// <summary>
        /// Each tick either reloads the page or, once retryCount_ passes 5, gives up and shows the
        /// failed page; the counter is raised before the test, so ticks 1 to 5 reload and tick 6
        /// gives up.
        /// </summary>
        private void OnRetryTick(object sender, EventArgs e)
        {
            //stop the timer, so we can updated the interval, if we are going to retry again
            if (++retryCount_ > 5)
            {
                System.Diagnostics.Trace.WriteLine("[SLM::AuthenticationForm:: connection Error, maximum retry count reached, give up");
                webView_.Visible = true;
                webView_.BringToFront();
            }
            else
            {
                System.Diagnostics.Trace.WriteLine($"[SLM::AuthenticationForm:: connection Error Retry {retryCount_}/5] ");
                webView_.Reload();
            }

            RetryTimer_.Stop();
            // The delay grows by 100 ms per tick and takes effect when NavigationCompleted next
            // starts the timer, so retries wait 100, 200, 300, 400 and 500 ms and the giving-up
            // tick comes after 600 ms.
            RetryTimer_.Interval = RetryTimer_.Interval + 100;

        }
        #endregion
        /// <summary>
        /// Event handler that is called after WebView2 initialization is completed.
        /// https://docs.microsoft.com/en-us/microsoft-edge/webview2/reference/dotnet/microsoft_web_webview2_winforms/windowsformswebview2control#corewebview2initializationcompleted
        /// </summary>
        /// <param name="sender">WebView2 Control</param>
        /// <param name="e">CoreWebView2 Initialization Event Data</param>
        private void OnCoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            // Content loading and certificate errors are hooked here because CoreWebView2 only
            // exists once initialization has completed.
            webView_.CoreWebView2.ContentLoading += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2ContentLoadingEventArgs>(OnContentLoading);
            webView_.CoreWebView2.ServerCertificateErrorDetected += new EventHandler<Microsoft.Web.WebView2.Core.CoreWebView2ServerCertificateErrorDetectedEventArgs>(OnServerCertificateErrorDetected);
            var webView2UserDataFolder = webView_.CoreWebView2.Environment.UserDataFolder;          
            System.Diagnostics.Trace.WriteLine(string.Format("[SLM::AuthenticationForm::AuthenticationForm] WebView2 user folder: {0}", webView2UserDataFolder));
        }

        private void OnContentLoading(object sender, Microsoft.Web.WebView2.Core.CoreWebView2ContentLoadingEventArgs e)
        {
            if (e.IsErrorPage)
            {
                System.Diagnostics.Trace.WriteLine($"[SLM::AuthenticationForm::OnContentLoading error happened, retry]");
                // On an error page, while retries remain, the loading label is raised over the
                // view and Refresh paints it at once instead of at the next paint.
                if (retryCount_ < 6)
                {
                    redirectLabel_.BringToFront();
                    redirectLabel_.Refresh();
                }
            }
        }
    }
}
