/*
 * Chooses which sign-in form to build for an authenticator. The embedded Internet Explorer form is
 * used when the configuration or the authenticator forces it. Otherwise, unless embedded browsing
 * is requested, a default-browser flow is attempted through PelrobexRestClient. Any failed step of
 * that path falls back to an embedded form: WebView2 when the runtime is installed, Internet
 * Explorer if not.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using DRARORO.MITEVEX.SharedLogin.CommonUtilities;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    public partial class AuthenticationFromCreator
    {
        /// <summary>
        /// The runtime check passed in is the only switch between the two embedded forms.
        /// </summary>
        static AuthenticationForm GetEmbeddedBrowserForm
        (
            [MarshalAs(UnmanagedType.U1)]
            bool webview2Installed,
            FormAuthenticator authenticator
        )
        {
                if (webview2Installed)
                {
                    return AuthenticationEmbeddedEdgeForm.GetInstance(authenticator);
                }
                else
                {
                    Trace.WriteLine($"[SLM::AuthenticationForm::GetAuthenticationForm] : Suiteble WebView2 Runtime is not installed");

                    return AuthenticationEmbeddedIEForm.GetInstance(authenticator);
                }

        }

        public static AuthenticationForm GetAuthenticationForm(FormAuthenticator authenticator)
        {
            WebgateConfig webgateConfig = WebgateConfig.Load();
            // This check runs before the WebView2 probe and before AzureAccountMode is touched, so
            // a forced IE form gets the authenticator unchanged.
            if (webgateConfig.IsForceEmbeddedIEMode|| authenticator.IsForceEmbeddedIEMode)
            {
                Trace.WriteLine(String.Format("[SLM::AuthenticationForm::GetAuthenticationForm] : use embeddedIE by force"));
                return AuthenticationEmbeddedIEForm.GetInstance(authenticator);
            }

            var isWebView2Installed = IsWebView2RuntimeInstalled();

            // The configuration can only turn Azure account mode on; a true value already on the
            // authenticator is kept.
            if (!authenticator.AzureAccountMode)
                authenticator.AzureAccountMode = webgateConfig.IsAllowSingleSignOnUsingOSPrimaryAccount;
            if (!webgateConfig.UseEmbededWebBrowser && !authenticator.IsEmbeddedBrowser)
            {
                var builder = new UriBuilder(new Uri(authenticator.TargetUrl));
                builder.Query = "";
                var pelrobex = new PelrobexRestClient(builder.Uri.ToString());
                var osp = pelrobex.StartSsoInitiation();
                // A null result from StartSsoInitiation sends the flow to the embedded form below.
                if (osp != null)
                {
                    var form = AuthenticationForm.GetInstance(authenticator, pelrobex);
                    // If PrepareDefaultBrowser fails, an embedded form is returned instead of the
                    // form just created.
                    if (!form.PrepareDefaultBrowser(osp))
                    {
                        Trace.WriteLine(String.Format("[SLM::AuthenticationForm::GetAuthenticationForm] : Failed to prepare default browser, use Embeded Web Browser to authenticate"));
                        return GetEmbeddedBrowserForm(isWebView2Installed, authenticator);
                    }

                    Trace.WriteLine(String.Format("[SLM::AuthenticationForm::GetAuthenticationForm] : authenctication by default browser is enabled, use default browser to authenticate"));

                    return form;

                }

                Trace.WriteLine(String.Format("[SLM::AuthenticationForm::GetAuthenticationForm] : authenctication by default browser is disabled,use Embeded Web Browser to authenticate"));

                return GetEmbeddedBrowserForm(isWebView2Installed, authenticator);
            }

            Trace.WriteLine(String.Format("[SLM::AuthenticationForm::GetAuthenticationForm] : User chose Embedded Web Browser to authenticate."));

            return GetEmbeddedBrowserForm(isWebView2Installed, authenticator);
        }
    }
}
