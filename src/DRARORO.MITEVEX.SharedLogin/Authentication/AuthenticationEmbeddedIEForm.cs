/*
 * Hosts the sign-in flow in the WinForms WebBrowser control and reads the session cookies once a
 * navigation reaches the target address or a bare /qcbin path. The control starts hidden, and
 * OnLoad navigates to targetUri_. Navigating marks the form unauthenticated and shows a status
 * message. Navigated either reports the intermediate address, or stops the browser, reads the
 * cookie header string for the URL and passes it to ParseCookie. DocumentCompleted shows the
 * browser when a document finishes while it is still hidden and the form is not authenticated,
 * then detaches itself.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    public partial class AuthenticationEmbeddedIEForm : AuthenticationForm
    {
        /// <summary>
        /// Created hidden in InitializeIE; its visibility is then changed by DocumentCompleted and
        /// ShowInformationMessage.
        /// </summary>
        private WebBrowser webBrowser_;

        internal static AuthenticationEmbeddedIEForm GetInstance(FormAuthenticator authenticator)
        {
            return new AuthenticationEmbeddedIEForm(authenticator);
        }

        /// <summary>
        /// If InitializeIE or the property setup throws, success stays false, so the finally block
        /// disposes the partial form while the exception still reaches the caller.
        /// </summary>
        protected AuthenticationEmbeddedIEForm(FormAuthenticator authenticator) :
            base(authenticator)
        {
            bool success = false;
            try
            {
                InitializeIE();
                webBrowser_.IsWebBrowserContextMenuEnabled = false;
                // Script errors of the login pages are not shown as dialogs.
                webBrowser_.ScriptErrorsSuppressed = true;

                Trace.WriteLine("\n[SLM::AuthenticationEmbeddedIEForm::AuthenticationEmbeddedIEForm] Created.");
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

        private void webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            Trace.WriteLine(String.Format("[SLM::AuthenticationEmbeddedIEForm::Navigating] : '{0}'", e.Url.ToString()));

            // Every navigation resets the base form's authenticated flag before the new page is
            // examined.
            isAuthenticated_ = false;
            
            this.UseWaitCursor = true;
            Cursor.Current = Cursors.WaitCursor;

            // Show "Navigating..." message
            ShowNavigationStatusMessage(STATUS_NAVIGATING_MSG + " " + e.Url.ToString());
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            // bring this window to foreground
            Activate();
            var absolutePath = e.Url.AbsolutePath;

            Trace.WriteLine(String.Format("\n[SLM::AuthenticationEmbeddedIEForm::Navigated] : '{0}'", e.Url.ToString()));

            this.UseWaitCursor = false;
            Cursor.Current = Cursors.Default;

            // Pages other than the target are intermediate steps unless their path is exactly
            // '/qcbin' or '/qcbin/'. For example, '/qcbin/login' only updates the status message,
            // while '/qcbin/' sets isQcbinContext_ to true and goes on to the cookie read. When
            // the address equals the target, the flag keeps its earlier value.
            if (!IsSameUri(e.Url, targetUri_))
            {
                var isQcbinApiUrl = (string.CompareOrdinal(absolutePath, "/qcbin") == 0 || string.CompareOrdinal(absolutePath, "/qcbin/") == 0);
                this.isQcbinContext_ = isQcbinApiUrl;
                if (!isQcbinApiUrl)
                {
                    ShowNavigationStatusMessage(e.Url.ToString());
                    Trace.WriteLine("[SLM::AuthenticationEmbeddedIEForm::Navigated] Done.");
                    return;
                }   
            }

            // Read cookie from IE because client app suppresses the "Set-Cookie"
            webBrowser_.Stop();
            // Stays null only if the read throws, and that path returns before ParseCookie.
            string cookies = null;
            try
            {
                Trace.WriteLine(String.Format("[SLM::AuthenticationEmbeddedIEForm::Navigated] ReadCookieHeadersAsString() for '{0}'", e.Url.ToString()));
                cookies = ReadCookieHeadersAsString(e.Url);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(String.Format("[SLM::AuthenticationEmbeddedIEForm::Navigated] ReadCookieHeadersAsString() Failed. '{0}'", ex.Message));
                ShowInformationMessage(ERROR_READ_RESPONSE_MSG);
                ShowNavigationStatusMessage(STATUS_ERROR_MSG);

                // Fire error event
                var ex_ = new Exception("Can't read response cookie headers");
                var errorArgs = new CommonErrorEventArgs(ex_, e.Url.ToString(), this);
                this.authenticator_.OnError(errorArgs);

                // Returning here skips ParseCookie and leaves DocumentCompleted attached.
                return;
            }

            // A false result from ParseCookie detaches DocumentCompleted, so a later document
            // finishing no longer shows the browser.
            if (!ParseCookie(e.Url, isQcbinContext_, cookies))
            {
                webBrowser_.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
            }

            Trace.WriteLine("[SLM::AuthenticationEmbeddedIEForm::Navigated] Done.");
        }

        /// <summary>
        /// Acts only while the browser is hidden. It then shows the browser unless authentication
        /// has already succeeded, and detaches itself either way, so later documents leave
        /// visibility alone.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Trace.WriteLine("[SLM::AuthenticationEmbeddedIEForm::DocumentCompleted] Hide 'Redirect' message");
            if (!webBrowser_.Visible )
            {
                if (!isAuthenticated_)
                {
                    webBrowser_.Visible = true;
                    webBrowser_.BringToFront();

                    // The redirect label is visible exactly when the browser is not, so here it is
                    // hidden.
                    redirectLabel_.Visible = !webBrowser_.Visible;

                    this.UseWaitCursor = false;
                }
                webBrowser_.DocumentCompleted -= new WebBrowserDocumentCompletedEventHandler(webBrowser_DocumentCompleted);
            }
        }

        /// <summary>
        /// The control is added hidden, so intermediate redirects stay out of view until
        /// DocumentCompleted decides otherwise.
        /// </summary>
        private void InitializeIE()
        {
            webBrowser_ = new WebBrowser();

            webBrowser_.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.webBrowser_.Location = new System.Drawing.Point(0, 0);
            this.webBrowser_.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser_.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser_.Name = "webBrowser_";
            this.webBrowser_.Size = new System.Drawing.Size(584, 736);
            this.webBrowser_.TabIndex = 0;
            this.webBrowser_.DocumentCompleted += this.webBrowser_DocumentCompleted;
            this.webBrowser_.Navigated += webBrowser_Navigated;
            this.webBrowser_.Navigating += this.webBrowser_Navigating;

            this.Controls.Add(webBrowser_);

            webBrowser_.Visible = false;
        }

        /// <summary>
        /// The first navigation, to the target.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            webBrowser_.Navigate(targetUri_);
        }

        protected override void ShowInformationMessage(
            string message, 
            [MarshalAs(UnmanagedType.U1)]
            bool useWaitCursor = false
        )
        {
            // Hiding the browser keeps it from covering the message that the base form shows.
            this.webBrowser_.Visible = false;
            base.ShowInformationMessage(message, useWaitCursor);
        }

    }
}
