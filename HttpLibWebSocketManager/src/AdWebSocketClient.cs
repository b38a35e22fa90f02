/*
 * Maintains one WebSocket link to a device and reports every state change through a callback.
 * Start opens the socket and queues a handshake code, then starts two background tasks: a sender
 * loop that drains a message queue onto the socket, and a watchdog that checks every 15 seconds
 * that keep-alive replies arrived. Incoming numeric codes drive the link: a handshake reply starts
 * the keep-alive exchange, each keep-alive reply is answered with another after two seconds, and a
 * disconnect, error or abnormal close tears the socket down and removes the device from the shared
 * connection manager. Closing clears the socket field under a lock that the sender loop also
 * holds.
 */
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using WebSocketSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolsHelper.SysLog;
using static CommonModelLibrary.Utility.AdHttpConnectMsgQManager;
using System.Threading.Tasks;

namespace HttpLib.WebSocketManager
{
    /// <summary>
    /// Nothing in this class reconnects after teardown; each failure path shown here ends in
    /// RemoveConnectedWebSocket.
    /// </summary>
    public class AdWebSocketClient
    {
        private int reconnectCount = 0;
        private string _socketIp;
        private ARDeviceInfo _deviceInfo;
        private WebSocketSharp.WebSocket _cln;
        private CancellationTokenSource cts = new CancellationTokenSource();
        private ConcurrentQueue<string> _messageQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Receives the device, a status code and the connection kind; it is invoked from socket
        /// event threads and from the watchdog task, so calls can overlap.
        /// </summary>
        private Action<ARDeviceInfo, AdWifiConnStatusCode, DeviceConnectEnum> _connectStateAction;
        private DeviceConnectEnum _connectEnumType;
        /// <summary>
        /// Manual-reset event set by each enqueue and by CloseConnect; the sender loop resets it
        /// after waking.
        /// </summary>
        private EventWaitHandle _eventWait = new EventWaitHandle(false, EventResetMode.ManualReset);
        /// <summary>
        /// Counts keep-alive replies since the watchdog's last check; OnMessage increments it and
        /// the watchdog zeroes it every 15 seconds.
        /// </summary>
        private int _connTimeout;

        /// <summary>
        /// Keeps the watchdog running; a DISCONNECT message, a connection exception or the watchdog
        /// itself clears it.
        /// </summary>
        private bool _isKeepLoop;

        /// <summary>
        /// True when this side started the disconnect, so the DISCONNECT echoed by the device is
        /// not reported a second time.
        /// </summary>
        private bool _isRemoved = false;

        /// <summary>
        /// Set by CloseConnect, cleared by Start and by whichever background loop reads it first.
        /// </summary>
        private bool isClosed = false;

        private HashSet<string> hashSet = new HashSet<string>();

        private object hashObject = new object();
        /// <summary>
        /// Held by the sender loop around each send and by CloseConnect, so the socket cannot be
        /// closed and nulled in the middle of a send.
        /// </summary>
        private object _clnLock = new object();

        /// <summary>
        /// Only stores its arguments; no socket exists until Start is called.
        /// </summary>
        public AdWebSocketClient(string socketIp, ARDeviceInfo deviceInfo, Action<ARDeviceInfo, AdWifiConnStatusCode, DeviceConnectEnum> connectStateAction, DeviceConnectEnum connectEnum)
        {
            _connectStateAction = connectStateAction;
            _deviceInfo = deviceInfo;
            _socketIp = socketIp;
            _connectEnumType = connectEnum;
        }
        /// <summary>
        /// Returns true only when the socket is open after Connect; when a socket already exists it
        /// does nothing and returns false.
        /// </summary>
        private bool BuildConnection()
        {
            bool isSuccess = false;
            if (_cln == null)
            {
                try
                {
                    // Only the {0} placeholder of the configured template can be filled, and it
                    // receives the device address.
                    string webSocketAddress = string.Format(AdHttpRequestURLManager.getInstence().webSocketWSRequest, _socketIp);
                    _cln = new WebSocketSharp.WebSocket(webSocketAddress);
                    _cln.OnError += _cln_OnError;
                    _cln.WaitTime = TimeSpan.FromSeconds(30);

                    _cln.OnMessage += (sender, e) =>
                    {
                        string command = e.Data;
                        // The literal "200" also counts as a handshake reply and is reported as
                        // WIFISUCCESS, since only the NAT code overrides the default status below.
                        if (command == Convert.ToInt32(AdWifiConnStatusCode.WIFISUCCESS).ToString() ||
                        command == Convert.ToInt32(AdWifiConnStatusCode.NATCONNECTSUCCESS).ToString() ||
                        command == "200")
                        {
                            LogMessager.WriteInfo(string.Format("BulidConnection Handshake Success:{0}====DeviceType:{1}", command, _connectEnumType));
                            Console.WriteLine("Handshake :" + _socketIp + " === DeviceName:" + _deviceInfo.DeviceName + " ===DeviceType:" + _connectEnumType);
                            AdWifiConnStatusCode statusCode = AdWifiConnStatusCode.WIFISUCCESS;
                            if (command == Convert.ToInt32(AdWifiConnStatusCode.NATCONNECTSUCCESS).ToString())
                            {
                                statusCode = AdWifiConnStatusCode.NATCONNECTSUCCESS;
                            }
                            _connectStateAction?.Invoke(_deviceInfo, statusCode, _connectEnumType);
                            // This first keep-alive starts the exchange the watchdog depends on;
                            // without it the counter stays at zero and the link is dropped after
                            // 15 seconds.
                            SendTaskRequest(Convert.ToInt32(AdWifiConnStatusCode.KEEPCONNECT).ToString());
                        }
                        else if (command == Convert.ToInt32(AdWifiConnStatusCode.KEEPCONNECT).ToString())
                        {
                            // Replies come back roughly every two seconds plus the round trip, so
                            // a 15 second window typically counts six or seven; any count above
                            // zero keeps the link.
                            _connTimeout++;
                            // The sleep runs on the socket's message event and paces the
                            // keep-alive exchange.
                            Thread.Sleep(2000);
                            Console.WriteLine("KeepAlive :" + _socketIp + " === DeviceName:" + _deviceInfo.DeviceName + " ===DeviceType:" + _connectEnumType);
                            SendTaskRequest(Convert.ToInt32(AdWifiConnStatusCode.KEEPCONNECT).ToString());
                        }
                        else if (command == Convert.ToInt32(AdWifiConnStatusCode.DISCONNECT).ToString())
                        {
                            // Stops the watchdog before teardown so it does not report another
                            // DISCONNECT for the same link.
                            _isKeepLoop = false;
                            LogMessager.WriteInfo(string.Format("BulidConnection Disconnect Success:{0}====DeviceType:{1}", command, _connectEnumType));
                            Console.WriteLine("BulidConnection Disconnect :" + _socketIp + " === DeviceName:" + _deviceInfo.DeviceName + " ===DeviceType:" + _connectEnumType);
                            if (!_isRemoved)
                            {
                                _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.DISCONNECT, _connectEnumType);
                            }
                            // Reset so that a later disconnect started by the device is reported
                            // again.
                            _isRemoved = false;
                            RemoveConnectedWebSocket();
                        }
                        else if (command == Convert.ToInt32(AdWifiConnStatusCode.APPFRONTGROUNG).ToString())
                        {
                            LogMessager.WriteInfo("BulidConnection AppFG:" + command);
                            _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.APPFRONTGROUNG, _connectEnumType);
                        }
                        else if (command == Convert.ToInt32(AdWifiConnStatusCode.APPBACKGROUNG).ToString())
                        {
                            LogMessager.WriteInfo("BulidConnection AppBG:" + command);
                            _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.APPBACKGROUNG, _connectEnumType);
                        }
                        else if (command == Convert.ToInt32(AdWifiConnStatusCode.SCREENLIGHTEN).ToString())
                        {
                            LogMessager.WriteInfo("BulidConnection ScreenLighten:" + command);
                            _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.SCREENLIGHTEN, _connectEnumType);
                        }
                        else if (command == Convert.ToInt32(AdWifiConnStatusCode.SCREENSHUT).ToString())
                        {
                            LogMessager.WriteInfo("BulidConnection ScreenShut:" + command);
                            _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.SCREENSHUT, _connectEnumType);
                        }
                        else
                        {
                            LogMessager.WriteInfo("BulidConnection Unknown Error:" + command);
                        }
                    };
                    // Only the abnormal close code is handled; closes with other codes produce no
                    // callback here.
                    _cln.OnClose += (sender, e) =>
                    {
                        if (e.Code == (ushort)CloseStatusCode.Abnormal)
                        {
                            LogMessager.WriteInfo("OnClose Sync WebSocket error:" + e.Code);
                            _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.ERROR, _connectEnumType);
                            RemoveConnectedWebSocket();
                        }
                    };
                    // Connect blocks until the socket opens or fails; a failure is reported through
                    // the error event, which tears the socket down. The handshake is only queued
                    // here and is sent once the sender loop is started by Start.
                    _cln.Connect();
                    //发送连接请求
                    SendHandshakeRequest();
                    // A failed Connect raises the error event, which nulls _cln, hence the null
                    // check; the handshake has still been queued at this point.
                    isSuccess = _cln != null && _cln.ReadyState == WebSocketState.Open;
                    reconnectCount = 0;
                }
                catch (Exception ex)
                {
                    // Stops the watchdog flag before it could start, so a failed build leaves no
                    // loop running.
                    _isKeepLoop = false;
                    LogMessager.WriteInfo("Bulid Wifi task connection exception:" + ex.Message);
                    Console.WriteLine("Wifi Connect Exception:" + _socketIp + " === DeviceName:" + _deviceInfo.DeviceName);
                    _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.ERROR, _connectEnumType);
                    RemoveConnectedWebSocket();
                }
            }
            return isSuccess;
        }
        /// <summary>
        /// The keep-alive watchdog, started by Start.
        /// </summary>
        private void MonitorConnect()
        {
            // Zeroed so that the first 15 second window counts only replies that arrive after this
            // start.
            _connTimeout = 0;
            _isKeepLoop = true;
            Task.Factory.StartNew(() =>
             {
                 while (_isKeepLoop)
                 {
                     // The flag is checked once per cycle, before the sleep, so the loop can
                     // notice a close up to 15 seconds late.
                     if (isClosed)
                     {
                         isClosed = false;
                         LogMessager.WriteInfo("Websocket Close Stop MonitorConnect");
                         break;
                     }
                     Thread.Sleep(15000);
                     // For example, if no KEEPCONNECT reply arrived during the last 15 seconds,
                     // the counter is still 0, so a DISCONNECT is reported and the socket removed.
                     if (_connTimeout <= 0)
                     {
                         _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.DISCONNECT, _connectEnumType);
                         RemoveConnectedWebSocket();
                         LogMessager.WriteInfo("MonitorConnect Disconnect");
                         _isKeepLoop = false;
                         break;
                     }
                     else
                     {
                         // Starts the count afresh for the next 15 second window.
                         _connTimeout = 0;
                     }
                 }
             });
        }

        /// <summary>
        /// 发送握手请求
        /// </summary>
        public void SendHandshakeRequest()
        {
            if (_deviceInfo == null)
            {
                LogMessager.Write(" SendHandshakeRequest _deviceInfo Data is Null", LogMessager.LogMessageType.Error);
                return;
            }
            // The handshake code follows the device's connection type: WifiConnect sends the
            // WIFISUCCESS code, any other type the NATCONNECTSUCCESS code, and OnMessage accepts
            // either one coming back as success.
            if (_deviceInfo.ConnectType == DeviceConnectEnum.WifiConnect)
            {
                SendTaskRequest(Convert.ToInt32(AdWifiConnStatusCode.WIFISUCCESS).ToString());
                return;
            }
            SendTaskRequest(Convert.ToInt32(AdWifiConnStatusCode.NATCONNECTSUCCESS).ToString());
        }

        /// <summary>
        /// _isRemoved is set before the DISCONNECT is queued, and the caller is told right away
        /// without waiting for the phone's reply.
        /// </summary>
        public void DisDeviceConnect()
        {
            LogMessager.WriteInfo(string.Format("Send Disconnect:{0}====DeviceType:{1}", _socketIp, _connectEnumType));
            Console.WriteLine("Send Disconnect :" + _socketIp + " === DeviceName:" + _deviceInfo.DeviceName + " ===DeviceType:" + _connectEnumType);
            _isRemoved = true;
            // The sender loop sends this and then exits; the socket stays open until the device's
            // DISCONNECT reply or an error tears it down.
            SendTaskRequest(Convert.ToInt32(AdWifiConnStatusCode.DISCONNECT).ToString());
            _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.DISCONNECT, _connectEnumType);
        }
        /// <summary>
        /// Also fires when Connect fails inside BuildConnection; it reports ERROR and then tears
        /// down, which nulls _cln.
        /// </summary>
        private void _cln_OnError(object sender, ErrorEventArgs e)
        {
            LogMessager.WriteInfo("_cln_OnError Sync WebSocket error:" + e.Message);
            _connectStateAction?.Invoke(_deviceInfo, AdWifiConnStatusCode.ERROR, _connectEnumType);
            RemoveConnectedWebSocket();
        }

        /// <summary>
        /// Close wbsocket release resource from HttpConncetQueue
        /// </summary>
        public void RemoveConnectedWebSocket()
        {
            // The socket is closed before the manager entry is removed; removal is skipped when
            // the device has no address-port key.
            CloseConnect();
            if (_deviceInfo != null && !string.IsNullOrEmpty(_deviceInfo.IPAddressPort))
            {
                AdHttpConnectMsgQManager.getInstence().RemoveConnectedWebSocket(_deviceInfo.IPAddressPort);
            }
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        private void CloseConnect()
        {
            // Waits for any send already in progress in the sender loop before closing.
            lock (_clnLock)
            {
                if (_cln != null)
                {
                    try
                    {
                        // The closed flag is set before closing so the background loops stop on
                        // their next check; the event wakes a sender loop waiting for a message.
                        isClosed = true;
                        _eventWait.Set();
                        // Only Open or Connecting sockets are closed; sockets already closing or
                        // closed are left alone.
                        if (_cln.ReadyState == WebSocketState.Open || _cln.ReadyState == WebSocketState.Connecting)
                        {
                            _cln.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Close websocket exception:" + ex.Message);
                    }
                    finally
                    {
                        // Clears the field even if Close threw, so the next BuildConnection
                        // creates a fresh socket.
                        _cln = null;
                    }

                }
            }
        }

        /// <summary>
        /// 启动
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            // Cleared so that loops started by this call do not exit at once because of an earlier
            // close.
            isClosed = false;
            if (BuildConnection())
            {
                // The sender loop starts first so the handshake queued by BuildConnection goes
                // out; the watchdog starts after it.
                RequestTaskProgress();
                MonitorConnect();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将消息加入发送队列
        /// </summary>
        /// <param name="message"></param>
        private void SendTaskRequest(string message)
        {
            // The concurrent queue lets event threads and callers enqueue without taking the
            // socket lock; the set wakes a sender loop that is waiting.
            _messageQueue.Enqueue(message);
            _eventWait.Set();
        }

        /// <summary>
        /// 发送队列中的消息
        /// </summary>
        private void RequestTaskProgress()
        {
            // Sends at most one message per iteration and waits only when the queue is empty.
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    if (isClosed)
                    {
                        isClosed = false;
                        LogMessager.WriteInfo("Websocket Close Break RequestTaskProgress SendMessage");
                        break;
                    }
                    if (_messageQueue.Count == 0)
                    {
                        _eventWait.WaitOne();
                        // Reset after waking so that the next empty queue blocks again.
                        _eventWait.Reset();
                    }
                    lock (_clnLock)
                    {
                        string message;
                        // A null or non-open socket ends the loop; any messages left in the queue
                        // stay there unsent.
                        if (_cln != null && _cln.ReadyState == WebSocketState.Open)
                        {
                            if (_messageQueue.TryDequeue(out message))
                            {
                                try
                                {
                                    if (_cln.ReadyState == WebSocketState.Open)
                                    {
                                        _cln.Send(message);
                                    }
                                    // After DISCONNECT is sent the loop exits, so later queued
                                    // messages, including keep-alives, are not sent.
                                    if (message.Equals(Convert.ToInt32(AdWifiConnStatusCode.DISCONNECT).ToString()))
                                    {
                                        LogMessager.WriteInfo("Disconnect Break RequestTaskProgress SendMessage");
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failed send drops that message, logs it and the loop
                                    // carries on.
                                    LogMessager.Write(string.Format("Packet loss:{0} \n RequestTaskProgress SendMessage Exception:{1}", message, e.StackTrace), LogMessager.LogMessageType.Error);
                                }
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("Websocket Exception Break RequestTaskProgress SendMessage");
                            break;
                        }
                    }
                }
            });

        }
    }

}
