/*
 * Checks the shared-login client against a local TestServer. A probe of server settings and of the
 * server's challenge decides whether single sign-on applies. Cookies from an SSO initiation must
 * come back on the follow-up request, cookies from the embedded form are checked against two
 * endpoints before Authenticated fires, and an unreachable server must raise
 * InvalidPELROBEXUrlException. Each test builds its own server from a path-to-handler map and
 * reads the requests it recorded.
 */
using DRARORO.MITEVEX.SharedLogin;
using DRARORO.MITEVEX.SharedLogin.Authentication;
using System;
using System.Collections.Generic;
using System.Net;
using Xunit;

namespace EvdeVel.Tests
{
    public class SharedLoginTests
    {
        /// <summary>
        /// The {0} placeholder is filled with the authType value that the server reports.
        /// </summary>
        private const string SETTINGS = "<ServerSettings><parameter name=\"authType\" value=\"{0}\"/></ServerSettings>";

        /// <summary>
        /// Starts a server that answers only the serversettings path, so every other path gets 404.
        /// The throwing flag picks IsSLMApplicable2, which may throw, or IsSLMApplicable, which
        /// does not. The result is computed before the using block disposes the server.
        /// </summary>
        private static bool IsSLMApplicable(Action<HttpListenerContext> settings, bool throwing = true)
        {
            using (TestServer server = new TestServer(new Dictionary<string, Action<HttpListenerContext>>
            {
                { "/qcbin/rest/serversettings", settings }
            }))
            {
                // This base URL has no trailing slash, unlike the one given to PelrobexRestClient
                // in the next test.
                FormAuthenticator authenticator = new AuthenticationProvider().CreateFormAuthenticator(server.Url + "qcbin");
                return throwing ? authenticator.IsSLMApplicable2() : authenticator.IsSLMApplicable();
            }
        }

        [Fact]
        public void SsoProbeReadsTheServersAnswer()
        {
            // Expected answers: authType 2 gives yes and 0 gives no, a 302 redirect gives yes, an
            // LWSSO challenge gives no, a Basic challenge gives yes, and a Negotiate challenge
            // throws NotSupportedException.
            Assert.True(IsSLMApplicable(TestServer.Reply(200, string.Format(SETTINGS, 2))));
            Assert.False(IsSLMApplicable(TestServer.Reply(200, string.Format(SETTINGS, 0))));
            Assert.True(IsSLMApplicable(TestServer.Reply(302, string.Empty, "Location", "http://idp.example.com/login")));
            Assert.False(IsSLMApplicable(TestServer.Reply(401, string.Empty, "WWW-Authenticate", "LWSSO realm=\"alm\"")));
            Assert.True(IsSLMApplicable(TestServer.Reply(401, string.Empty, "WWW-Authenticate", "Basic realm=\"alm\"")));
            Assert.Throws<NotSupportedException>(() =>
                IsSLMApplicable(TestServer.Reply(401, string.Empty, "WWW-Authenticate", "Negotiate")));
            // The probe that does not throw answers no.
            Assert.False(IsSLMApplicable(TestServer.Reply(401, string.Empty, "WWW-Authenticate", "Negotiate"), false));
        }

        [Fact]
        public void SsoInitiationCookiesGoBackWhole()
        {
            using (TestServer server = new TestServer(new Dictionary<string, Action<HttpListenerContext>>
            {
                { "/qcbin/rest/sso/initiations", context =>
                    {
                        // The two cookies are sent as separate Set-Cookie headers. Both must reach
                        // the second request, and the first must keep its trailing '=' signs.
                        context.Response.AppendHeader("Set-Cookie", "SESSION=YWJjZA==; Path=/");
                        context.Response.AppendHeader("Set-Cookie", "XSRF=1");
                        TestServer.Reply(200, "{\"auth\":{\"initiation-id\":\"init-1\"}}")(context);
                    }
                },
                { "/qcbin/rest/sso/initiations/init-1", TestServer.Reply(200, "{\"auth\":{\"token\":\"t-1\"}}") }
            }))
            {
                PelrobexRestClient client = new PelrobexRestClient(server.Url + "qcbin/");
                OspAuthEntity started = client.StartSsoInitiation();
                Assert.Equal("t-1", client.VerifyAuthentication(started).Entity.Token);
                // Requests is a queue in arrival order, so index 1 is the poll for init-1 that
                // follows the initiation.
                Assert.Contains("SESSION=YWJjZA==", server.Requests.ToArray()[1]);
                Assert.Contains("XSRF=1", server.Requests.ToArray()[1]);
            }
        }

        [Fact]
        public void CookiesAreValidatedBeforeAuthenticated()
        {
            using (TestServer server = new TestServer(new Dictionary<string, Action<HttpListenerContext>>
            {
                { "/qcbin/rest/is-authenticated", TestServer.Reply(200, "<AuthenticationInfo><Username>alice</Username></AuthenticationInfo>") },
                { "/qcbin/rest/site-session", TestServer.Reply(200, "ok") }
            }))
            {
                FormAuthenticator authenticator = new AuthenticationProvider().CreateFormAuthenticator(server.Url + "qcbin");
                authenticator.IsForceEmbeddedIEMode = true;
                // The validation URL is relative and resolves under the qcbin base, as the
                // recorded request below shows.
                authenticator.AuthenticationValidationUrl = "rest/site-session";
                string cookies = null;
                authenticator.Authenticated += (sender, e) => cookies = e.Cookies;

                using (AuthenticationForm form = authenticator.GetAuthenticationForm())
                {
                    Assert.IsType<AuthenticationEmbeddedIEForm>(form);
                    // The cookie string must reach Authenticated unchanged. Before that,
                    // is-authenticated and then site-session must each be requested carrying it.
                    Assert.True(form.ParseCookie(new Uri(server.Url + "qcbin/"), true, "LWSSO_COOKIE_KEY=abc"));
                }

                Assert.Equal("LWSSO_COOKIE_KEY=abc", cookies);
                // The comparison is element by element in queue order, so it checks the order of
                // the two requests as well as their content.
                Assert.Equal(new[]
                {
                    "GET /qcbin/rest/is-authenticated cookie=LWSSO_COOKIE_KEY=abc",
                    "GET /qcbin/rest/site-session cookie=LWSSO_COOKIE_KEY=abc"
                }, server.Requests);
            }
        }

        [Fact]
        public void UnreachableServerIsAnInvalidUrl()
        {
            // FreePort returns a port that nothing listens on, so the connection is refused rather
            // than answered.
            FormAuthenticator authenticator = new AuthenticationProvider().CreateFormAuthenticator(
                "http://127.0.0.1:" + TestServer.FreePort() + "/qcbin");
            Assert.Throws<InvalidPELROBEXUrlException>(() => authenticator.IsSLMApplicable2());
        }
    }
}
