// Stand-in for the host's IPC helpers (Autodesk.AdvanceSteel.DotNetRoots): the client end of the
// named pipe that the host serves. A pipe named like \\.\pipe\NAME is opened as local pipe NAME.
// Wire format: int = 4 bytes little endian; string = int count of UTF-16 units (-1 for null), then
// the UTF-16LE units.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Autodesk.AdvanceSteel.DotNetRoots
{
    public interface IAstKenelIPCConnection
    {
        bool Connect();
        bool isConnected();
        void Disconnect();
    }

    public class AstPipeWriter
    {
        readonly Stream m_stream;
        readonly BinaryWriter m_writer;
        public AstPipeWriter(Stream stream) { m_stream = stream; m_writer = new BinaryWriter(new BufferedStream(stream), Encoding.Unicode); }

        public bool Write(int value)
        {
            try { m_writer.Write(value); return true; }
            catch (IOException) { return false; }
        }

        public bool Write(string value)
        {
            try
            {
                if (value == null) { m_writer.Write(-1); return true; }
                m_writer.Write(value.Length);
                m_writer.Write(Encoding.Unicode.GetBytes(value));
                return true;
            }
            catch (IOException) { return false; }
        }

        public void FlushBuffers()
        {
            try { m_writer.Flush(); m_stream.Flush(); }
            catch (IOException) { }
        }
    }

    public class AstKernelPipeConnection : IAstKenelIPCConnection
    {
        /// <summary>How long Connect waits for the host to serve the pipe.</summary>
        public static int ConnectTimeoutMs = 10000;

        readonly string m_pipeName;
        NamedPipeClientStream m_stream;
        protected AstPipeWriter m_pipe;

        public AstKernelPipeConnection(string pipeName)
        {
            const string prefix = @"\\.\pipe\";
            m_pipeName = pipeName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? pipeName.Substring(prefix.Length) : pipeName;
        }

        public bool Connect()
        {
            try
            {
                m_stream = new NamedPipeClientStream(".", m_pipeName, PipeDirection.Out);
                m_stream.Connect(ConnectTimeoutMs);
                m_pipe = new AstPipeWriter(m_stream);
                return true;
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
                Disconnect();
                return false;
            }
        }

        public bool isConnected() => m_stream != null && m_stream.IsConnected;

        public void Disconnect()
        {
            m_stream?.Dispose();
            m_stream = null;
            m_pipe = null;
        }
    }
}
