/*
 * Runs single sign-out through a modal form: AuthenticationProvider builds a FormLogoutor that
 * holds a slash-terminated server URL, and FormLogoutor creates the LogoutForm. When the form
 * loads, it sends the user to the server's slo page. That page opens either in the default
 * browser, after which the form closes at once, or in an embedded WebBrowser that stays hidden
 * behind a notice until its first document completes. In the embedded case, the form closes itself
 * when navigation reaches the server's logout.jsp. AuthenticationProvider also builds
 * FormAuthenticator instances and widens the process-wide TLS settings while doing so.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.ExceptionServices;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{    
    public partial class LogoutForm : Form
    {
        private WebBrowser webBrowser;
        internal FormLogoutor formLogoutor_;
        private Label labelStatus;
        private Label labelRedirectNotice;
        private PelrobexRestClient client;
        private System.ComponentModel.Container components = null;
        private bool isRunComShowDialog_;
        private WebgateConfig webgateConfig;

        /// <summary>
        /// Loads WebgateConfig and builds the REST client from the logoutor's ServerUrl; OnLoad
        /// reads both once the form is shown.
        /// </summary>
        internal LogoutForm(FormLogoutor formLogoutor)
        {
            formLogoutor_ = formLogoutor;
            webgateConfig = WebgateConfig.Load();
            client = new PelrobexRestClient(formLogoutor.ServerUrl);
            InitializeComponent();
        }

        #region MFC 

        /// <summary>
        /// Centers the form and blocks in a modal loop until it closes; this overload makes parent
        /// the owner, while the parameterless one below lets ShowDialog pick the active window.
        /// </summary>
        internal void RunComClientShowDialog(Control parent){
            isRunComShowDialog_=true;
            StartPosition=FormStartPosition.CenterScreen;
            ShowDialog(parent);
        }

        
        internal void RunComClientShowDialog()
        {
            isRunComShowDialog_=true;    
            StartPosition=FormStartPosition.CenterScreen;     
            ShowDialog();
        }

        internal void ShowStatus(string status)
        {
            labelStatus.Text = status;
        }

        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        void InitializeComponent()
        {
            this.labelStatus = new System.Windows.Forms.Label();
            this.labelRedirectNotice = new System.Windows.Forms.Label();
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // labelStatus
            // 
            this.labelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelStatus.Location = new System.Drawing.Point(0, 739);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(584, 22);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "Single Sign Out...";
            this.labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelRedirectNotice
            // 
            this.labelRedirectNotice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.labelRedirectNotice.Location = new System.Drawing.Point(0, 0);
            this.labelRedirectNotice.Name = "labelRedirectNotice";
            this.labelRedirectNotice.Size = new System.Drawing.Size(584, 739);
            this.labelRedirectNotice.TabIndex = 1;
            this.labelRedirectNotice.Text = "Redirect to Single Sign Out...";
            this.labelRedirectNotice.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // webBrowser
            // 
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(584, 739);
            this.webBrowser.TabIndex = 2;
            this.webBrowser.Visible = false;
            this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowser_DocumentCompleted);
            this.webBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.webBrowser_Navigated);
            this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.OnNavigating);
            // 
            // LogoutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 761);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.labelRedirectNotice);
            this.Controls.Add(this.labelStatus);
            this.Name = "LogoutForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);

        }
        #endregion
        #region overrides

        /// <summary>
        /// The finally block still releases the base form if components.Dispose throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // On the finalizer path (disposing false), components is left alone and only the base
            // form is released.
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
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        private void OnLoad(object sender, EventArgs e)
        {
            string target = string.Format("{0}authentication-point/slo", formLogoutor_.ServerUrl);
            Trace.WriteLine(string.Format("[SLM::LogoutForm::OnLoad] : navigate to '{0}'", target));
            // Yes is set before branching, so the default-browser path, which closes immediately,
            // also reports Yes to the ShowDialog caller.
            DialogResult = DialogResult.Yes;
            // The default browser is used only when StartSsoInitiation returns non-null and the
            // config does not ask for the embedded browser; a null result takes the embedded path
            // whatever the setting.
            if (client.StartSsoInitiation() != null && !webgateConfig.UseEmbededWebBrowser)
            {
                Trace.WriteLine("[SLM::LoutoutForm::OnLoad] : Default Web Browser to logout");
                // Process.Start hands the URL to the shell's default browser, and the form closes
                // without waiting for the logout there to finish.
                Process.Start(target);
                Close();
            }
            else
            {
                Trace.WriteLine("[SLM::LoutoutForm::OnLoad] : User chose Embedded Web Browser to logout.");
                webBrowser.Navigate(target);
            }
        }

        /// <summary>
        /// The browser and the notice fill the same area, so swapping their visibility keeps the
        /// notice up until the first page has fully loaded.
        /// </summary>
        private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            webBrowser.Visible = true;
            labelRedirectNotice.Visible = false;
        }

        private void webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            Trace.WriteLine(string.Format("[SLM::LogoutForm::Navigated] : '{0}'", e.Url.ToString()));
            // Uri.Equals compares against the string parsed as a URI; any other page leaves the
            // form open, so the user must close it if logout.jsp is never reached.
            if (e.Url.Equals(string.Format("{0}authentication-point/logout.jsp", formLogoutor_.ServerUrl)))
            {
                ShowStatus("Single Sign Out succeed");
                Trace.WriteLine("[SLM::LogoutForm::Navigated] : Single Sign Out succeed");
                DialogResult = DialogResult.Yes;
                Close();
            }
        }

        private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            Trace.WriteLine(string.Format("[SLM::LogoutForm::OnNavigating] : '{0}'", e.Url.ToString()));
        }
        #endregion
    }


    #region Authentication providers
    /// <summary>
    /// Holds the server base URL for one logout; outside this assembly, instances come through
    /// AuthenticationProvider.CreateFormLogoutor because the constructor is internal.
    /// </summary>
    public class FormLogoutor
    {
        private readonly string serverUrl_;

        public LogoutForm GetLogoutForm()
        {
            Trace.WriteLine("[SLM::FormLogoutor::GetLogoutForm] Called.");
            return new LogoutForm(this);
        }
        public string ServerUrl
        {
            get
            {
                Trace.WriteLine(string.Format("[SLM::FormLogoutor::ServerUrl::get] Return '{0}'", serverUrl_));
                return serverUrl_;
            }
        }

        internal FormLogoutor(string serverUrl)
        {
            // must be containing '/' in the serverUrl.
            // - i.e. http://127.0.0.1/qcbin/
            if (!serverUrl.EndsWith(@"/"))
                serverUrl += @"/";

            // The trailing '/' lets callers append relative paths such as authentication-point/slo
            // directly; a null serverUrl throws at EndsWith.
            serverUrl_ = serverUrl;
        }
    }

    public class AuthenticationProvider
    {
        /// <summary>
        /// Cast from an integer so the value can be OR-ed into SecurityProtocol alongside Tls12.
        /// </summary>
        private const System.Net.SecurityProtocolType Tls13 = (System.Net.SecurityProtocolType)12288;

        public FormAuthenticator CreateFormAuthenticator(string targetUrl)
        {
            Trace.WriteLine("[SLM::AuthenticationProvider::CreateFormAuthenticator]");

            FormAuthenticator provider = null;
            try
            {
                provider = new FormAuthenticator(targetUrl);

                // ServicePointManager settings are process-wide and stay in effect for every later
                // request, not only this authenticator's.
                System.Net.ServicePointManager.ServerCertificateValidationCallback =
                    Module1.CertificateValidationCallback;
                // |= keeps protocols already enabled and adds these two.
                System.Net.ServicePointManager.SecurityProtocol |=
                    Tls13
                    | System.Net.SecurityProtocolType.Tls12;
            }
            catch (NotSupportedException)
            {
                // A NotSupportedException from any statement in the try lands here: the callback
                // assigned earlier stays set, only Tls12 is added, and provider is returned as is,
                // null if the constructor itself threw.
                Trace.WriteLine(
                    "[SLM::AuthenticationProvider::CreateFormAuthenticator]" +
                    " the .NET runtime version installed on this machine doesn't support tls 1.3");
                System.Net.ServicePointManager.SecurityProtocol |=
                    System.Net.SecurityProtocolType.Tls12;
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(string.Format("[SLM::AuthenticationProvider::CreateFormAuthenticator] Failed: '{0}'", ex.Message));
                throw;
            }
            return provider;
        }

        /// <summary>
        /// Only logs and rethrows; the FormLogoutor constructor does the URL normalization.
        /// </summary>
        public FormLogoutor CreateFormLogoutor(string serverUrl)
        {
            Trace.WriteLine("[SLM::AuthenticationProvider::CreateFormLogoutor]");

            FormLogoutor provider = null;
            try
            {
                provider = new FormLogoutor(serverUrl);
            }
            catch (System.Exception ex)
            {
                Trace.WriteLine(string.Format("[SLM::AuthenticationProvider::CreateFormLogoutor] Failed: '{0}'", ex.Message));
                throw;
            }
            return provider;
        }

    }
    #endregion Authentication providers
}
