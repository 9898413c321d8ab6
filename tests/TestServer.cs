/*
 * Runs an HttpListener on a loopback port. A background thread takes one request at a time: it
 * logs the request to Requests, runs the handler registered for its exact path or answers 404,
 * then closes the response. Reply builds handlers from a status, a body and one optional header.
 * Dispose closes the listener, which ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EvdeVel.Tests
{
    /// <summary>
    /// A local HTTP server for the tests: answers each path with the handler given for it and
    /// records the requests.
    /// </summary>
    internal sealed class TestServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        /// <summary>
        /// Keys are matched against the request's AbsolutePath without the query string, using the
        /// comparer of the caller's dictionary.
        /// </summary>
        private readonly Dictionary<string, Action<HttpListenerContext>> m_handlers;

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public string Url { get; }

        public TestServer(Dictionary<string, Action<HttpListenerContext>> handlers)
        {
            m_handlers = handlers;
            // HttpListener prefixes must end in a slash. Test paths are therefore appended as
            // "qcbin...".
            Url = "http://127.0.0.1:" + FreePort() + "/";
            m_listener.Prefixes.Add(Url);
            m_listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The port is free only at the moment of the probe. Another listener could take it before
        /// the caller binds it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The status and the header are set before the body is written, because writing to the
        /// output stream sends the headers.
        /// </summary>
        public static Action<HttpListenerContext> Reply(int status, string body = "", string header = null, string value = null)
        {
            return context =>
            {
                context.Response.StatusCode = status;
                if (header != null)
                {
                    context.Response.AddHeader(header, value);
                }
                byte[] data = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(data, 0, data.Length);
            };
        }

        private void Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. It throws once the listener is
                    // closed, and Serve then returns.
                    context = m_listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                // A logged entry looks like "GET /qcbin/rest/site-session
                // cookie=LWSSO_COOKIE_KEY=abc". The cookie part is left out when no Cookie header
                // was sent.
                Requests.Enqueue(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery
                    + (context.Request.Headers["Cookie"] == null ? string.Empty : " cookie=" + context.Request.Headers["Cookie"]));
                Action<HttpListenerContext> handler;
                if (m_handlers.TryGetValue(path, out handler))
                {
                    handler(context);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // The response is closed here, so handlers only set the status, the headers and
                // the body.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
