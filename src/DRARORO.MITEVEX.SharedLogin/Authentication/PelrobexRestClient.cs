/*
 * Talks to a single sign-on REST service over HTTP and turns its JSON replies into objects. A
 * caller first calls StartSsoInitiation, which sends a GET to the initiations resource. It then
 * passes the returned entity to VerifyAuthentication, which sends a GET to the resource for that
 * initiation id. Both calls go through SendHttp, which applies the proxy, credentials and user
 * agent from the shared WebgateConfig and attaches every cookie the client has stored so far.
 * Cookies set by one reply are kept in the client's dictionary and sent with later requests, so
 * the verify call carries what the start call received.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace DRARORO.MITEVEX.SharedLogin.Authentication
{
    /// <summary>
    /// JSON contract for a reply shaped as an object whose "auth" member holds "token" and
    /// "initiation-id" strings; members absent from the reply stay null.
    /// </summary>
    [DataContract()]
    class OspAuthEntity
    {
        [DataContract()]
        public class InnerClass
        {
            [DataMember(Name = "token")]
            public string Token;

            [DataMember(Name = "initiation-id")]
            public string InitiationId;
        }
        [DataMember(Name = "auth")]
        public InnerClass Entity;
    }

    class PelrobexRestClient
    {
        /// <summary>
        /// Cookies keyed by name and shared by every request this instance sends; a later
        /// Set-Cookie with the same name replaces the stored one.
        /// </summary>
        private Dictionary<string, Cookie> cookies;
        /// <summary>
        /// Joined to request paths by plain concatenation, so it needs a trailing slash: "base/"
        /// gives "base/rest/sso/initiations".
        /// </summary>
        private string baseUrl;
        private WebgateConfig config;
        public PelrobexRestClient(string baseUrl)
        {
            this.baseUrl = baseUrl;
            // Load hands back one shared configuration object read on its first call, so every
            // client uses the same proxy and credential settings.
            this.config = WebgateConfig.Load();
            this.cookies = new Dictionary<string, Cookie>();
        }

        public OspAuthEntity StartSsoInitiation()
        {
            return this.SendHttp<OspAuthEntity>(System.Net.Http.HttpMethod.Get, new Uri(baseUrl + @"rest/sso/initiations"));
        }

        public OspAuthEntity VerifyAuthentication(OspAuthEntity entity)
        {
            // Needs the entity from StartSsoInitiation; a null entity or null auth member throws
            // here, before SendHttp and its catch are reached.
            return this.SendHttp<OspAuthEntity>(System.Net.Http.HttpMethod.Get, new Uri(string.Format("{0}rest/sso/initiations/{1}", this.baseUrl, entity.Entity.InitiationId)));
        }

        private T SendHttp<T>(System.Net.Http.HttpMethod method, Uri uri)
        {
            StreamReader reader = null;
            HttpWebResponse response = null;

            try
            {
                Trace.WriteLine(string.Format("[SLM::PelrobexRestClient::SendHttp] Send {0} Request to {1}", method.Method, uri.ToString()));
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(uri);
                request.Method = method.Method;
                request.Headers.Add("PtAL","SLM");
                // A fresh container is built for each request from the stored cookies, bound to
                // this request's URI.
                request.CookieContainer = this.GetCookie(uri);
                request.Proxy = config.Proxy;
                request.Credentials = config.Credential;
                request.UserAgent = config.CustomUserAgent;

                // GetResponse throws WebException for error status codes as well as for network
                // failures; both land in the catch below.
                response = (HttpWebResponse)request.GetResponse();
                string cookieResponse = response.GetResponseHeader("Set-Cookie");

                if (!string.IsNullOrEmpty(cookieResponse))
                {
                    // Cookies are split on commas and keep only name=value from the text before
                    // the first ';'. Other attributes are dropped. The value runs to the end, so
                    // it may hold '=' itself.
                    var headerValues = cookieResponse.Split(',');

                    if (headerValues != null && headerValues.Length > 0)
                    {
                        foreach (var value in headerValues)
                        {
                            var cookieValues = value.Split(';');

                            if (cookieValues != null && cookieValues.Length > 0)
                            {
                                var pairs = cookieValues[0].Split(new[] { '=' }, 2);

                                // Fragments without an '=' in their first part are skipped.
                                if (pairs.Length > 1)
                                {
                                    var cookie = new Cookie(((string)pairs.GetValue(0)).Trim(), (string)pairs.GetValue(1));

                                    // Remove before Add keeps the newest value for a name, since
                                    // Dictionary.Add throws on a duplicate key.
                                    if (this.cookies.ContainsKey(cookie.Name))
                                    {
                                        Trace.WriteLine(string.Format("[SLM::PelrobexRestClient::SendHttp] Remove cookie {0}", cookie.Name));
                                        this.cookies.Remove(cookie.Name);
                                    }

                                    this.cookies.Add(cookie.Name, cookie);
                                    Trace.WriteLine(string.Format("[SLM::PelrobexRestClient::SendHttp] Add cookie {0}", cookie.Name));
                                }
                            }
                        }

                    }
                }

               reader = new StreamReader(response.GetResponseStream());

                using (reader)
                {
                    // The body is read as text and re-encoded to UTF-8 bytes because
                    // DataContractJsonSerializer reads from a stream.
                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));

                    var content= (T)new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T)).ReadObject(stream);
                    stream.Close();
                    return content;
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a body that does not deserialize into T, is only traced;
                // the method then falls through to default(T), which is null for OspAuthEntity, so
                // callers must check for null.
                Trace.WriteLine(string.Format("Error: {0}", ex.Message));
                // An error reply arrives only on the exception, since the response variable was
                // never assigned for it, so it is closed here.
                if (ex is WebException && ((WebException)ex).Response != null)
                {
                    ((WebException)ex).Response.Close();
                }
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }

            return default(T);
        }

        private CookieContainer GetCookie(Uri url)
        {
            CookieContainer container = new CookieContainer();

            foreach (var item in this.cookies)
            {
                // CookieContainer.Add with a URI fills in the cookie's domain from that URI when
                // the cookie has none.
                container.Add(url, item.Value);
            }

            return container;
        }
    }
}
