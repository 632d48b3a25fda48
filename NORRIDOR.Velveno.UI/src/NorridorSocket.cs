using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NORRIDOR.Velveno.UI
{
    /// <summary>
    /// The line-based TCP link to the NORRIDOR simulator ("Qxx=value" lines). A background thread
    /// connects, hands on each received line and reconnects two seconds after the link drops, until
    /// Stop. Events are raised on that thread.
    /// </summary>
    internal sealed class NorridorSocket
    {
        private readonly object gate = new object();
        private readonly ManualResetEvent stopped = new ManualResetEvent(false);
        private TcpClient client;
        private StreamWriter writer;
        private int sent;

        public event Action<string> LineReceived;
        public event Action Connected;
        public event Action Lost;

        public bool IsConnected { get; private set; }

        public void Start(string host, int port)
        {
            stopped.Reset();
            new Thread(() => Run(host, port)) { IsBackground = true, Name = "NORRIDOR link" }.Start();
        }

        public void Stop()
        {
            stopped.Set();
            lock (gate) client?.Close();
        }

        /// <summary>
        /// Writes the line as given (callers end it with "\n"). Without a link the line is dropped;
        /// a failed write closes the link, which the reader then reports as lost.
        /// </summary>
        public void SendMessage(string line)
        {
            lock (gate)
            {
                if (writer == null) return;
                try { writer.Write(line); Interlocked.Increment(ref sent); }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { client.Close(); }
            }
        }

        /// <summary>The number of lines sent since the last call.</summary>
        public int TakeSentCount() => Interlocked.Exchange(ref sent, 0);

        private void Run(string host, int port)
        {
            while (!stopped.WaitOne(0))
            {
                bool wasConnected = false;
                try
                {
                    var tcp = new TcpClient();
                    // A Stop that came before this client was known closes it here.
                    lock (gate) { client = tcp; if (stopped.WaitOne(0)) tcp.Close(); }
                    tcp.Connect(host, port);
                    var stream = tcp.GetStream();
                    lock (gate) { writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true }; IsConnected = wasConnected = true; }
                    Connected?.Invoke();
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null) LineReceived?.Invoke(line);
                }
                catch (Exception ex) when (ex is SocketException || ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException) { }
                lock (gate) { client?.Close(); writer = null; IsConnected = false; }
                if (wasConnected) Lost?.Invoke();
                stopped.WaitOne(2000);
            }
        }
    }
}
