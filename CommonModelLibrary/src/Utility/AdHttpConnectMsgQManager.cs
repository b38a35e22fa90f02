/*
 * Singleton hub that carries connect status messages from the WebSocket clients to the device
 * monitors on one background thread. Every event is raised on that single consumer thread, so
 * handlers run one after another and a slow handler holds back every later message. The socket
 * registry is separate and takes no part in the queue's locking.
 */
using CommonModelLibrary.Model;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace CommonModelLibrary.Utility
{
    /// <summary>
    /// The connect message queue between the WebSocket clients (producers) and the monitors, and
    /// the registry of open WebSocket clients by the phone's "ip:port". Producers enqueue under
    /// EnQueueMsgLock and set EventWait when the queue was empty; the manager's own consumer
    /// thread then drains the whole queue, raising ConnectMsgEvevnt for USB messages and
    /// WifiConnectMsgEvevnt for Wi-Fi ones.
    /// </summary>
    public class AdHttpConnectMsgQManager
    {
        public delegate void ConnectMsgHandler(AdConnectMessageQueueStack messageQueueStack);
        public event ConnectMsgHandler ConnectMsgEvevnt;
        public event ConnectMsgHandler WifiConnectMsgEvevnt;

        /// <summary>
        /// Built when the type is first used; the constructor is the only place the consumer thread
        /// starts, so there is one consumer.
        /// </summary>
        private static readonly AdHttpConnectMsgQManager _instence = new AdHttpConnectMsgQManager();
        private readonly ConcurrentDictionary<string, object> _webSockets = new ConcurrentDictionary<string, object>();

        public Queue<AdConnectMessageQueueStack> ConnectMsgMQ { get; } = new Queue<AdConnectMessageQueueStack>();
        public object EnQueueMsgLock { get; } = new object();
        public EventWaitHandle EventWait { get; } = new AutoResetEvent(false);

        private AdHttpConnectMsgQManager()
        {
            Thread consumer = new Thread(ConsumeMessages);
            consumer.IsBackground = true;
            consumer.Name = "AdHttpConnectMsgQ";
            consumer.Start();
        }

        public static AdHttpConnectMsgQManager getInstence()
        {
            return _instence;
        }

        private void ConsumeMessages()
        {
            while (true)
            {
                // AutoResetEvent clears itself on release. A Set made during a drain wakes the
                // loop once more later, which finds the queue empty and waits again.
                EventWait.WaitOne();
                while (true)
                {
                    AdConnectMessageQueueStack message;
                    // Only the dequeue is under the lock; the event is raised after the lock is
                    // released, so producers are not held while a handler runs.
                    lock (EnQueueMsgLock)
                    {
                        if (ConnectMsgMQ.Count == 0)
                        {
                            break;
                        }
                        message = ConnectMsgMQ.Dequeue();
                    }
                    // Any type other than USB (the Wi-Fi aliases) goes to the Wi-Fi event; with no
                    // subscriber the message is dropped.
                    if (message.ConnectEnumType == DeviceConnectEnum.USB)
                    {
                        ConnectMsgEvevnt?.Invoke(message);
                    }
                    else
                    {
                        WifiConnectMsgEvevnt?.Invoke(message);
                    }
                }
            }
        }

        public void AddConnectedWebSocket(string ipAddressPort, object webSocket)
        {
            // The indexer replaces an earlier client stored under the same key.
            _webSockets[ipAddressPort] = webSocket;
        }

        public object FindConnectedWebSocket(string ipAddressPort)
        {
            object webSocket;
            // The null check comes first because ConcurrentDictionary throws on a null key; an
            // unknown key gives null.
            return ipAddressPort != null && _webSockets.TryGetValue(ipAddressPort, out webSocket) ? webSocket : null;
        }

        public void RemoveConnectedWebSocket(string ipAddressPort)
        {
            object webSocket;
            _webSockets.TryRemove(ipAddressPort, out webSocket);
        }
    }
}
