/*
 * Describes a fixed-layout command message for a named pipe and a client that exchanges data over
 * a pipe on the local machine. TDPipeData builds a packed TPipeCommBuffer, holding a command, a
 * size field and a fixed payload array, and turns it into a byte array by marshalling into a
 * pinned buffer. TDProtocolClient keeps pipe and registry constants and a list of version tags.
 * Its VisitNextServer connects to the named pipe and sends one line read from the console.
 */
using EvdeVel.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Web;

using System.Windows.Forms;

namespace EvdeVel.TDProtocol
{
    class TDPipeData
    {
        /// <summary>
        /// Used both as the marshalled array size and as the length allocated in the constructor,
        /// so the byte image always carries this many payload bytes.
        /// </summary>
        private const int DATA_BUFSIZE = 8196;

        /// <summary>
        /// Marshalled as a 4-byte int with values 0, 1 and 2.
        /// </summary>
        public enum TPipeCommand
        {
            ccNone,
            ccGetRank,
            ccActivate
        }

        [Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct TPipeCommBuffer
        {
            public TPipeCommand m_command;
            int m_bufferSize;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = DATA_BUFSIZE)]
            byte[] m_buffer;

            public TPipeCommBuffer(TPipeCommand command)
            {
                this.m_command = command;
                this.m_buffer = new byte[DATA_BUFSIZE];
                // Records the size of the whole marshalled struct, 8204 bytes, not the payload
                // length.
                this.m_bufferSize = Marshal.SizeOf(typeof(TPipeCommBuffer));
            }
        }

        public byte[] GetPipeBuffer(TPipeCommand command)
        {
            TPipeCommBuffer p = new TPipeCommBuffer(command);
            return StructToByteArray(p);
        }

        private byte[] StructToByteArray(TPipeCommBuffer pipeCommBuffer)
        {
            try
            {
                byte[] bytes = new byte[Marshal.SizeOf(pipeCommBuffer)];
                // The array is pinned so the GC cannot move it while StructureToPtr writes through
                // its raw address; it remains an ordinary managed array after Free.
                GCHandle bytesHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
                Marshal.StructureToPtr(pipeCommBuffer, bytesHandle.AddrOfPinnedObject(), false);
                bytesHandle.Free();
                return bytes;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }

    class TDPipeImp
    {
        enum TPipeCommResult
        {
            crSuccess,
            crFailure,
            crPending,
            crTerminate
        }

        public void VisitNextServer(string context, string pipeName)
        {
            NamedPipeClientStream pipeStream = new NamedPipeClientStream(".");
        }
    }

    class TDProtocolClient
    {
        /// <summary>
        /// The Windows path prefix for a pipe on the local machine.
        /// </summary>
        const string PIPE_NAME_PREFIX = "\\\\.\\pipe\\";
        const char ParamDelim = '&';
        const char ValueDelim = '=';
        const string PELROBEXExpKey = "Software\\DRARORO\\PELROBEX Explorer\\";
        const int DEF_CREATE_NEW_TRY_COUNT = 30;  //默认重试30次
        const int DEF_CREATE_NEW_TIMEOUT = 100;   //默认重试超时时间100毫秒
        const string RegKeyRunAE = "RunPelrobexExplorer";

        enum TALMExplorerVersion
        {
            NA,
            _10_00_,
            _11_00_,
            _11_50_,
            _11_51_
        }

        const string SERVER_VERSION_PARAMETER = "VERSION";
        /// <summary>
        /// Filled in the constructor with four tags in the order of the TALMExplorerVersion members
        /// after NA.
        /// </summary>
        private IList<string> PELROBEXVersionMap;

        public TDProtocolClient(string url)
        {
            this.PELROBEXVersionMap = new List<string>();
            this.PELROBEXVersionMap.Add("_10_00_");
            this.PELROBEXVersionMap.Add("_11_00_");
            this.PELROBEXVersionMap.Add("_11_50_");
            this.PELROBEXVersionMap.Add("_11_51_");
        }

        public void PerformTDCommand(string se)
        {

        }

        private string readregistry()
        {
            return string.Empty;
        }

        public string FullPipeName
        {
            get
            {
                return string.Empty;
            }
        }

        public void LocateServer()
        {
            
        }

        public void VisitNextServer(string context, string pipeName, ref int rank)
        {
            // This is the only assignment to rank in the method, so callers receive -1 after the
            // exchange.
            rank = -1;

            using (NamedPipeClientStream pipeStream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            {
                // Connect with no timeout waits until the server side of the pipe is available.
                pipeStream.Connect();

                // Disposing the writer also disposes the pipe stream; AutoFlush sends the line as
                // soon as WriteLine is called.
                using (StreamWriter writer = new StreamWriter(pipeStream))
                {
                    writer.AutoFlush = true;
                    // Blocks until a line is read from standard input.
                    Console.Write("Enter text: ");
                    writer.WriteLine(Console.ReadLine());
                }
            }
        }

        public void Write(TDPipeData data)
        {
        }

        public void Read()
        {
            
        }
    }
}
