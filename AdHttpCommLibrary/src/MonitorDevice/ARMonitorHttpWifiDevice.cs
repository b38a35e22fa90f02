/*
 * Pairs phones over Wi-Fi by QR code and turns their connection states into events. A caller asks
 * for the code image, which fetches a token from the Wi-Fi request URL and starts a background
 * poll on that token. Once the poll gets the phone's addresses, it builds the device record, pings
 * the phone and opens a web socket whose status callbacks are queued on the shared message
 * manager. The manager's WifiConnectMsgEvevnt and the poll itself feed one handler that fetches
 * device details, updates the device registry and raises the public events. _qrLock guards the
 * cached code and the set of live polls, and each new poll cancels the older ones.
 */
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using HttpLib;
using HttpLib.WebSocketManager;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;

namespace AdHttpCommLibrary.MonitorDevice
{
   public class ARMonitorHttpWifiDevice
   {
        /// <summary>
        /// 设备链接成功
        /// </summary>
        /// <param name="deviceInfo"></param>
        public delegate void ARConnectedWifiHandler(ARDeviceInfo deviceInfo);
        /// <summary>
        /// 连接中
        /// </summary>
        /// <param name="deviceInfo"></param>
        public delegate void ARConnectingWifiHandler(ARDeviceInfo deviceInfo);
        /// <summary>
        /// 设备断开连接
        /// </summary>
        /// <param name="deviceInfo"></param>
        public delegate void ARDisconnectWifiHandler(ARDeviceInfo deviceInfo);
        /// <summary>
        /// 连接失败产生的错误值
        /// </summary>
        public delegate void ARConnectErrorWifiHandler(ARDeviceInfo deviceInfo, int StatusCode);
        /// <summary>
        /// 二维码失效
        /// </summary>
        /// <param name="isInvalid"></param>
        public delegate void ARWifiQRInvalidHandler(bool isInvalid);

        /// <summary>
        /// app启动状态
        /// </summary>
        /// <param name="deviceInfo"></param>
        public delegate void ARAppStatusHandler(ARDeviceInfo deviceInfo, int statusCode);

        private bool _isMonitorResult = false;
        private List<AndroidHttpWifiResponseTrack> _connectionCaches = new List<AndroidHttpWifiResponseTrack>(); //保存响应体信息，方便超时Disconnect
        /// <summary>
        /// Token sources of polls started by MonitorData and not yet finished. An entry is removed
        /// by the poll's cancel callback or by the poll itself under _qrLock, and a new MonitorData
        /// cancels and clears whatever is left.
        /// </summary>
        private List<CancellationTokenSource> _cancelList = new List<CancellationTokenSource>();
        private int _connectCount = 0;
        /// <summary>
        /// Shared connection message manager. Its WifiConnectMsgEvevnt drives
        /// WifiConnectQMsgEvevntMethod, its queue receives web socket states from
        /// ConnectStateActionHandler, and it keeps the connected sockets keyed by the address
        /// string.
        /// </summary>
        AdHttpConnectMsgQManager _msgQManager;
        /// <summary>
        /// Created on the first getInstence call; the public constructor still allows other
        /// instances, each subscribing its own handler to the manager event.
        /// </summary>
        static ARMonitorHttpWifiDevice _instence;

        /// <summary>
        /// Held for a poll's whole loop, so two polls never request the token URL at the same time.
        /// </summary>
        private object _connectLock = new object();
        /// <summary>
        /// Guards _qrCoder and the choice, at the end of a poll, of whether the poll or its cancel
        /// callback clears the code. Monitor locks are re-entrant, so ClearQrCoder can take this
        /// lock again from inside RequestQuickMarkData.
        /// </summary>
        private object _qrLock = new object();
        /// <summary>
        /// Last fetched code image; null means the next RequestQuickMarkData call must fetch a new
        /// one.
        /// </summary>
        private byte[] _qrCoder;

        private bool IsMonitorResult
        {
            get { return _isMonitorResult; }
            set { _isMonitorResult = value; }
        }

        /// <summary>
        /// 监控连接的时间事件
        /// </summary>
        public event ARConnectedWifiHandler ARConnectedWifiEvent;

        /// <summary>
        /// 监控连接中的事件
        /// </summary>
        public event ARConnectingWifiHandler ARConnectingWifiEvent;

        /// <summary>
        /// 监控断开连接事件
        /// </summary>
        public event ARDisconnectWifiHandler ARDisconnectWifiEvent;

        /// <summary>
        /// 监控连接失败的事件
        /// </summary>
        public event ARConnectErrorWifiHandler ARConnectErrorWifiEvent;

        /// <summary>
        /// 监控二维码失效时间，统一清除。
        /// </summary>
        public event ARWifiQRInvalidHandler ARWifiQRInvalidEvent;

        /// <summary>
        /// 监控app是否启动
        /// </summary>
        public event ARAppStatusHandler ARAppStatusEvent;

        /// <summary>
        /// Subscribes at construction, so messages the manager raises reach this instance's events.
        /// </summary>
        public ARMonitorHttpWifiDevice()
        {
            _msgQManager = AdHttpConnectMsgQManager.getInstence();
            _msgQManager.WifiConnectMsgEvevnt += WifiConnectQMsgEvevntMethod;
        }


        public static ARMonitorHttpWifiDevice getInstence()
        {
            if (_instence == null)
            {
                _instence = new ARMonitorHttpWifiDevice();
            }
            return _instence;
        }

        /// <summary>
        /// 第一次开启二维码时，连续判断4次是否为NULL。
        /// </summary>
        public byte[] RequestQuickMarkData()
        {
           
            // Returns the cached code when one exists. Otherwise it calls SwitchQR up to five
            // times (i reaches 5 and breaks) until a code arrives. The lock is held across the
            // HTTP requests, so concurrent callers wait and then reuse the code the first caller
            // got.
            lock (_qrLock)
            {
                int i = 0;

                while (_qrCoder == null)
                {
                    SwitchQR();
                    ++i;
                    if (i > 4)
                    {
                        break;
                    }

                    if (_qrCoder != null)
                    {
                        break;
                    }
                }
            }
                // Null when all five fetches failed.
                return _qrCoder;

        }

        private void SwitchQR()
        {
            // RequestQuickMark also starts the poll for the new token, which cancels older polls
            // and clears _qrCoder through their callbacks. The new image is stored only after
            // that, so the cancel does not wipe it.
            AdWifiQuickMarkTrack quickMarkTrack = RequestQuickMark();
            if (quickMarkTrack != null)
            {
                _qrCoder = quickMarkTrack.QR_Coder;
            }
        }


        /// <summary>
        /// 获取二维码，并进行设备监控
        /// </summary>
        /// <returns></returns>
        private AdWifiQuickMarkTrack RequestQuickMark()
        {
            AdWifiQuickMarkTrack adWifiQuickMarkTrack = null;
            // The {0} slot of the Wi-Fi URL is filled with the qrcode path and a platform query,
            // while MonitorData fills the same slot with the token.
            HttpReqNetClient httpReq = new HttpReqNetClient(string.Format(AdHttpRequestURLManager.getInstence().requestWIFIURL, "qrcode?platform=win"), "GET");//电脑标记win
            httpReq.TimeOutSet(5000);
            httpReq.ContentType("application/json");
            httpReq.AddHead("access-control-allow-origin", "*");
            httpReq.AddHead("Cache-Control", "no-cache, private");
            HttpResponse response = httpReq.GetHttpResponse("");
            if (response != null)
            {
                // ResponseCode is the status name, so it is matched against the enum names such as
                // "OK", "Unauthorized" and "UnprocessableEntity" (422).
                if (response.ResponseCode == HttpStatusCode.OK.ToString())
                {
                    // A body that parses to a track starts a poll on its token; a null parse
                    // returns null and starts no poll.
                    adWifiQuickMarkTrack = SerializerHelper.DeserializeObject<AdWifiQuickMarkTrack>(response.ResponseBody);
                    if (adWifiQuickMarkTrack != null)
                    {
                        MonitorData(adWifiQuickMarkTrack.Token);
                    }

                }
                else if (response.ResponseCode == HttpStatusCode.Unauthorized.ToString())
                {
                    LogMessager.Write("RequestQuickMark Permission Denied :" + response.ResponseCode); //权限拒绝
                }
                else if (response.ResponseCode == HttpStatusCode.UnprocessableEntity.ToString())
                {
                    LogMessager.Write("RequestQuickMark Argument Error :" + response.ResponseCode);//参数错误
                }
                else
                {
                    LogMessager.Write("Unknown Error:" + response.ResponseCode);
                }
            }
            else
            {
                LogMessager.Write("RequestQuickMark Error: Response is NULL");
            }
            // Null unless the status was OK and the body parsed.
            return adWifiQuickMarkTrack;
        }

        public void DisConnection(ARDeviceInfo deviceInfo)
        {
            // Looks up the socket by the device's IPAddressPort, the key MonitorData registers it
            // under; an unknown address, or a stored object of another type, does nothing.
            AdWebSocketClient adWebSocket = _msgQManager.FindConnectedWebSocket(deviceInfo.IPAddressPort) as AdWebSocketClient;
            if (adWebSocket != null)
            {
                adWebSocket.DisDeviceConnect();
            }
        }

        /// <summary>
        /// Debug Test
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        private bool IsSameLAN(string ip)
        {
            bool res = false;

            using System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();

            // Send with only a host uses Ping's default 5 s timeout. An exception thrown here, for
            // example for a host that can't be resolved, reaches the caller; in MonitorData it is
            // caught and logged, and polling goes on.
            System.Net.NetworkInformation.PingReply reply = pingSender.Send(ip);

            // Only an echo reply counts; any other status, a timeout included, gives false.
            if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
            {
                res = true;
                LogMessager.Write("127.0.0.1 To " + ip + " is Link Success", LogMessager.LogMessageType.Info);
            }
            else
            {
                LogMessager.Write("127.0.0.1 To " + ip + " is Link Failed");
            }

            return res;
        }

        private void MonitorData(string token)
        {
            // Cancelling runs each source's registered callback at once on this thread, which
            // clears the code and raises ARWifiQRInvalidEvent for that older poll. The caller
            // chain holds _qrLock here, and the end-of-poll check relies on that.
            if (_cancelList.Count > 0)
            {
                for (int i = 0; i < _cancelList.Count; i++)
                {
                    if (_cancelList[i].Token.CanBeCanceled)
                    {
                        _cancelList[i].Cancel();
                    }
                }
                _cancelList.Clear();
            }
            _connectCount++;
            CancellationTokenSource tokenSource = new CancellationTokenSource();
            CancellationToken cancellation = tokenSource.Token;
            // The body runs under _connectLock, so a new poll can't start polling until an old one
            // leaves the lock. Cancellation stops a task that has not started yet, and ends a
            // running loop at its next check without clearing the QR again.
            Task monitorTask = new Task(() =>
            {
                lock (_connectLock)
                {
                    int sleepTime = 2000;//2秒
                    // A count of 30: the first request is sent unconditionally and the while check
                    // allows 30 more, so there are up to 31 requests about 2 s apart, roughly a
                    // minute, before the code is given up.
                    int sleepLimit = 60000 / sleepTime;
                    AndroidHttpWifiResponseTrack trackResponse = null;
                    do
                    {
                        // Same URL template as the QR request, with the token in place of the
                        // qrcode path.
                        HttpReqNetClient httpReqClient = new HttpReqNetClient(string.Format(AdHttpRequestURLManager.getInstence().requestWIFIURL, token), "GET");
                        httpReqClient.ContentType("application/json");
                        httpReqClient.AddHead("access-control-allow-origin", "*");
                        httpReqClient.AddHead("Cache-Control", "no-cache, private");
                        if (httpReqClient == null)
                        {
                            LogMessager.Write("MonitorData httpReq is NULL");
                            break;
                        }
                        // A null response skips straight to the sleep and still counts as a pass.
                        HttpResponse httpResponse = httpReqClient.GetHttpResponse("");
                        if (httpResponse != null)
                        {
                            if (httpResponse.ResponseCode == HttpStatusCode.OK.ToString())
                            {
                                try
                                {
                                    trackResponse = SerializerHelper.DeserializeObject<AndroidHttpWifiResponseTrack>(httpResponse.ResponseBody);
                                    // token, ip and socketIp must all be present; otherwise the
                                    // pass ends and polling goes on.
                                    if (trackResponse != null && trackResponse.token != null && trackResponse.ip != null && trackResponse.socketIp != null)
                                    {
                                        //先按发现的顺序连接，优先USB
                                        ARDeviceInfo usbDevice = DeviceManager.getInstence().FindDeviceByServiceId(trackResponse.serviceId);

                                        if (usbDevice != null && usbDevice.ConnectType == DeviceConnectEnum.Usb)
                                        {
                                            LogMessager.Write("Usb Connected" + httpResponse.ResponseCode, LogMessager.LogMessageType.Info);
                                            // Stops polling when a USB link exists for this
                                            // device; the code is cleared and reported as invalid
                                            // below.
                                            break;
                                        }

                                        // ip carries host:port and is stored as IPAddressPort, the
                                        // key later used for the socket registry and the device
                                        // details request; serviceId fills both SerialNumber and
                                        // ServiceId.
                                        ARDeviceInfo deviceInfo = new ARDeviceInfo();
                                        deviceInfo.IPAddressPort = trackResponse.ip;
                                        deviceInfo.DeviceName = trackResponse.deviceName;
                                        deviceInfo.SerialNumber = trackResponse.serviceId;
                                        deviceInfo.ServiceId = trackResponse.serviceId;
                                        deviceInfo.ConnectType = DeviceConnectEnum.Wifi;

                                        AdConnectMessageQueueStack stack = new AdConnectMessageQueueStack();
                                        stack.ConnectEnumType = DeviceConnectEnum.Wifi;
                                        stack.DeviceInfo = deviceInfo;
                                        stack.StatusCode = AdWifiConnStatusCode.WifiConnecting;
                                        // Sent straight to the handler rather than through the
                                        // manager queue, so ARConnectingWifiEvent fires on a pool
                                        // thread before the ping and the socket start.
                                        WifiConnectQMsgEvevntMethod(stack);

                                        // Only a value with exactly one colon is pinged. A value
                                        // without a port, or with more colons as in an IPv6
                                        // literal, skips the check and goes straight to the
                                        // socket.
                                        string[] ips = trackResponse.ip.Split(new char[] { ':' });
                                        if (ips.Length == 2)
                                        {
                                            // An unreachable host raises error code 101, which
                                            // differs from the -1 reported for socket errors, and
                                            // ends polling without opening a socket.
                                            if (!IsSameLAN(ips[0]))
                                            {
                                                //发出监控，告知不在同一网段
                                                if (ARConnectErrorWifiEvent != null)
                                                    ARConnectErrorWifiEvent(deviceInfo, 101);
                                                break;
                                            }
                                        }

                                        // socketIp is the web socket endpoint; the socket's state
                                        // changes come back through ConnectStateActionHandler into
                                        // the manager queue.
                                        AdWebSocketClient adWebSocketClient = new AdWebSocketClient(trackResponse.socketIp, deviceInfo, ConnectStateActionHandler, DeviceConnectEnum.Wifi);
                                        if (adWebSocketClient.Start())
                                        {
                                            // Registered under the host:port string only when
                                            // Start reports success. The success line below is
                                            // logged either way, and polling ends in both cases.
                                            _msgQManager.AddConnectedWebSocket(trackResponse.ip, adWebSocketClient);
                                        }
                                        LogMessager.Write("MonitorData Connected Success:" + httpResponse.ResponseCode, LogMessager.LogMessageType.Info);
                                        break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.Write("MonitorData Error:" + httpResponse.ResponseCode + "\n" + ex.StackTrace);
                                    // A parse or socket error is logged and the poll goes on after
                                    // the 2 s sleep. The finally block still closes the response,
                                    // and the do-while check still counts this try.
                                }
                                finally
                                {
                                    httpResponse.Close();
                                }
                            }
                            else
                            {
                                // A non-OK status is logged at info level and the poll continues.
                                LogMessager.WriteInfo("wifi connect status:" + httpResponse.ResponseCode);
                            }
                        }
                        // Waiting on the token's handle instead of sleeping lets a cancel wake the
                        // loop at once.
                        cancellation.WaitHandle.WaitOne(sleepTime);
                    } while (!cancellation.IsCancellationRequested && (sleepLimit--) > 0);

                    // Every exit but a cancel ends here, so a code that paired a phone is also
                    // cleared and reported as invalid. A cancelled poll was already cleared by its
                    // cancel callback, under the same lock as the fetch that cancelled it.
                    lock (_qrLock)
                    {
                        if (cancellation.IsCancellationRequested)
                        {
                            return;
                        }
                        // Removed under _qrLock so that a later MonitorData, which runs under the
                        // same lock, won't cancel an already finished poll and fire the invalid
                        // event a second time.
                        _cancelList.Remove(tokenSource);
                        ClearQrCoder();
                    }

                    // Raised outside the lock, on the poll's own thread.
                    if (ARWifiQRInvalidEvent != null)
                    {
                        ARWifiQRInvalidEvent(true);
                    }

                }
            }, cancellation);

            // Runs synchronously inside Cancel, on the thread of the MonitorData that replaced
            // this poll, so the invalid event for the old code fires before the new code is
            // returned.
            cancellation.Register(() =>
            {
                _cancelList.Remove(tokenSource);
                ClearQrCoder();

                if (ARWifiQRInvalidEvent != null)
                {
                    ARWifiQRInvalidEvent(true);
                }

            });

            // Added before Start, so a later MonitorData can always find and cancel it.
            _cancelList.Add(tokenSource);
            monitorTask.Start();
        }

        public void ClearQrCoder()
        {
            // The poll also calls this while it holds _qrLock, which works because the same thread
            // may re-enter the lock.
            lock (_qrLock)
            {
                _qrCoder = null;
            }
        }

        /// <summary>
        /// 链接状态
        /// </summary>
        /// <param name="track"></param>
        private void ConnectStateActionHandler(ARDeviceInfo track, AdWifiConnStatusCode statusCode, DeviceConnectEnum connectEnumType)
        {
            AdConnectMessageQueueStack messageQueueStack = new AdConnectMessageQueueStack();
            messageQueueStack.DeviceInfo = track;
            messageQueueStack.ConnectEnumType = connectEnumType;
            messageQueueStack.StatusCode = statusCode;

            // Signals EventWait only when this message lands in an empty queue; messages added
            // while earlier ones are still waiting are enqueued without a signal. The empty test
            // and the enqueue share EnQueueMsgLock, so the test can't go stale in between.
            lock (_msgQManager.EnQueueMsgLock)
            {
                if (_msgQManager.ConnectMsgMQ.Count == 0)
                {
                    _msgQManager.ConnectMsgMQ.Enqueue(messageQueueStack);
                    _msgQManager.EventWait.Set();
                }
                else
                {
                    _msgQManager.ConnectMsgMQ.Enqueue(messageQueueStack);
                }
            }
        }

        /// <summary>
        /// 队列消息传递事件
        /// </summary>
        /// <param name="messageQueueStack"></param>
        public void WifiConnectQMsgEvevntMethod(AdConnectMessageQueueStack queueStack)
        {
            // Each message is handled on a pool thread, so events fire off the caller's thread and
            // two messages can be handled at the same time or out of order.
            Task.Factory.StartNew(() =>
            {
                if (queueStack != null)
                {
                    ARDeviceInfo removeInfo = null;
                    ARDeviceInfo deviceInfo = null;
                    switch (queueStack.StatusCode)
                    {
                        case AdWifiConnStatusCode.WifiConnecting:
                            if (ARConnectingWifiEvent != null)
                                ARConnectingWifiEvent(queueStack.DeviceInfo);
                            break;
                        case AdWifiConnStatusCode.WifiConnected:
                        case AdWifiConnStatusCode.UsbConnected:
                            // Fetches device details over HTTP before touching the registry; the
                            // returned object is the same instance the message carries, now
                            // updated.
                            deviceInfo = CreateARDeviceInfo(queueStack.DeviceInfo, queueStack.ConnectEnumType);
                            removeInfo = DeviceManager.getInstence().FindDeviceByServiceId(deviceInfo.ServiceId);
                            if (removeInfo != null)
                            {
                                // A device already known over USB keeps its entry: the socket at
                                // the new device's address is closed, nothing is added and no
                                // connected event is raised.
                                if (removeInfo.ConnectType == DeviceConnectEnum.Usb)
                                {
                                    DisConnection(deviceInfo);
                                }
                                else if (removeInfo.ConnectType == DeviceConnectEnum.Wifi)
                                {
                                    // An older Wi-Fi entry with the same service id is replaced by
                                    // the fresh record before the event fires.
                                    DeviceManager.getInstence().RemoveDeviceByServiceId(removeInfo);
                                    DeviceManager.getInstence().AddDeviceByServiceId(deviceInfo);

                                    if (ARConnectedWifiEvent != null)
                                        ARConnectedWifiEvent(deviceInfo);
                                }
                            }
                            else
                            {
                                DeviceManager.getInstence().AddDeviceByServiceId(deviceInfo);

                                if (ARConnectedWifiEvent != null)
                                    ARConnectedWifiEvent(deviceInfo);
                            }
                            break;
                        case AdWifiConnStatusCode.WifiDisconnect:
                            deviceInfo = DeviceManager.getInstence().FindDeviceByServiceId(queueStack.DeviceInfo.ServiceId);
                            if (deviceInfo != null)
                            {
                                DeviceManager.getInstence().RemoveDeviceByServiceId(deviceInfo);
                            }
                            // Raised even when no device matched, with null as the argument.
                            if (ARDisconnectWifiEvent != null)
                                ARDisconnectWifiEvent(deviceInfo);
                            break;
                        case AdWifiConnStatusCode.AppNotRuning:
                        case AdWifiConnStatusCode.AppPermissionGranted:
                        case AdWifiConnStatusCode.AppPermissionNotGranted:
                            // The enum's numeric value is passed on as the status code.
                            int code = Convert.ToInt32(queueStack.StatusCode);
                            if(ARAppStatusEvent != null)
                                ARAppStatusEvent(queueStack.DeviceInfo, code);
                            break;
                        case AdWifiConnStatusCode.ConnectError:
                            // Code -1 marks a failure the socket reported; the device, if
                            // registered, is then also removed and reported as disconnected.
                            if (ARConnectErrorWifiEvent != null)
                                ARConnectErrorWifiEvent(queueStack.DeviceInfo, -1);
                            
                            ARDeviceInfo errDeviceInfo = DeviceManager.getInstence().FindDeviceByServiceId(queueStack.DeviceInfo.ServiceId);
                            if (errDeviceInfo != null)
                            {
                                DeviceManager.getInstence().RemoveDeviceByServiceId(errDeviceInfo);
                                if (ARDisconnectWifiEvent != null)
                                    ARDisconnectWifiEvent(errDeviceInfo);
                            }
                            break;
                    }
                }
            });

           
        }

        private ARDeviceInfo CreateARDeviceInfo(ARDeviceInfo track, DeviceConnectEnum connectEnumType)
        {
            // Both stay null when the request, the parse or anything else fails, so the device
            // comes back with no base data or storage list instead of an error.
            DeviceBaseInfo deviceInfo = null;
            List<StorageModel> storageModel = null;
            try
            {//每个设备信息都来自设备请求
                HttpReqNetClientExtend httpReqNetClientExtend = new HttpReqNetClientExtend();
                // The details come from the device itself, at its host:port address.
                string strUrl = string.Format(AdHttpRequestURLManager.getInstence().requestDeviceInfoURL, track.IPAddressPort);
                string result = httpReqNetClientExtend.RequestHttpData(strUrl, 10000);
                AdHttpRequestDeviceInfoTrack deviceInfoTrack = SerializerHelper.DeserializeObject<AdHttpRequestDeviceInfoTrack>(result);

                if (deviceInfoTrack != null)
                {
                    deviceInfo = new DeviceBaseInfo();
                    deviceInfo.androidVersion = deviceInfoTrack.androidVersion;
                    deviceInfo.deviceBrand = deviceInfoTrack.deviceBrand;
                    deviceInfo.deviceModel = deviceInfoTrack.deviceModel;
                    deviceInfo.deviceName = deviceInfoTrack.deviceName;
                    deviceInfo.screenSize = deviceInfoTrack.screenSize;
                    // phoneNumber takes SerialNumber, which MonitorData set to the service id.
                    deviceInfo.phoneNumber = track.SerialNumber;

                    // The name the device reports replaces the one from the pairing response.
                    track.DeviceName = deviceInfoTrack.deviceName;

                    storageModel = deviceInfoTrack.storageDataList;
                }
                else
                {
                    LogMessager.Write(string.Format("Get DeviceBaseInfo failed:{0}", result));
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Get DeviceBaseInfo Exception:{0}", ex.StackTrace));
            }

            track.DeviceBaseData = deviceInfo;
            track.DeviceStorage = storageModel;
            // ConnectType is set even when the details could not be fetched.
            track.ConnectType = connectEnumType;

            // Returns the argument itself, changed in place.
            return track;
        }
    }
}
