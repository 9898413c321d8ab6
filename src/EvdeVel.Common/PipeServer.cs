using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace EvdeVel.Common
{
    /// <summary>
    /// The launcher's side of its two named pipes to the spider host: it reads lines from the in
    /// pipe and writes lines to the out pipe. One message is one line.
    /// </summary>
    public class PipeServer
    {
        private readonly NamedPipeServerStream m_inPipe;
        private readonly NamedPipeServerStream m_outPipe;
        private StreamWriter m_writer;
        private readonly object m_writeLock = new object();

        /// <summary>
        /// Raised for each line read from the in pipe, on a worker thread.
        /// </summary>
        public event EventHandler<MessageEventArgs> IncomingMessageReady;

        /// <summary>
        /// Raised, on a worker thread, once the peer has opened the out pipe.
        /// </summary>
        public event EventHandler OnOutPipeReady;

        public PipeServer(string inPipeName, string outPipeName)
        {
            m_inPipe = new NamedPipeServerStream(inPipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            m_outPipe = new NamedPipeServerStream(outPipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Waits for the peer on both pipes without blocking the caller.
        /// </summary>
        public void Start()
        {
            new Thread(ReadIncoming) { IsBackground = true }.Start();
            new Thread(WaitForOutPipe) { IsBackground = true }.Start();
        }

        private void WaitForOutPipe()
        {
            try
            {
                m_outPipe.WaitForConnection();
                lock (m_writeLock)
                {
                    m_writer = new StreamWriter(m_outPipe) { AutoFlush = true };
                }
                Logger.Log("Out pipe connected");
                OnOutPipeReady?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logger.LogFormat("Out pipe closed: {0}", ex.Message);
            }
        }

        private void ReadIncoming()
        {
            try
            {
                m_inPipe.WaitForConnection();
                Logger.Log("In pipe connected");
                using (StreamReader reader = new StreamReader(m_inPipe))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        IncomingMessageReady?.Invoke(this, new MessageEventArgs(line));
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogFormat("In pipe closed: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Writes each message as one line to the out pipe.
        /// </summary>
        public void Write(IList<string> messages)
        {
            lock (m_writeLock)
            {
                foreach (string message in messages)
                {
                    m_writer.WriteLine(message);
                }
            }
        }

        public void Close()
        {
            m_inPipe.Dispose();
            m_outPipe.Dispose();
        }
    }
}
