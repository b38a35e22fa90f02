/*
 * Gives tests a throwaway HTTP server on 127.0.0.1. The constructor picks a port, starts the
 * listener and serves requests one at a time on a background task until Dispose closes it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace BackEnd.Tests
{
    /// <summary>
    /// A loopback HTTP listener on a free port that answers each request with the handler.
    /// </summary>
    public sealed class TestHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public TestHttpServer(Action<HttpListenerContext> handler)
        {
            Port = FreePort();
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", Port));
            _listener.Start();
            Task.Run(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes GetContext throw, which ends the loop and its
                    // task.
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    try { handler(context); }
                    catch (Exception) { context.Response.StatusCode = 500; }
                    context.Response.Close();
                }
            });
        }

        public int Port { get; private set; }
        public string Address { get { return "127.0.0.1:" + Port; } }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port; the probe is stopped again so the port is
            // open to bind, or, as in FailedDownloadIsReported, left with nothing listening.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
