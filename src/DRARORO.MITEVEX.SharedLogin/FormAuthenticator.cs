/*
 * Decides whether SLM applies to a server by probing its rest/serversettings endpoint, and relays
 * the outcome of a sign-in form to subscribers as events. The internal constructor makes the
 * target URL end in a slash and loads a WebgateConfig, whose proxy, credentials, user agent and
 * client certificate go on every outgoing request. The probe runs once per instance and its answer
 * is cached, while the server's loadSLMInPrivate value lands in a static flag shared by all
 * instances. After sign-in, callers invoke OnValidateAuthentication, OnAuthenticated or OnError;
 * arguments stored through SetAuthenticatedEventArgs take precedence over those passed in.
 */
namespace DRARORO.MITEVEX.SharedLogin
{
    using System;

    /// <summary>
    /// Thrown by the probe only in throwing mode (IsSLMApplicable2), when the server cannot be
    /// reached or answers in a way the probe does not recognize. The public InnerException field is
    /// set to the same inner exception given to the base constructor.
    /// </summary>
    public class InvalidPELROBEXUrlException : Exception
    {
        public Exception InnerException;

        public InvalidPELROBEXUrlException(string message, Exception inner) : base(message, inner)
        {
            this.InnerException = inner;
        }
    }
}

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    using System;    
    using System.Net;
    using System.Text;    
    using System.IO;
    using System.Diagnostics;
    using System.Xml;
    using System.ComponentModel;

    public class FormAuthenticator
    {
        /// <summary>
        /// Its path always ends with a slash because the constructor appends one, so the probe can
        /// append a relative path directly.
        /// </summary>
        private readonly string targetUrl_;
        /// <summary>
        /// Cached probe answer; it only has meaning once hasSLMApplicableChecked_ is true.
        /// </summary>
        private bool isSLMApplicable_;        
        /// <summary>
        /// Set at the start of the first probe, before any request is sent. A probe that fails is
        /// therefore never repeated, and later calls return the cached false.
        /// </summary>
        private bool hasSLMApplicableChecked_;        
        /// <summary>
        /// Per-instance setting; InPrivateMode ORs it with the static siteInPrivateMode_.
        /// </summary>
        private bool inPrivateMode_;
        /// <summary>
        /// Once SetAuthenticatedEventArgs has been called, authenticatedEventArgs_ replaces the
        /// argument of OnAuthenticated and OnValidateAuthentication, even when the stored value is
        /// null.
        /// </summary>
        private bool hasAuthenticatedEventArgs_;
        private AuthenticatedEventArgs authenticatedEventArgs_;
        private WebgateConfig webgateConfig;
        /// <summary>
        /// Becomes true after the system proxy answers 407. From then on, this instance's probes go
        /// straight through the configured proxy.
        /// </summary>
        private bool proxyRetryFlag;
        private string authUrl_;
        private bool isEmbeddedBrowser_;
        private bool isForceEmbeddedIEMode_;
        private bool isForceAuthMode_;
        private string expectedUsername_;
        /// <summary>
        /// Empty after construction; replaced with the event's cookie string each time
        /// OnAuthenticated raises Authenticated.
        /// </summary>
        private string cookies_;

        public event EventHandler<AuthenticatedEventArgs> Authenticated;
        public event EventHandler<CommonErrorEventArgs> Error;
        public event EventHandler<AuthenticatedEventArgs> ValidateAuthentication;
        /// <summary>
        /// Form creation is delegated to AuthenticationFromCreator, which receives this instance.
        /// </summary>
        public AuthenticationForm GetAuthenticationForm()
        {
            Trace.WriteLine("[SLM::FormAuthenticator::GetAuthenticationForm] Called.");            
            return AuthenticationFromCreator.GetAuthenticationForm(this);
        }

        /// <summary>
        /// Static, so a loadSLMInPrivate value read by any instance's probe affects InPrivateMode
        /// on every instance. It changes only when a probe parses that parameter.
        /// </summary>
        private static bool siteInPrivateMode_ = false;

        public string TargetUrl
        {
            get
            {
                // First append auth parameter accordingly
                string target_url_to_return = targetUrl_;
                if (IsForceAuthMode && (targetUrl_.IndexOf("forceAuth=") == -1))
                {
                    string forceAuthParam = "forceAuth=true";
                    string appendSymbol;
                    if (targetUrl_.Contains("?"))
                    {
                        appendSymbol = "&";
                    }
                    else
                    {
                        appendSymbol = "?";
                    }
                    target_url_to_return = targetUrl_ + appendSymbol + forceAuthParam;
                }

                Trace.WriteLine(string.Format("[SLM::FormAuthenticator::TargetUrl::get] Return '{0}'", target_url_to_return));

                return target_url_to_return;
            }
        }

        /// <summary>
        /// Runs the server-settings probe at most once per instance, then returns the cached
        /// answer. With withPELROBEXUrlInvalidException false, every failure just leaves the answer
        /// false. With it true, unreachable servers, unrecognized statuses and unexpected errors
        /// surface as InvalidPELROBEXUrlException, and an unknown 401 scheme as
        /// NotSupportedException.
        /// </summary>
        private bool _IsSLMApplicable(bool withPELROBEXUrlInvalidException)
        {
            if (!hasSLMApplicableChecked_)
            {
                HttpWebRequest httpRequest = null;
                HttpWebResponse httpResponse = null;

                try
                {
                    // set default
                    isSLMApplicable_ = false;
                    hasSLMApplicableChecked_ = true;                                        
                    UriBuilder uriBuilder = new UriBuilder(targetUrl_);
                    uriBuilder.Path = uriBuilder.Path + "rest/serversettings";
                    Uri uri = uriBuilder.Uri;       
                    Trace.WriteLine(string.Format("[SLM::FormAuthenticator::IsSLMApplicable] Send GET request to {0}.", uri.AbsoluteUri));

                    // Loops at most twice. The only continue is the single retry after a 407 from
                    // the system proxy; every other path breaks or throws.
                    while (true)
                    {
                        httpRequest = (HttpWebRequest)WebRequest.Create(uri);

                        // The first attempt uses the request's default system proxy with the
                        // current user's default credentials, falling back to the configured proxy
                        // when there is none. The retry always uses the configured proxy.
                        if (!this.proxyRetryFlag)
                        {
                            var systemProxy = httpRequest.Proxy;
                            if (systemProxy != null)
                            {
                                systemProxy.Credentials = CredentialCache.DefaultCredentials;
                            }
                            else
                            {
                                httpRequest.Proxy = this.webgateConfig.Proxy;
                            }
                        }
                        else
                        {
                            httpRequest.Proxy = this.webgateConfig.Proxy;
                        }

                        // Redirects are not followed, so a 302 reaches the switch below, where it
                        // counts as SLM being applicable.
                        httpRequest.AllowAutoRedirect = false;
                        httpRequest.Credentials = webgateConfig.Credential;
                        httpRequest.UserAgent = webgateConfig.CustomUserAgent;
                        if (webgateConfig.ClientCertificate != null)
                        {
                            httpRequest.ClientCertificates.Add(webgateConfig.ClientCertificate);
                        }
 
                        httpRequest.Headers.Add("PtAL", "SLM");

                        try
                        {
                            httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                        }
                        catch (WebException ex)
                        {
                            var resp = (HttpWebResponse)ex.Response;

                            // A 407 triggers one retry. proxyRetryFlag is then true, so a second
                            // 407 is rethrown like any other WebException.
                            if (resp != null && resp.StatusCode == HttpStatusCode.ProxyAuthenticationRequired && !proxyRetryFlag)
                            {
                                Trace.WriteLine("[SLM::FormAuthenticator::IsSLMApplicable] system proxy authentication failed, switch to webgate proxy settings");

                                proxyRetryFlag = true;

                                continue;
                            }

                            // Rethrown to the outer WebException handler, which decides from the
                            // status what the probe means.
                            throw;
                        }

                        Trace.WriteLine(string.Format("[SLM::FormAuthenticator::IsSLMApplicable] Got http response. Status = {0}. {1}. Headers = {2}",
                                httpResponse.StatusCode.ToString(), httpResponse.StatusDescription, httpResponse.Headers.ToString()));

                        // for parsing result
                        StreamReader reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.ASCII);
                        string response = reader.ReadToEnd();

                        Trace.WriteLine(string.Format("[SLM::FormAuthenticator::IsSLMApplicable] Got http response. Body = {0}", response));

                        // Only 200 and 302 can make SLM applicable; any other success status
                        // leaves the default false. A 200 body is parsed as XML, and parse errors
                        // there fall to the general catch below.
                        switch (httpResponse.StatusCode)
                        {
                            case HttpStatusCode.OK:
                                isSLMApplicable_ = DoesServerSupportSLM(response);
                                break;
                            case HttpStatusCode.Found:                                
                                Trace.WriteLine(string.Format("[SLM::FormAuthenticator::IsSLMApplicable] The request was redirected to {0}, SLM is applicable.", httpResponse.GetResponseHeader("Location")));
                                isSLMApplicable_ = true;
                                break;
                        }

                        // Leaves the retry loop once a response has been handled.
                        break;
                    }
                }
                catch (WebException ex)
                {
                    // A failed connection is reported as an invalid URL only in throwing mode;
                    // otherwise it goes on to the status checks below.
                    if (ex.Status == WebExceptionStatus.ConnectFailure && withPELROBEXUrlInvalidException)
                    {
                        throw new InvalidPELROBEXUrlException(ex.Message, ex);
                    }

                    // Kept in httpResponse, so the finally below closes it.
                    var resp = httpResponse = (HttpWebResponse)ex.Response;

                    if (resp != null)
                    {
                        // A 403 means SLM is not applicable.
                        if (resp.StatusCode == HttpStatusCode.Forbidden)
                        {
                            isSLMApplicable_ = false;                            
                        }
                        else if (resp.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            String resHeader = resp.GetResponseHeader("WWW-Authenticate");

                            Trace.WriteLine(
                                String.Format(
                                    "[SLM::FormAuthenticator::IsSLMApplicable] Server returns 401 with WWW-Authenticate = '{0}'",
                                    resHeader));
                            
                            // The scheme of the 401 decides the answer. LWSSO means not applicable
                            // and Basic means applicable. Any other scheme throws
                            // NotSupportedException in throwing mode and leaves false otherwise.
                            if (resHeader.ToUpper().StartsWith("LWSSO"))
                            {
                                Trace.WriteLine("[SLM::FormAuthenticator::IsSLMApplicable] The PELROBEX Server is detected as 12.x PELROBEX Authentication, SLM is not applicable.");
                                isSLMApplicable_ = false;
                            }
                            else if(resHeader.ToUpper().StartsWith("BASIC"))
                            {
                                Trace.WriteLine("[SLM::FormAuthenticator::IsSLMApplicable] The PELROBEX Server is detected as 12.x External Authentication, SLM is applicable.");
                                isSLMApplicable_ = true;
                            }
                            else if (withPELROBEXUrlInvalidException)
                            {
                                // add this check to better handle error
                                throw new NotSupportedException("We just support Basic Authorization in External Authentication and LWSSO Authorization in PELROBEX Authentication");
                            }
                        }
                        else
                        {
                            // Any other error status means an invalid server in throwing mode and
                            // plain false otherwise.
                            if (withPELROBEXUrlInvalidException)
                            {
                                throw new InvalidPELROBEXUrlException(ex.Message, ex);
                            }
                        }
                    }
                    else
                    {
                        // A WebException with no response at all, such as a name-resolution
                        // failure, is treated the same way.
                        if (withPELROBEXUrlInvalidException)
                        {
                            throw new InvalidPELROBEXUrlException(ex.Message, ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Handles non-Web errors such as a malformed URL or XML body. An
                    // InvalidPELROBEXUrlException or NotSupportedException thrown by the
                    // WebException handler is not caught here, because sibling catch blocks never
                    // see exceptions thrown from each other.
                    Trace.WriteLine(string.Format("[SLM::FormAuthenticator::IsSLMApplicable] Exception when checking PELROBEX Server Settings. {0}", ex.Message));

                    if(withPELROBEXUrlInvalidException)
                    {
                        throw new InvalidPELROBEXUrlException(ex.Message, ex);
                    }
                }
                finally
                {
                    // Closes whichever response was obtained: the success response or the one
                    // taken from the WebException.
                    if (httpResponse != null)
                    {
                        httpResponse.Close();
                    }
                }
            }

            return isSLMApplicable_;
        }

        public bool IsSLMApplicable()
        {
            // Non-throwing form of the probe: any failure simply yields false.
            return _IsSLMApplicable(false);
        }
        
        /// <summary>
        /// Same check but throws InvalidPELROBEXUrlException for unreachable or unexpected servers.
        /// </summary>
        [Browsable(false)]         
        public bool IsSLMApplicable2()
        {
            return _IsSLMApplicable(true);
        }
        
        public string AuthenticationValidationUrl
        {
            get
            {
                // When this is null or empty, IsServerAvailableAfterAuthentication skips its check
                // and reports success.
                return authUrl_;
            }
            set
            {
                authUrl_ = value;
            }
        }

        public bool InPrivateMode
        {
            get
            {
                // True if either this instance or the server settings ask for private mode.
                // Setting false clears only the instance flag, so a server value of true still
                // wins.
                return this.inPrivateMode_ || siteInPrivateMode_;
            }
            set
            {
                this.inPrivateMode_ = value;
            }
        }

        public bool IsEmbeddedBrowser
        {
            get
            {
                return isEmbeddedBrowser_;
            }
            set
            {
                isEmbeddedBrowser_ = value;
            }
        }

        public bool IsForceEmbeddedIEMode
        {
            get
            {
                return isForceEmbeddedIEMode_;
            }
            set
            {
                isForceEmbeddedIEMode_ = value;
            }
        }

        /// <summary>
        /// Lets WebView2 sign in with the account the user is signed in to Windows with.
        /// </summary>
        public bool AzureAccountMode { get; set; }

        public bool IsForceAuthMode
        {
            get
            {
                return isForceAuthMode_;
            }
            set
            {
                isForceAuthMode_ = value;
            }
        }


        public string ExpectedUsername
        {
            get
            {
                return expectedUsername_;
            }
            set
            {
                expectedUsername_ = value;
            }
        }

        public string Cookies
        {
            get
            {
                return cookies_;
            }
            set
            {
                cookies_ = value;
            }
        }


        internal FormAuthenticator(string targetUrl)
        {
            isSLMApplicable_ = false;            
            hasSLMApplicableChecked_ = false;            
            inPrivateMode_ = false;
            hasAuthenticatedEventArgs_ = false;
            authenticatedEventArgs_ = null;

            this.webgateConfig = null;

            this.proxyRetryFlag = false;

            Trace.WriteLine(string.Format("\n[SLM::FormAuthenticator::FormAuthenticator] Create for '{0}'", targetUrl));

            if (string.IsNullOrEmpty(targetUrl))
            {
                throw new ArgumentException();
            }

            this.cookies_ = string.Empty;

            UriBuilder uriBuilder = new UriBuilder(targetUrl);

            if (!uriBuilder.Path.EndsWith("/"))
            {
                uriBuilder.Path += "/";
            }

            this.targetUrl_ = uriBuilder.Uri.ToString();
            
            // Every request this class builds reads its proxy, credentials, user agent and client
            // certificate from this configuration.
            this.webgateConfig = WebgateConfig.Load();

            Trace.WriteLine(string.Format("[SLM::FormAuthenticator::FormAuthenticator] Created '{0}'", targetUrl));
        }

        /// <summary>
        /// Stores arguments that override those later passed to OnAuthenticated and
        /// OnValidateAuthentication. A stored null also counts, and it makes OnAuthenticated raise
        /// nothing.
        /// </summary>
        internal void SetAuthenticatedEventArgs(AuthenticatedEventArgs args)
        {
            String s = (args == null) ? "no args (null)" : "args with cookies";

            Trace.WriteLine(string.Format("[SLM::FormAuthenticator::SetAuthenticatedEventArgs] Called with '{0}'", s));

            hasAuthenticatedEventArgs_ = true;
            authenticatedEventArgs_ = args;
        }

        internal bool DoesServerSupportSLM(String response)
        {
            bool rV = false;
            Trace.WriteLine(string.Format("[SLM::FormAuthenticator::DoesServerSupportSLM] Parse HTTP Response'{0}'", response));

            // parse authtype to determine applicable
            // parse LoadSLMInPrivate set InPrivateMode property

            XmlReader reader = XmlReader.Create(new StringReader(response));

            // Positions the reader on the root element. The Read calls that follow walk its
            // descendants, so the root itself is never tested as a parameter.
            reader.MoveToContent();
            while (reader.Read())
            {
                Trace.WriteLine(string.Format("[SLM::FormAuthenticator::DoesServerSupportSLM] Parse XML Response to node: '{0}'", reader.Value));

                if (reader.NodeType == XmlNodeType.Element
                    && reader.Name.Equals("parameter", StringComparison.OrdinalIgnoreCase))
                {
                    if (reader.GetAttribute("name").Equals("authType", StringComparison.OrdinalIgnoreCase))
                    {
                        int authType = int.Parse(reader.GetAttribute("value"));

                        Trace.WriteLine(string.Format("[SLM::FormAuthenticator::DoesServerSupportSLM] authType = '{0}' (2 means OSP SSO, 0 Non-SSO)", authType));

                        rV = (authType == 2);
                    }

                    if (reader.GetAttribute("name").Equals("loadSLMInPrivate", StringComparison.OrdinalIgnoreCase))
                    {
                        siteInPrivateMode_ = bool.Parse(reader.GetAttribute("value"));

                        Trace.WriteLine(string.Format("[SLM::FormAuthenticator::DoesServerSupportSLM] loadSLMInPrivate = '{0}'", InPrivateMode));
                    }
                }
            }

            return rV;
        }        

        /// <summary>
        /// Asks rest/is-authenticated which user the given cookies belong to and returns the text
        /// of the first Username element. It returns an empty string when the cookies cannot be
        /// parsed, when the request or XML parsing fails, or when no Username element is present.
        /// </summary>
        internal string GetUsernameAfterAuthentication(string cookies)
        {
            HttpWebRequest httpRequest;            
            HttpWebResponse httpResponse = null;
            Uri requestUri;
            string username = null;
            XmlReader xmlReader = null;
            Exception el_exception = null;
            string body = string.Empty;

            string targetUrl_temp = targetUrl_;
            targetUrl_temp = targetUrl_temp.Substring(0, targetUrl_.LastIndexOf("/qcbin") + 6);
            UriBuilder uriBuilder = new UriBuilder(targetUrl_temp);
            uriBuilder.Path = uriBuilder.Path + "/rest/is-authenticated";
            requestUri = uriBuilder.Uri;

            Trace.WriteLine(String.Format("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] Send GET request to {0}.", requestUri.ToString()));
            httpRequest = (HttpWebRequest)WebRequest.Create(requestUri);
            httpRequest.Proxy = this.webgateConfig.Proxy;
            httpRequest.Credentials = webgateConfig.Credential;
            httpRequest.UserAgent = webgateConfig.CustomUserAgent;
            if (webgateConfig.ClientCertificate != null)
            {
                httpRequest.ClientCertificates.Add(webgateConfig.ClientCertificate);
            }

            bool supportsCookieContainter = httpRequest.SupportsCookieContainer;
            Trace.WriteLine(string.Format("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] HttpWebRequest::SupportsCookieContainter = {0}.", supportsCookieContainter));

            Trace.WriteLine("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] Try to parse cookies.");
            try
            {
                httpRequest.CookieContainer = new CookieContainer();
                // The cookie string uses header form with semicolons, but SetCookies takes
                // comma-separated cookies, so 'a=1; b=2' is passed as 'a=1, b=2'.
                httpRequest.CookieContainer.SetCookies(requestUri, cookies.Replace(";", ","));
            }
            catch (Exception ex)
            {
                el_exception = ex;
                Trace.WriteLine(String.Format("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] Exception when parsing cookies. {0}", ex.Message));                
                return string.Empty;
            }

            username = string.Empty;

            try
            {
                Trace.WriteLine(String.Format("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] Send request to {0}. ", requestUri.ToString()));
                httpRequest.AllowAutoRedirect = true;
                // For this request, the system web proxy replaces the configured proxy assigned
                // above, and redirects are followed.
                httpRequest.Proxy = HttpWebRequest.GetSystemWebProxy();

                httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                Trace.WriteLine(String.Format("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] Got http response. Status = {0}. {1}. Headers = {2}",
                    httpResponse.StatusCode.ToString(), httpResponse.StatusDescription, httpResponse.Headers.ToString()));

                StreamReader reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.ASCII);
                body = reader.ReadToEnd();
                Trace.WriteLine(string.Format("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] Got http response. Body = {0}", body));

                xmlReader = XmlReader.Create(new StringReader(body));

                xmlReader.MoveToContent();
                while (xmlReader.Read())
                {
                    Trace.WriteLine(String.Format("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] Parse XML Response to node: '{0}'", xmlReader.Value));

                    if (xmlReader.NodeType == XmlNodeType.Element
                        && xmlReader.Name.Equals("Username", StringComparison.OrdinalIgnoreCase))
                    {
                        // Only the first Username element counts; the loop stops there.
                        username = xmlReader.ReadElementString();
                        Trace.WriteLine(string.Format("[SLM::FormAuthenticator::GetUsernameAfterAuthentication] Username = {0}", username));
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, which leaves username as the empty string set
                // before the request.
                el_exception = ex;
                Trace.WriteLine(String.Format("[SLM::FormAuthenticator::OnAuthenticated] Authentication cookies validation failed. No OnAuthenticated event will be generated. {0}", el_exception.Message));                
            }
            finally
            {
                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
            }
            
            return username;
        }

        /// <summary>
        /// Checks that the given cookies still open the given uri. Returns true without any request
        /// when no validation URL is set or the cookies are empty, and false when the cookies
        /// cannot be parsed or the request fails. Otherwise it returns whether the final response,
        /// after redirects, is 200.
        /// </summary>
        internal bool IsServerAvailableAfterAuthentication(Uri uri, String cookies)
        {
            if (string.IsNullOrEmpty(AuthenticationValidationUrl))
            {
                Trace.WriteLine("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] No validation url. Skip validation.");
                return true;
            }

            if (string.IsNullOrEmpty(cookies))
            {
                Trace.WriteLine("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] No cookies was set. Skip validation.");
                return true;
            }

            Trace.WriteLine(String.Format("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] Send GET request to {0}.", uri.ToString()));
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpRequest.Proxy = this.webgateConfig.Proxy;
            httpRequest.Credentials = webgateConfig.Credential;
            httpRequest.UserAgent = webgateConfig.CustomUserAgent;
            if (webgateConfig.ClientCertificate != null)
            {
                httpRequest.ClientCertificates.Add(webgateConfig.ClientCertificate);
            }

            bool supportsCookieContainter = httpRequest.SupportsCookieContainer;
            Trace.WriteLine(string.Format("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] HttpWebRequest::SupportsCookieContainter = {0}.", supportsCookieContainter));

            Trace.WriteLine("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] Try to parse cookies.");
            try
            {
                httpRequest.CookieContainer = new CookieContainer();
                httpRequest.CookieContainer.SetCookies(uri, cookies.Replace(";", ","));
            }
            catch (Exception ex)
            {                
                Trace.WriteLine(string.Format("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] Exception when parsing cookies. {0}", ex.Message));                
                return false;
            }

            // for now, a successful http request to the application project url is
            // assumed to indicate a valid authentication        
            try
            {
                Trace.WriteLine(String.Format("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] Send request to {0}. ", uri.ToString()));
                httpRequest.AllowAutoRedirect = true;
                using (HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse())
                {
                    Trace.WriteLine(String.Format("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] Got http response. Status = {0}. {1}. Headers = {2}",
                        httpResponse.StatusCode.ToString(), httpResponse.StatusDescription, httpResponse.Headers.ToString()));

                    StreamReader reader = new StreamReader(httpResponse.GetResponseStream(), Encoding.ASCII);
                    string body = reader.ReadToEnd();
                    Trace.WriteLine(string.Format("[SLM::FormAuthenticator::IsServerAvailableAfterAuthentication] Got http response. Body = {0}", body));

                    return (httpResponse.StatusCode == HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                // A WebException can carry an error response; no using block owns it, so it is
                // closed here.
                if (ex is WebException && ((WebException)ex).Response != null)
                {
                    ((WebException)ex).Response.Close();
                }
                Exception el_exception = ex;
                Trace.WriteLine(String.Format("[SLM::FormAuthenticator::OnAuthenticated] Authentication cookies validation failed. No OnAuthenticated event will be generated. {0}", el_exception.Message));                
            }
            
            return false;
        }

        /// <summary>
        /// Raises ValidateAuthentication with the stored arguments if SetAuthenticatedEventArgs was
        /// called, and with the given ones otherwise, so handlers may receive null. Always returns
        /// 0.
        /// </summary>
        internal int OnValidateAuthentication(AuthenticatedEventArgs authenticatedArgs)
        {
            Trace.WriteLine("\n[SLM::FormAuthenticator::OnValidateAuthentication] Called");

            AuthenticatedEventArgs args;

            if (hasAuthenticatedEventArgs_)
            {
                args = authenticatedEventArgs_;
            }
            else
            {
                args = authenticatedArgs;
            }

            Trace.WriteLine("[SLM::FormAuthenticator::OnValidateAuthentication] Before raise 'Authenticated' event.");

            if (this.ValidateAuthentication != null)
            {                
                this.ValidateAuthentication(this, args);
            }

            return 0;
        }        

        /// <summary>
        /// Chooses its arguments the same way as OnValidateAuthentication, copies their cookie
        /// string into Cookies, then raises Authenticated. With null arguments neither happens, and
        /// Cookies keeps its previous value.
        /// </summary>
        internal void OnAuthenticated(AuthenticatedEventArgs authenticatedArgs)
        {            
            Trace.WriteLine("\n[SLM::FormAuthenticator::OnAuthenticated] Called");            

            AuthenticatedEventArgs args;

            if (hasAuthenticatedEventArgs_)
            {
                args = authenticatedEventArgs_;
            }
            else
            {
                args = authenticatedArgs;
            }

            if (args != null)
            {
                Trace.WriteLine("[SLM::FormAuthenticator::OnAuthenticated] Raise 'Authenticated' event.");

                this.cookies_ = args.Cookies;

                if (this.Authenticated != null)
                {
                    this.Authenticated(this, args);
                }
            }
            else
            {
                Trace.WriteLine("[SLM::FormAuthenticator::OnAuthenticated] No event raised, args is empty.");
            }
        }

        /// <summary>
        /// Raises Error with the given arguments when there are subscribers; nothing else happens.
        /// </summary>
        internal void OnError(CommonErrorEventArgs errorArgs)
        {
            Trace.WriteLine("\n[SLM::FormAuthenticator::OnError] Called");

            if (this.Error != null)
            {
                this.Error(this, errorArgs);
            }
        }
    }
}
