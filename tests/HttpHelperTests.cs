/*
 * Checks that HttpHelper.DownloadString still gets its answer while a file download from the same
 * server is in progress, since the server holds the cab reply back for half a second.
 */
using EvdeVel.Common;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Xunit;

namespace EvdeVel.Tests
{
    public class HttpHelperTests
    {
        [Fact]
        public void StringDownloadAnswersWhileAFileDownloadRuns()
        {
            using (TestServer server = new TestServer(new Dictionary<string, Action<HttpListenerContext>>
            {
                { "/qcbin/client.cab", context => { Thread.Sleep(500); TestServer.Reply(200, "cab")(context); } },
                { "/qcbin/qcservlet", TestServer.Reply(200, "12.50.1.0") }
            }))
            {
                // The returned download is not awaited, so it is still running when the version
                // request is made.
                HttpHelper.DownloadDataAsync(server.Url + "qcbin/client.cab");
                Assert.Equal("12.50.1.0", HttpHelper.DownloadString(server.Url + "qcbin/qcservlet?method=ServerVersion"));
            }
        }
    }
}
