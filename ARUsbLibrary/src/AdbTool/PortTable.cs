/*
 * Reserves local TCP ports for adb forwards. GetPortItem scans 31000 to 32000, skips ports it has
 * already handed out or that cannot be bound on loopback, and records the one it returns until
 * Release is called with it.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace ARUsbLibrary.AdbTool
{
    /// <summary>
    /// A local port (CPort) to forward to the phone's socket service port (SPort).
    /// </summary>
    public class PortItem
    {
        public int CPort { get; set; }
        public int SPort { get; set; }
    }

    /// <summary>
    /// Hands out free local ports for adb forwards until they are released.
    /// </summary>
    public class PortTable
    {
        public const int PhoneSocketPort = 55518;
        private const int FirstPort = 31000;
        private const int LastPort = 32000;

        public static PortTable Instance { get; } = new PortTable();

        private readonly HashSet<int> _used = new HashSet<int>();

        public PortItem GetPortItem()
        {
            lock (_used)
            {
                for (int port = FirstPort; port <= LastPort; port++)
                {
                    // The set keeps two callers from getting the same port, and the bind probe
                    // skips ports other programs hold. For example, with 31000 reserved, the next
                    // call gets 31001 if that port binds.
                    if (!_used.Contains(port) && IsFree(port))
                    {
                        _used.Add(port);
                        return new PortItem() { CPort = port, SPort = PhoneSocketPort };
                    }
                }
            }
            // Null once all 1001 ports are reserved or busy.
            return null;
        }

        public void Release(int port)
        {
            lock (_used)
            {
                _used.Remove(port);
            }
        }

        /// <summary>
        /// Binding on loopback and stopping at once shows only that the port was free at that
        /// moment.
        /// </summary>
        private static bool IsFree(int port)
        {
            try
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, port);
                probe.Start();
                probe.Stop();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
