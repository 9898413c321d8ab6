/*
 * Starts SpiderHost.exe as a child process joined to the test by two named pipes. It sends the
 * process a server URL, extra parameters and a start command, then expects a SpiderReady reply
 * naming a deployment folder that is derived from the host and port. Closing the pipes must make
 * the process exit.
 */
using EvdeVel.Common;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace EvdeVel.Tests
{
    public class SpiderHostTests
    {
        [Fact]
        public void HostDeploysForTheServerAndEndsWithThePipes()
        {
            // A fresh suffix keeps repeated or parallel runs from sharing pipe names.
            string suffix = Guid.NewGuid().ToString("N");
            string inPipeName = "launcher_spider_in_pipe_" + suffix;
            string outPipeName = "launcher_spider_out_pipe_" + suffix;
            PipeServer server = new PipeServer(inPipeName, outPipeName);
            BlockingCollection<string> received = new BlockingCollection<string>();
            // Messages arrive on another thread, and the blocking collection lets the test wait
            // for one with a timeout.
            server.IncomingMessageReady += (s, e) => received.Add(e.Message);
            // The commands are written only once the out pipe is ready.
            server.OnOutPipeReady += (s, e) => server.Write(new[]
            {
                "SpiderParameter:TDRootUrl=http://spider-test.example.com:8181/qcbin",
                "SpiderParameter:AdditionalParams=Brand=PELROBEX",
                "SpiderCommand:StartSpider"
            });
            server.Start();

            // as the launcher starts it: the pipe names swapped
            Process host = Process.Start(new ProcessStartInfo(Path.Combine(Utility.GetCurrentDirectory(), "SpiderHost.exe"),
                "-parentprocess=" + Process.GetCurrentProcess().Id + " -inpipename=" + outPipeName + " -outpipename=" + inPipeName)
            { UseShellExecute = false });
            try
            {
                Assert.True(received.TryTake(out string message, 60000), "no answer from SpiderHost");
                Assert.StartsWith("SpiderReady:", message);
                string folder = message.Substring("SpiderReady:".Length);
                // For spider-test.example.com:8181 the expected folder name is
                // spider-test.example.com_8181.
                Assert.Equal("spider-test.example.com_8181", Path.GetFileName(folder));
                Assert.True(Directory.Exists(folder));

                server.Close();
                Assert.True(host.WaitForExit(20000), "SpiderHost did not end when the pipes closed");
            }
            finally
            {
                // If an assertion fails first, the child is killed so it does not outlive the
                // test.
                if (!host.HasExited)
                {
                    host.Kill();
                }
            }
        }
    }
}
