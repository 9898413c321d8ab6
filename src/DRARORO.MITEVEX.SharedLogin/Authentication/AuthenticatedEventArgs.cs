/*
 * Carries the result of a successful sign-in to handlers of FormAuthenticator's Authenticated and
 * ValidateAuthentication events: the cookie string, the target URL and the form involved. Only
 * code in the same assembly can create it, and all three values are fixed at construction and
 * exposed read-only.
 */
namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    using System;

    public class AuthenticatedEventArgs : EventArgs
    {

        private readonly string cookieHeaders_;
        private readonly string targetUrl_;
        internal readonly AuthenticationForm form_;

        internal AuthenticatedEventArgs(string cookieHeaders, string targetUrl, AuthenticationForm form)
        {
            this.cookieHeaders_ = cookieHeaders;
            this.targetUrl_ = targetUrl;
            this.form_ = form;
        }

        /// <summary>
        /// The string is returned exactly as given; FormAuthenticator.OnAuthenticated copies it
        /// into its own Cookies property.
        /// </summary>
        public string Cookies
        {
            get
            {
                return this.cookieHeaders_;
            }
        }

        public string TargetUrl
        {
            get
            {
                return this.targetUrl_;
            }
        }

        public AuthenticationForm AuthenticationForm
        {
            get
            {
                return form_;
            }
        }
    }
}
