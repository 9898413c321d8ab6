/*
 * Checks PipeServer over two named pipes, one it reads and one it writes. A client connects to
 * both and reads the two lines the server sends once its out pipe is ready. It then writes two
 * lines, which IncomingMessageReady must deliver in the same order.
 */
using EvdeVel.Common;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Xunit;

namespace EvdeVel.Tests
{
    public class PipeServerTests
    {
        [Fact]
        public void LinesTravelBothWays()
        {
            // A fresh suffix gives this run pipe names no other run shares.
            string suffix = Guid.NewGuid().ToString("N");
            PipeServer server = new PipeServer("test_in_" + suffix, "test_out_" + suffix);
            // Messages may arrive on another thread; the blocking collection hands them to the
            // test with a timeout.
            BlockingCollection<string> received = new BlockingCollection<string>();
            server.IncomingMessageReady += (s, e) => received.Add(e.Message);
            // The writes are made from OnOutPipeReady, so they go out only once a client is
            // connected to the out pipe.
            server.OnOutPipeReady += (s, e) => server.Write(new[] { "SpiderParameter:TDRootUrl=http://h/qcbin", "SpiderCommand:StartSpider" });
            server.Start();

            using (var fromServer = new NamedPipeClientStream(".", "test_out_" + suffix, PipeDirection.InOut))
            using (var toServer = new NamedPipeClientStream(".", "test_in_" + suffix, PipeDirection.InOut))
            {
                fromServer.Connect(5000);
                toServer.Connect(5000);
                StreamReader reader = new StreamReader(fromServer);
                Assert.Equal("SpiderParameter:TDRootUrl=http://h/qcbin", reader.ReadLine());
                Assert.Equal("SpiderCommand:StartSpider", reader.ReadLine());

                // AutoFlush sends each line at once instead of when the writer is closed.
                StreamWriter writer = new StreamWriter(toServer) { AutoFlush = true };
                writer.WriteLine("SpiderCreated");
                writer.WriteLine("SpiderReady:/tmp/deploy");
                Assert.True(received.TryTake(out string first, 5000));
                Assert.True(received.TryTake(out string second, 5000));
                Assert.Equal("SpiderCreated", first);
                Assert.Equal("SpiderReady:/tmp/deploy", second);
            }
            // The server is closed after both client streams are disposed.
            server.Close();
        }
    }
}
