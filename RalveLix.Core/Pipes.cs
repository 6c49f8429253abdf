using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace RalveLix
{
    /// <summary>
    /// Reads and writes strings on a pipe, each as a two-byte length followed by UTF-16 text.
    /// </summary>
    public class StreamString
    {
        private readonly Stream _ioStream;
        private readonly UnicodeEncoding _streamEncoding = new UnicodeEncoding();

        public StreamString(Stream ioStream)
        {
            _ioStream = ioStream;
        }

        public string ReadString()
        {
            int high = _ioStream.ReadByte();
            int low = _ioStream.ReadByte();
            if (high < 0 || low < 0) throw new EndOfStreamException("Pipe closed before a message was read");
            var buffer = new byte[high * 256 + low];
            int read = 0;
            while (read < buffer.Length)
            {
                int n = _ioStream.Read(buffer, read, buffer.Length - read);
                if (n <= 0) throw new EndOfStreamException("Pipe closed inside a message");
                read += n;
            }
            return _streamEncoding.GetString(buffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = _streamEncoding.GetBytes(outString);
            int len = Math.Min(outBuffer.Length, UInt16.MaxValue);
            _ioStream.WriteByte((byte)(len / 256));
            _ioStream.WriteByte((byte)(len & 255));
            _ioStream.Write(outBuffer, 0, len);
            _ioStream.Flush();
            return len + 2;
        }
    }

    /// <summary>
    /// A named pipe that answers one request a connection. A request is "ACTION;" or "ACTION,arg,...;"
    /// (an argument may be quoted); the action's handler writes the reply, an unknown action gets "NOK".
    /// </summary>
    public class PipeServer
    {
        protected static readonly ILog Log = LogManager.GetLogger(typeof(PipeServer));

        /// <summary>
        /// The pipe's name; {0} is replaced by Instance. An inspection instance's pipe is "EI-1", "EI-2", ...
        /// </summary>
        protected string nameFormat = PipeClient.InstancePipeFormat;

        public int Instance { get; set; }

        public Dictionary<string, Action<StreamString, ILog, string[]>> Actions { get; } = new Dictionary<string, Action<StreamString, ILog, string[]>>();

        public string PipeName => string.Format(nameFormat, Instance);

        private Thread _thread;
        private volatile bool _stopping;

        public void Start()
        {
            _stopping = false;
            _thread = new Thread(Run) { IsBackground = true, Name = "Pipe " + PipeName };
            _thread.Start();
        }

        public void Stop()
        {
            _stopping = true;
            // Wakes the thread waiting for a connection so it sees the stop.
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut))
                {
                    client.Connect(200);
                }
            }
            catch (Exception) { }
            _thread?.Join(1000);
        }

        private void Run()
        {
            NamedPipeServerStream next = null;
            while (!_stopping)
            {
                try
                {
                    next ??= new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                    next.WaitForConnection();
                    var pipe = next;
                    next = null;
                    if (_stopping)
                    {
                        pipe.Dispose();
                        break;
                    }
                    // The next instance waits before this one closes, so a client is never refused, and each
                    // request is answered on its own thread, so a slow one (PAUSE) holds up no other.
                    next = new NamedPipeServerStream(PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                    new Thread(() => Answer(pipe)) { IsBackground = true }.Start();
                }
                catch (Exception ex)
                {
                    Log.Error($"Pipe [{PipeName}] failed: {ex.Message}", ex);
                }
            }
            next?.Dispose();
        }

        private void Answer(NamedPipeServerStream pipe)
        {
            try
            {
                using (pipe)
                {
                    var ss = new StreamString(pipe);
                    HandleRequest(ss, ss.ReadString());
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Pipe [{PipeName}] request failed: {ex.Message}", ex);
            }
        }

        protected void HandleRequest(StreamString ss, string request)
        {
            string[] parts = ParseRequest(request);
            if (Actions.TryGetValue(parts[0], out var action))
            {
                var args = new string[parts.Length - 1];
                Array.Copy(parts, 1, args, 0, args.Length);
                action(ss, Log, args);
            }
            else
            {
                Log.Error($"Pipe [{PipeName}] unknown request [{request}]");
                ss.WriteString("NOK");
            }
        }

        /// <summary>
        /// "CACHE_FILE,\"a,b.xml\";" gives { "CACHE_FILE", "a,b.xml" }.
        /// </summary>
        public static string[] ParseRequest(string request)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in request.Trim().TrimEnd(';'))
            {
                if (c == '"') quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else current.Append(c);
            }
            parts.Add(current.ToString());
            return parts.ToArray();
        }
    }

    /// <summary>
    /// Sends one request to a PipeServer and waits for its reply.
    /// </summary>
    public class PipeClient
    {
        public const string InstancePipeFormat = "EI-{0}";

        /// <summary>
        /// Sends a request to the pipe of inspection instance number instance.
        /// </summary>
        public static bool SendRequest(int instance, string request, int timeoutMilliseconds, out string response)
        {
            return SendRequestEx(string.Format(InstancePipeFormat, instance), request, timeoutMilliseconds, out response);
        }

        /// <summary>
        /// False when the pipe is not there, or no reply comes within the timeout.
        /// </summary>
        public static bool SendRequestEx(string pipeName, string request, int timeoutMilliseconds, out string response)
        {
            response = null;
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
            // The exchange runs on the caller's thread; closing the pipe at the timeout ends a wait for the reply.
            using (new Timer(_ => client.Dispose(), null, timeoutMilliseconds, Timeout.Infinite))
            {
                try
                {
                    client.Connect(timeoutMilliseconds);
                    var ss = new StreamString(client);
                    ss.WriteString(request);
                    response = ss.ReadString();
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
