/*
 * Carries a failure to handlers of FormAuthenticator's Error event: the exception behind it, the
 * target URL and the form involved. Unlike AuthenticatedEventArgs, its constructor is public.
 * Every value is fixed at construction, stored as given even when null, and exposed read-only.
 */
namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    using System;

    public class CommonErrorEventArgs : EventArgs
    {

        private readonly Exception exception_;
        private readonly string targetUrl_;
        internal readonly AuthenticationForm form_;

        public CommonErrorEventArgs(Exception exception, string targetUrl, AuthenticationForm form)
        {
            this.exception_ = exception;
            this.targetUrl_ = targetUrl;
            this.form_ = form;
        }

        public Exception ReasonException
        {
            get
            {
                return this.exception_;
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
                return this.form_;
            }
        }
    }
}
