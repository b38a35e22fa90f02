/*
 * Bridges a USB Android device monitor to higher-level events. It subscribes to the monitor's
 * connecting, connected, disconnected, driver, debug-mode and error callbacks, resolves vid/pid to
 * device names and re-raises them through its own events. On an accepted USB connect it installs
 * or updates an app over adb, starts it with retries, waits for its service socket, queries the
 * app's /adbconnect endpoint on a forwarded local port and opens a WebSocket client registered
 * with the shared message-queue manager. WebSocket status callbacks are enqueued into that
 * manager, whose ConnectMsgEvevnt feeds ConnectQMsgEvevntMethod to announce connected,
 * disconnected and app-status changes. Device records live in the DeviceManager singleton and port
 * and mode state in SocketFactory; RegisterDevicesMonitor must run before anything that touches
 * the monitor.
 */
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using HttpLib;
using HttpLib.WebSocketManager;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using ARUsbLibrary;
using ARUsbLibrary.Model;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;
using AdCommLibrary.AndroidSocket.MutilConnect;
using ARUsbLibrary.AdbTool;
using System.Collections.Generic;
using ToolsHelper.GoogleTracing;

namespace AdCommLibrary.MonitorDevice
{
    public class ARMonitorDevice
    {
        public delegate void ARDeviceConnectingHandler(ARDeviceInfo deviceInfo);
        public delegate void ARDeviceConnectedHandler(ARDeviceInfo deviceInfo);
        public delegate void ARDeviceDisconnectHandler(ARDeviceInfo deviceInfo);
        public delegate void ARInstallADBDriveHandler(string serialNumber, string deviceName, string vpid, bool isUniversal);
        public delegate void QRScanConnectHandler();
        /// <summary>
        /// The bool a subscriber returns is handed straight back to the monitor as the result of
        /// deviceMonitor_OpenDebugModelEvent.
        /// </summary>
        public delegate bool AROpenDebugModelHandler(string deviceName, string serialNumber, string vpid, bool isUnauthorized, bool isCheckDrive);
        public delegate void ARDeviceOffLineHandler(string deviceName, string vpid);
        /// <summary>
        /// level defaults to 0, which OnConnectErrorEvent and the socket-prepare handler rely on
        /// when they pass only message and code.
        /// </summary>
        public delegate void ARDeviceConnectErrorHandler(string errorMsg, string errorCode, int level = 0);
        public delegate void ARNormalConnectErrorHandler(string deviceName, string serialNumber, string vpid);
        /// <summary>
        /// A subscriber returning true makes InstallOrUpdateApk run the whole check-and-install
        /// again for the same device.
        /// </summary>
        public delegate bool ARInstallAPKDeniedHandler(string deviceName);
        public delegate bool ARInstallAPKFailedHandler();
        public delegate void AROpenUsbMTPModelHandler(string deviceName);
        public delegate void AROpenDebugCompleteHandler();
        public delegate void ARConnectMessageHandler(string resourceName);
        public delegate void ARChangeConnectTypeHandler(ARDeviceInfo deviceInfo);
        /// <summary>
        /// statusCode carries the numeric value of the AdWifiConnStatusCode that arrived on the
        /// message queue.
        /// </summary>
        public delegate void ARAppStatusHandler(ARDeviceInfo deviceInfo, int statusCode);
        /// <summary>
        /// Each event is raised only after a null check on the field, so with no subscriber the
        /// matching step is simply skipped, including any device-name lookup done just for it.
        /// </summary>
        public event ARDeviceConnectingHandler ARDeviceConnectingEvent;
        public event ARDeviceConnectedHandler ARDeviceConnectedEvent;
        public event ARDeviceDisconnectHandler ARDeviceDisconnectEvent;
        public event ARInstallADBDriveHandler ARInstallADBDriveEvent;
        public event QRScanConnectHandler QRScanConnectEvent;
        public event AROpenDebugModelHandler AROpenDebugModelEvent;
        public event ARDeviceOffLineHandler ARDeviceOffLineEvent;
        public event ARDeviceConnectErrorHandler ARDeviceConnectErrorEvent;
        public event ARNormalConnectErrorHandler ARNormalConnectErrorEvent;
        public event ARInstallAPKDeniedHandler ARInstallAPKDeniedEvent;
        public event ARInstallAPKFailedHandler ARInstallAPKFailedEvent;
        public event AROpenUsbMTPModelHandler AROpenUsbMTPModelEvent;
        public event AROpenDebugCompleteHandler AROpenDebugCompleteEvent;
        public event ARConnectMessageHandler ARConnectMessageEvent;
        public event ARChangeConnectTypeHandler ARChangeConnectTypeEvent;
        public event ARAppStatusHandler ARAppStatusEvent;

        /// <summary>
        /// Stays null until RegisterDevicesMonitor runs; ReGetConnectedDevice and the monitor
        /// handlers dereference it without a check, while SetWaitSerialNumber and CleanRootDevice
        /// do check.
        /// </summary>
        private ARDeviceMonitor _deviceMonitor = null;
        /// <summary>
        /// Serialises the body of an accepted connect: the debug-complete notice, install and app
        /// start, or the switch of a record to USB.
        /// </summary>
        private readonly object lockDevice = new object();
        /// <summary>
        /// Serialises the connecting handler so two plug events cannot both scan the connected list
        /// and add a record at the same time.
        /// </summary>
        private readonly object lockConnecting = new object();
        private readonly object lockDisConnect = new object();
        /// <summary>
        /// One flag for the instance, not per device: set true when an accepted connect starts and
        /// false when a matching device is removed on unplug. The install and start loops read it
        /// so they stop as soon as an unplug has been seen.
        /// </summary>
        private bool isConnected = false;
        /// <summary>
        /// A 0/1 gate used with Interlocked.CompareExchange; 1 means an accepted connect is
        /// running, and every other connected event polls until it drops back to 0.
        /// </summary>
        private int connectedCount = 0;
        /// <summary>
        /// Reset to 0 at each USB connect and incremented by StartAndroidApk only when the app
        /// start succeeded.
        /// </summary>
        private int startApkNum;
        /// <summary>
        /// Singleton that keeps WebSocket clients keyed by IPAddressPort, the connect message queue
        /// with its lock and wait handle, and the event that drives ConnectQMsgEvevntMethod.
        /// </summary>
        private AdHttpConnectMsgQManager _msgQManager = AdHttpConnectMsgQManager.getInstence();

        /// <summary>
        /// ALL accepts any device; any other value admits only devices whose type name from
        /// DEVICEPVID equals this value's name.
        /// </summary>
        private SupportDeviceEnum _supportEnum;

        /// <summary>
        /// Without an argument the instance runs in compatible mode and skips model filtering in
        /// deviceMonitor_ConnectedEvent.
        /// </summary>
        public ARMonitorDevice()
        {
            _supportEnum = SupportDeviceEnum.ALL;
        }

        public ARMonitorDevice(SupportDeviceEnum supportDeviceEnum)
        {
            _supportEnum = supportDeviceEnum;
        }

        /// <summary>
        /// 注册监控Android设备
        /// </summary>
        public int RegisterDevicesMonitor()
        {
            // Every call adds this handler to the queue event again and builds a fresh monitor, so
            // call it once per instance and pair it with UnRegisterDevicesMonitor.
            _msgQManager.ConnectMsgEvevnt += ConnectQMsgEvevntMethod;
            // The monitor receives the support filter as the enum's name, for example "ALL" for
            // the default constructor.
            _deviceMonitor = new ARDeviceMonitor(_supportEnum.ToString());
            _deviceMonitor.QRScanConnectEvent += deviceMonitor_OnQRScanConnectEvent;
            _deviceMonitor.DeviceConnectingEvent += deviceMonitor_DeviceConnectingEvent;
            _deviceMonitor.DeviceConnectEvent += deviceMonitor_ConnectedEvent;
            _deviceMonitor.DeviceDisconnectEvent += deviceMonitor_DisconnectedEvent;
            _deviceMonitor.InstallADBDriveEvent += deviceMonitor_InstallAdbDriveEvent;
            _deviceMonitor.OpenDebugModelEvent += deviceMonitor_OpenDebugModelEvent;
            _deviceMonitor.DeviceOffLineEvent += deviceMonitor_DeviceOffLineEvent;
            _deviceMonitor.OpenUsbMTPModelEvent += deviceMonitor_OpenUsbMTPModelEvent;
            _deviceMonitor.DeviceConnectErrorEvent += deviceMonitor_DeviceConnectErrorEvent;
            _deviceMonitor.NormalConnectErrorEvent += deviceMonitor_NormalConnectErrorEvent;
            // Whatever the monitor's registration returns is passed back to the caller unchanged.
            return _deviceMonitor.RegisterUsbMonitor();
        }

        /// <summary>
        /// 取消注册
        /// </summary>
        public void UnRegisterDevicesMonitor()
        {
            // Only the queue subscription and the connect, disconnect, driver, debug-mode and
            // offline handlers are detached. The monitor instance stays.
            _msgQManager.ConnectMsgEvevnt -= ConnectQMsgEvevntMethod;
            // Guards against unregistering before RegisterDevicesMonitor has created the monitor.
            if (_deviceMonitor != null)
            {
                _deviceMonitor.DeviceConnectEvent -= deviceMonitor_ConnectedEvent;
                _deviceMonitor.DeviceDisconnectEvent -= deviceMonitor_DisconnectedEvent;
                _deviceMonitor.InstallADBDriveEvent -= deviceMonitor_InstallAdbDriveEvent;
                _deviceMonitor.OpenDebugModelEvent -= deviceMonitor_OpenDebugModelEvent;
                _deviceMonitor.DeviceOffLineEvent -= deviceMonitor_DeviceOffLineEvent;
            }
        }

        #region ARUSBLibrary
        /// <summary>
        /// 已连接设备切换
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="vpid"></param>
        public void ReGetConnectedDevice(string serialNumber, string vpid)
        {
            // The error text filled in by the monitor through ref is not read afterwards; the call
            // only makes the monitor re-read adb status for that serial and vpid, with an empty
            // third argument.
            string errorMsg = "";
            _deviceMonitor.GetAdbDeviceStatus(serialNumber, vpid, "", ref errorMsg);
        }

        /// <summary>
        /// 扫描二维码回调
        /// </summary>
        private void deviceMonitor_OnQRScanConnectEvent()
        {
            // The scan request is forwarded with no arguments; the monitor supplies none.
            if (QRScanConnectEvent != null)
            {
                QRScanConnectEvent();
            }
        }

        #region Connect to device callBack
        /// <summary>
        /// Receives resource keys such as "Connecting_Install_Apk" and "Connecting_Start_Apk"
        /// during the install and start steps, not translated text.
        /// </summary>
        private void OnConnectMessageEvent(string resourceName)
        {
            if (ARConnectMessageEvent != null)
            {
                ARConnectMessageEvent(resourceName);
            }
        }

        private void deviceMonitor_NormalConnectErrorEvent(string serialNumber, string vpid)
        {
            if (ARNormalConnectErrorEvent != null)
            {
                // The name is resolved from the combined vpid only when a subscriber exists, so no
                // lookup is made otherwise.
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                ARNormalConnectErrorEvent(deviceName, serialNumber, vpid);
            }
        }

        /// <summary>
        /// Turns five ErrorEnum values into their enum names as error codes; for example
        /// ADBPORT_OCCUPY becomes code "ADBPORT_OCCUPY" with the same message and level. Any other
        /// value is dropped without raising anything.
        /// </summary>
        private void deviceMonitor_DeviceConnectErrorEvent(ErrorEnum errorEnum, string errorMsg, int level)
        {
            if (ARDeviceConnectErrorEvent != null)
            {
                if (errorEnum == ErrorEnum.NOTSUPPORTDEVICE)
                {
                    ARDeviceConnectErrorEvent(errorMsg, ErrorEnum.NOTSUPPORTDEVICE.ToString(), level);
                }
                else if (errorEnum == ErrorEnum.ADBPORT_OCCUPY)
                {
                    ARDeviceConnectErrorEvent(errorMsg, ErrorEnum.ADBPORT_OCCUPY.ToString(), level);
                }
                else if (errorEnum == ErrorEnum.UNABLE_READ_DEVICE)
                {
                    ARDeviceConnectErrorEvent(errorMsg, ErrorEnum.UNABLE_READ_DEVICE.ToString(), level);
                }
                else if (errorEnum == ErrorEnum.MISMATCHED)
                {
                    ARDeviceConnectErrorEvent(errorMsg, ErrorEnum.MISMATCHED.ToString(), level);
                }
                else if (errorEnum == ErrorEnum.ConnectError)
                {
                    ARDeviceConnectErrorEvent(errorMsg, ErrorEnum.ConnectError.ToString(), level);
                }
            }
        }

        /// <summary>
        /// 重启ADB
        /// </summary>
        private void RestartAdbServer()
        {
            Thread restartThread = new Thread(() =>
            {
                AdbHelper.KillTaskProcess("adb.exe");
                AdbHelper.StartAdbServer();
            });
            restartThread.Name = "RestartAdbServerThread";
            restartThread.Start();
        }

        private void deviceMonitor_OpenUsbMTPModelEvent(string vpid)
        {
            if (AROpenUsbMTPModelEvent != null)
            {
                // As in the other forwarders, the device name comes from the monitor's vpid
                // lookup, not from a stored device record.
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                AROpenUsbMTPModelEvent(deviceName);
            }
        }

        private void deviceMonitor_DeviceOffLineEvent(string serialNumber, string vpid)
        {
            if (ARDeviceOffLineEvent != null)
            {
                // Only the name and vpid are passed on; the serial number is not part of the
                // offline event.
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                ARDeviceOffLineEvent(deviceName, vpid);
            }
        }

        /// <summary>
        /// Looks for an existing record with the same serial. A record already connected over WIFI
        /// is reused and only its VPID refreshed, so it keeps its name and service id; otherwise a
        /// new record gets serial, VPID and a name from the vid. Only a record whose ConnectType is
        /// USB is then added to DeviceManager and announced, so the reused WIFI record is neither
        /// added twice nor announced as connecting.
        /// </summary>
        private bool deviceMonitor_DeviceConnectingEvent(UsbDeviceInfo usbDeviceInfo)
        {
            bool isAllowConnected = true; //NotSupport
            bool isUSB_WIFI = false;
            lock (lockConnecting)
            {
                if (ARDeviceConnectingEvent != null)
                {
                    ARDeviceInfo originalARDeviceInfo = null;

                    List<ARDeviceInfo> connectedDevices = DeviceManager.getInstence().ConnectedDevices;
                    if (connectedDevices != null && connectedDevices.Count > 0)
                    {
                        for (int i = 0; i < connectedDevices.Count; i++)
                        {
                            // Serial match ignores case on both sides, so "ABC123" matches
                            // "abc123".
                            if (connectedDevices[i].SerialNumber.ToLower() == usbDeviceInfo.Serialnumber.ToLower())
                            {
                                isAllowConnected = true;
                                if (connectedDevices[i].ConnectType == DeviceConnectEnum.WIFI)
                                {
                                    isUSB_WIFI = true;// usb设备已经通过wifi连接
                                    originalARDeviceInfo = connectedDevices[i];
                                }
                            }
                        }
                    }
                    if (isAllowConnected)
                    {
                        if (originalARDeviceInfo == null)
                        {
                            originalARDeviceInfo = new ARDeviceInfo();
                        }
                        if (isUSB_WIFI)
                        {
                            // VPID is built as vid and pid joined by "&", for example "VID_1234"
                            // and "PID_ABCD" give "VID_1234&PID_ABCD"; the disconnect handler
                            // later matches both halves with Contains.
                            originalARDeviceInfo.VPID = usbDeviceInfo.Vid + "&" + usbDeviceInfo.Pid;
                        }
                        else
                        {
                            originalARDeviceInfo.SerialNumber = usbDeviceInfo.Serialnumber;
                            originalARDeviceInfo.VPID = usbDeviceInfo.Vid + "&" + usbDeviceInfo.Pid;
                            // The name here is looked up by the vid alone, while the other
                            // handlers pass the combined vpid to the same lookup.
                            originalARDeviceInfo.DeviceName = _deviceMonitor.GetConnectDeviceName(usbDeviceInfo.Vid);
                        }
                        // Analytics: a resolved name is tracked as "Connecting"; otherwise
                        // "Unsupported Devices" is tracked with vid and pid, underscores turned
                        // into colons, e.g. "VID_1234" and "PID_ABCD" give "VID:1234 PID:ABCD",
                        // then the vid alone, then the fixed text "not find vid".
                        if (!string.IsNullOrEmpty(originalARDeviceInfo.DeviceName))
                        {
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Connect, "Connecting", originalARDeviceInfo.DeviceName);
                        }
                        else if (!string.IsNullOrEmpty(usbDeviceInfo.Vid) && !string.IsNullOrEmpty(usbDeviceInfo.Pid))
                        {
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Connect, "Unsupported Devices", string.Format("{0} {1}", usbDeviceInfo.Vid.Replace("_", ":"), usbDeviceInfo.Pid.Replace("_", ":")));
                        }
                        else if (!string.IsNullOrEmpty(usbDeviceInfo.Vid))
                        {
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Connect, "Unsupported Devices", string.Format("{0}", usbDeviceInfo.Vid.Replace("_", ":")));
                        }
                        else
                        {
                            TracingUserAction.getInstence().CreateActionToAnayticsLibrary(CategoryEnum.Connect, "Unsupported Devices", "not find vid");
                        }
                        if (originalARDeviceInfo.ConnectType == DeviceConnectEnum.USB)
                        {
                            DeviceManager.getInstence().AddDevice(originalARDeviceInfo);
                            ARDeviceConnectingEvent(originalARDeviceInfo);
                        }
                    }
                }
            }
            // The result goes back to the monitor as this handler's answer for the plugged device.
            return isAllowConnected;
        }

        /// <summary>
        /// Called directly from the connected handler before any install, not from a
        /// ServiceManager. It runs only for a known record while DeviceManager holds at least one
        /// device, sets USB mode, queries /adbconnect on the forwarded port and returns false only
        /// when another record already owns the reported serviceId. A missing response, a non-OK
        /// status, a null token or an exception all leave the result true, so the connect goes on.
        /// </summary>
        private bool serviceManager_ConnectingSocketPrepareCompleteEvent(ARDeviceInfo deviceObject)
        {
            bool isAllowConnected = true;
            ARDeviceInfo usbDevice = deviceObject;

            //扫描二维码时使用WIFI ADB连接（判断条件是存在有连接的USB设备）
            if (usbDevice != null && DeviceManager.getInstence().GetDeviceCount() != 0)
            {
                LogMessager.WriteInfo("Start query connecting android device info.");
                SocketFactory.getInstence().SetConnectMode(usbDevice.SerialNumber, ConnectModeEnum.Usb);
                int localPort = SocketFactory.getInstence().GetHttpSocket(usbDevice.SerialNumber);
                usbDevice.IPAddressPort = string.Format("127.0.0.1:{0}", localPort);
                HttpReqNetClient httpReq = new HttpReqNetClient(string.Format("http://127.0.0.1:{0}/adbconnect", localPort), "GET");
                httpReq.ContentType("application/json");
                if (httpReq != null)
                {
                    HttpResponse response = httpReq.GetHttpResponse();
                    if (response != null)
                    {
                        // ResponseCode is compared with the enum name "OK", not with the number
                        // 200.
                        if (response.ResponseCode == HttpStatusCode.OK.ToString())
                        {
                            try
                            {
                                AndroidHttpWifiResponseTrack androidHttpResultTrack = SerializerHelper.DeserializeObject<AndroidHttpWifiResponseTrack>(response.ResponseBody);
                                if (androidHttpResultTrack != null && androidHttpResultTrack.token != null)
                                {
                                    int websocketLocalPort = SocketFactory.getInstence().GetWebSocket(usbDevice.SerialNumber);
                                    string websocketUrlStr = string.Format("127.0.0.1:{0}", websocketLocalPort);
                                    // The serviceId is written onto the record before the lookup,
                                    // which is why the record itself is excluded by the reference
                                    // check below.
                                    deviceObject.ServiceId = androidHttpResultTrack.serviceId;
                                    // Only the serviceId decides a duplicate: another record
                                    // with it refuses the device, whatever its connect type.
                                    ARDeviceInfo sameService = DeviceManager.getInstence().FindDeviceByServiceId(androidHttpResultTrack.serviceId);
                                    if (sameService != null && sameService != deviceObject)
                                    {
                                        LogMessager.Write("WIFI Connected" + response.ResponseCode, LogMessager.LogMessageType.Info);
                                        isAllowConnected = false;
                                    }
                                    LogMessager.Write("MonitorData Connecting Success:" + response.ResponseCode, LogMessager.LogMessageType.Info);
                                }
                            }
                            catch (Exception e)
                            {
                                LogMessager.Write("MonitorData Error:" + response.ResponseCode + "\n" + e.StackTrace, LogMessager.LogMessageType.Error);
                            }
                            finally
                            {
                                // The finally closes the response after a parse, a refusal or an
                                // exception; the non-OK branch closes it on its own.
                                response.Close();
                            }
                        }
                        else
                        {
                            response.Close();
                        }
                    }
                }
            }
            return isAllowConnected;
        }

        /// <summary>
        /// Validates serial and vpid, refuses a duplicate service, filters by model, then under the
        /// one-at-a-time gate either installs and starts the app for a USB record or switches an
        /// existing record to USB. Rejected models are reported as NOTSUPPORTDEVICE or MISMATCHED.
        /// </summary>
        private void deviceMonitor_ConnectedEvent(string serialNumber, string vpid)
        {
            LogMessager.WriteInfo("Android device connected, SerialNumber:" + serialNumber);
            // An empty serial or vpid only logs and returns; nothing is removed or announced
            // despite the log text.
            if (string.IsNullOrEmpty(serialNumber))
            {
                LogMessager.WriteInfo("Device serialNumber is null, disconnect.");
                return;
            }
            if (string.IsNullOrEmpty(vpid))
            {
                LogMessager.WriteInfo("Device vpid is null, disconnect.");
                return;
            }

            // The record created by the connecting handler, found by serial; when it is null, the
            // prepare step is skipped and the locked body only logs.
            ARDeviceInfo usbDevice = DeviceManager.getInstence().FindDevice(serialNumber);
            // A service already held by another record stops the connect here, before model
            // filtering, install or any announcement.
            if (!serviceManager_ConnectingSocketPrepareCompleteEvent(usbDevice))
            {
                return;
            }

            //如果不是兼容模式进行机型过滤
            int compatibleResult = -1;
            // compatibleResult means 0 accept, -1 unknown type and -2 known type of another kind.
            // With a filter X, a device typed X gives 0, a device typed as another non-ALL member
            // gives -2, and a name matching no member stays -1.
            if (_supportEnum != SupportDeviceEnum.ALL)
            {
                string deviceTypeName = DEVICEPVID.Instence().GetDeviceTypeName(vpid);
                if (_supportEnum.ToString() == deviceTypeName)
                {
                    compatibleResult = 0;
                }
                else
                {
                    foreach (SupportDeviceEnum supportDevice in System.Enum.GetValues(typeof(SupportDeviceEnum)))
                    {
                        if (supportDevice != SupportDeviceEnum.ALL && supportDevice.ToString() == deviceTypeName)
                        {
                            compatibleResult = -2;
                            break;
                        }
                    }
                }
            }
            else
            {
                compatibleResult = 0;
            }

            if (compatibleResult == 0)
            {
                //防止反复插拔设备导致正在连接的线程还未退出锁资源，新的线程也在等待资源，依次排队锁资源
                while (Interlocked.CompareExchange(ref connectedCount, 1, 0) != 0)
                {
                    Thread.Sleep(500);
                }
                try
                {
                    lock (lockDevice)
                    {
                        // Set before install and start, whose loops end as soon as an unplug
                        // clears it again.
                        isConnected = true;
                        if (AROpenDebugCompleteEvent != null && isConnected)
                        {
                            // Raised on every accepted connect, before any install or app start
                            // begins.
                            AROpenDebugCompleteEvent();
                        }
                        if (usbDevice != null)
                        {
                            // A USB record takes the install-and-start path; a record in another
                            // mode is switched to USB and flagged isSwitchFromWIFI, which the
                            // disconnect handler uses to switch it back.
                            if (usbDevice.ConnectType == DeviceConnectEnum.USB)
                            {
                                // The serial from the monitor replaces the stored one, which may
                                // differ from it only in letter case.
                                usbDevice.SerialNumber = serialNumber;
                                startApkNum = 0;
                                bool isCommunicate = false, isInstallApk = false;
                                // isCommunicate comes back true only when the install step ended
                                // with "0000" while still connected; isInstallApk tells the start
                                // step to skip stopping the app first.
                                InstallOrUpdateApk(usbDevice, out isCommunicate, out isInstallApk);
                                if (isCommunicate)
                                {
                                    StartAndroidApk(usbDevice, isInstallApk, ref startApkNum);
                                }
                            }
                            else
                            {
                                usbDevice.isSwitchFromWIFI = true;
                                usbDevice.ConnectType = DeviceConnectEnum.USB;
                                // SocketFactory is told to use USB for this serial so later port
                                // requests go over the cable.
                                SocketFactory.getInstence().SetConnectMode(usbDevice.SerialNumber, ConnectModeEnum.Usb);
                                if (ARChangeConnectTypeEvent != null)
                                {
                                    ARChangeConnectTypeEvent(usbDevice);
                                }
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("Only connection one device, return connnect device.");
                        }
                    }
                }
                finally
                {
                    // Releases the waiters in the loop above, also when the connect throws.
                    connectedCount = 0;
                }
            }
            else if (compatibleResult == -1)
            {
                // Both rejections carry the same message and level 0; only the error code tells
                // them apart.
                deviceMonitor_DeviceConnectErrorEvent(ErrorEnum.NOTSUPPORTDEVICE, "Not support android device.", 0);
            }
            else if (compatibleResult == -2)
            {
                deviceMonitor_DeviceConnectErrorEvent(ErrorEnum.MISMATCHED, "Not support android device.", 0);
            }
        }

        /// <summary>
        /// Closes the serial's sockets first. A record earlier switched from WIFI is put back into
        /// WIFI mode and announced as a type change, not removed. Otherwise the connected record
        /// matching vid, pid and serial is removed, isConnected is cleared, the disconnect event is
        /// raised and its WebSocket is closed. The result is false only when the connected list is
        /// null or empty.
        /// </summary>
        private bool deviceMonitor_DisconnectedEvent(UsbDeviceInfo usbDeviceInfo)
        {
            if (usbDeviceInfo != null && !string.IsNullOrEmpty(usbDeviceInfo.Serialnumber))
            {
                SocketFactory.getInstence().CloseSocketWhenDeviceDisconnect(usbDeviceInfo.Serialnumber);
            }

            ARDeviceInfo disconnectedUsbDevice = DeviceManager.getInstence().FindDevice(usbDeviceInfo.Serialnumber);
            if (disconnectedUsbDevice != null && disconnectedUsbDevice.isSwitchFromWIFI)
            {
                disconnectedUsbDevice.isSwitchFromWIFI = false;
                disconnectedUsbDevice.ConnectType = DeviceConnectEnum.WIFI;
                SocketFactory.getInstence().SetConnectMode(disconnectedUsbDevice.SerialNumber, ConnectModeEnum.Wifi);
                if (ARChangeConnectTypeEvent != null)
                {
                    ARChangeConnectTypeEvent(disconnectedUsbDevice);
                }
                // Returning here keeps the record in DeviceManager and leaves isConnected
                // unchanged, since the device stays reachable over WIFI.
                return true;
            }

            List<ARDeviceInfo> connectedDevices = DeviceManager.getInstence().ConnectedDevices;
            if (connectedDevices == null || connectedDevices.Count == 0) { return false; };
            // The list object itself is locked for the scan and removal.
            lock (connectedDevices)
            {
                ARDeviceInfo disDevice = null;
                for (int i = 0; i < connectedDevices.Count; i++)
                {
                    // VPID must contain both the vid and the pid, e.g. "VID_1234&PID_ABCD" matches
                    // Vid "VID_1234" and Pid "PID_ABCD", and the serial must match ignoring case.
                    if (!string.IsNullOrEmpty(connectedDevices[i].VPID) && connectedDevices[i].VPID.Contains(usbDeviceInfo.Vid)
                        && connectedDevices[i].VPID.Contains(usbDeviceInfo.Pid) && connectedDevices[i].SerialNumber.ToLower() == usbDeviceInfo.Serialnumber.ToLower())
                    {
                        disDevice = connectedDevices[i];
                        break;
                    }
                }
                if (disDevice != null)
                {
                    // Cleared before removal so an install or start loop still running for a
                    // connect stops at its next check.
                    isConnected = false;
                    DeviceManager.getInstence().RemoveDevice(disDevice);

                    if (ARDeviceDisconnectEvent != null)
                    {
                        ARDeviceDisconnectEvent(disDevice);
                    }

                    //断开连接
                    DisConnection(disDevice);
                }
                else
                {
                    // An unknown device is only logged, and the method still returns true.
                    LogMessager.WriteInfo("Not exist device connected. connected Count:" + connectedDevices.Count + "; Disconnect usb vpid:" + usbDeviceInfo.Vid);
                }
            }
            return true;
        }

        private void deviceMonitor_InstallAdbDriveEvent(string serialNumber, string vpid, bool isUniversal)
        {
            if (ARInstallADBDriveEvent != null)
            {
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                ARInstallADBDriveEvent(serialNumber, deviceName, vpid, isUniversal);
            }
        }

        /// <summary>
        /// For an unauthorized device the debug-complete event fires before the subscriber is
        /// asked; without a subscriber the answer to the monitor is false.
        /// </summary>
        private bool deviceMonitor_OpenDebugModelEvent(string serialNumber, string vpid, bool isUnauthorized, bool isCheckDrive)
        {
            if(isUnauthorized)
            {
                if (AROpenDebugCompleteEvent != null)
                {
                    AROpenDebugCompleteEvent();
                }
            }
            if (AROpenDebugModelEvent != null)
            {
                string deviceName = _deviceMonitor.GetConnectDeviceName(vpid);
                return AROpenDebugModelEvent(deviceName, serialNumber, vpid, isUnauthorized, isCheckDrive);
            }
            return false;
        }

        private void OnConnectErrorEvent(string message, string errorCode)
        {
            if (ARDeviceConnectErrorEvent != null)
            {
                // Uses the delegate's default level 0.
                ARDeviceConnectErrorEvent(message, errorCode);
            }
        }

        private string GetVPIDValue(string usbVpid)
        {
            if (string.IsNullOrEmpty(usbVpid))
            {
                return null;
            }
            Regex reg = new Regex("VID_[0-9|A-F]{4}");
            string matchValue = "";
            Match match = reg.Match(usbVpid);
            if (match.Success)
            {
                matchValue = match.Value;
            }
            else
            {
                matchValue = usbVpid;
            }
            return matchValue;
        }

        /// <summary>
        /// checkWhetherInstallApp codes "0000" and "0001" lead to an install, "0003" to uninstall
        /// then install, any other code to no install with result "0000". A non-"0000" result is
        /// then sorted into a denial prompt, an install-failed event or a connect error, and
        /// isCommunicate stays false on those paths.
        /// </summary>
        private void InstallOrUpdateApk(ARDeviceInfo deviceInfo, out bool isCommunicate, out bool isInstallApk)
        {
            LogMessager.WriteInfo("Install update android apk to device, SerialNumber:" + deviceInfo.SerialNumber);
            // Starting at "0000" makes paths that skip the install count as success.
            string result = "0000";
            isInstallApk = false;
            isCommunicate = false;
            string deviceNumber = deviceInfo.SerialNumber;
            // An unplug before the check ends the step with both flags false.
            if (!isConnected)
            {
                isCommunicate = false;
                return;
            }
            string checkAppResult = AdbHelper.checkWhetherInstallApp(deviceNumber);
            // isConnected is read again after the adb check, since an unplug can arrive while it
            // runs.
            if ((checkAppResult == "0000" || checkAppResult == "0001") && isConnected)
            {
                OnConnectMessageEvent("Connecting_Install_Apk");
                result = AdbHelper.InstallApp(deviceNumber);
                isInstallApk = true;
            }
            else if (checkAppResult == "0003" && isConnected)
            {
                // When the uninstall fails, result is reset to "0000", so the step still reports
                // success and the app start is tried.
                if (AdbHelper.unInstallApp(deviceNumber))
                {
                    OnConnectMessageEvent("Connecting_Install_Apk");
                    result = AdbHelper.InstallApp(deviceNumber);
                    isInstallApk = true;
                }
                else
                {
                    result = "0000";
                    LogMessager.WriteInfo("UnInstall AnyTrans for Android apk failed.");
                }
            }
            else
            {
                result = "0000";
            }

            if (result != "0000")
            {
                // This code is tested first because it also contains "INSTALL_"; checked later it
                // would fall into the install-failed branch instead of the denial prompt.
                if (result == "INSTALL_FAILED_USER_RESTRICTED")
                {
                    //授权失败
                    if (ARInstallAPKDeniedEvent != null && ARInstallAPKDeniedEvent(deviceInfo.DeviceName))
                    {
                        // The recursive call overwrites both out flags, so the caller sees the
                        // retry's outcome; retries go on as long as the subscriber answers true.
                        InstallOrUpdateApk(deviceInfo, out isCommunicate, out isInstallApk);
                    }
                }
                else if (result == "DEFAULT" || result.Contains("INSTALL_"))
                {
                    //USB不能安装时启动wifi安装//Start wifi installation when USB is not installed
                    if (ARInstallAPKFailedEvent != null)
                    {
                        // isCommunicate stays false here, so the caller does not try to start the
                        // app.
                        ARInstallAPKFailedEvent();
                    }
                }
                else if (isConnected)
                {
                    // The raw install result is passed as the error code.
                    OnConnectErrorEvent("Install phoneresuce.apk failed", result);
                }
                else
                {
                    isCommunicate = false;
                }
            }
            else
            {
                // Success is reported only if the device is still connected when the install ends.
                isCommunicate = isConnected;
            }
           
            LogMessager.WriteInfo("Install update apk to device, result:" + result);
        }

        /// <summary>
        /// Lets outside callers raise the denial question by serial; returns false for an empty
        /// serial, no subscriber or a serial with no record.
        /// </summary>
        public bool OnInstallAPKDeniedEvent(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return false;
            }
            if (ARInstallAPKDeniedEvent != null)
            {
                ARDeviceInfo deviceInfo = DeviceManager.getInstence().FindDevice(serialNumber);
                if (deviceInfo != null)
                {
                    return ARInstallAPKDeniedEvent(deviceInfo.DeviceName);
                }
            }
            return false;
        }

        /// <summary>
        /// When the app was not just installed it is stopped first, so the start below runs it
        /// fresh. startApp is tried while connected until it succeeds or the counter passes 3, so
        /// at most four tries: four failures raise START_APP_FAILED. On success a ServiceManager is
        /// created and its socket-ready event continues the connect.
        /// </summary>
        private void StartAndroidApk(ARDeviceInfo deviceInfo, bool isInstallApk, ref int startNum)
        {
            if (!isInstallApk && isConnected)
            {
                AdbHelper.stopApp(deviceInfo.SerialNumber);
            }
            LogMessager.WriteInfo("Start android apk service.");
            OnConnectMessageEvent("Connecting_Start_Apk");
            bool startSuccess = false;
            int startNumTmp = 0;
            while (isConnected)
            {
                if (startNumTmp > 3)
                {
                    break;
                }
                if (AdbHelper.startApp(deviceInfo.SerialNumber))
                {
                    startSuccess = true;
                    break;
                }
                else
                {
                    startNumTmp++;
                }
            }
            if (startSuccess && isConnected)
            {
                // Increments the caller's counter through ref, which is startApkNum for connects
                // from deviceMonitor_ConnectedEvent.
                startNum++;
                ServiceManager serviceManager = new ServiceManager(deviceInfo);
                // Subscribed before waiting so the ready notification cannot be missed; the
                // handler unsubscribes itself when it runs.
                serviceManager.SocketPrepareCompleteEvent += serviceManager_SocketPrepareCompleteEvent;
                serviceManager.WaitServiceSocket();
            }
            else
            {
                if (isConnected)
                {
                    OnConnectErrorEvent("Start AnyTrans for Android Application failed!", "START_APP_FAILED");
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so each ServiceManager drives this step once. It queries /adbconnect
        /// on the forwarded port and, on an OK reply with a token, stores the serviceId and starts
        /// a WebSocket client. A non-OK reply gets one retry that also requires ip and socketIp; a
        /// second non-OK reply raises ConnectError.
        /// </summary>
        private void serviceManager_SocketPrepareCompleteEvent(ServiceManager serviceManager)
        {
            if (serviceManager != null)
            {
                serviceManager.SocketPrepareCompleteEvent -= serviceManager_SocketPrepareCompleteEvent;
            }
            LogMessager.WriteInfo("Start query android device info.");
            ARDeviceInfo usbDevice = serviceManager.deviceObject;
            SocketFactory.getInstence().SetConnectMode(usbDevice.SerialNumber, ConnectModeEnum.Usb);
            int localPort = SocketFactory.getInstence().GetHttpSocket(usbDevice.SerialNumber);
            usbDevice.IPAddressPort = string.Format("127.0.0.1:{0}", localPort);
            HttpReqNetClient httpReq = new HttpReqNetClient(string.Format("http://127.0.0.1:{0}/adbconnect", localPort), "GET");
            httpReq.ContentType("application/json");
            if (httpReq == null)
            {
                LogMessager.Write("MonitorData httpReq is NULL", LogMessager.LogMessageType.Error);
                if (ARDeviceConnectErrorEvent != null)
                {
                    ARDeviceConnectErrorEvent(ErrorEnum.ConnectError.ToString(), "ConnectError");
                }
                return;
            }
            HttpResponse response = httpReq.GetHttpResponse();
            if (response != null)
            {
                if (response.ResponseCode == HttpStatusCode.OK.ToString())
                {
                    try
                    {
                        AndroidHttpWifiResponseTrack androidHttpResultTrack = SerializerHelper.DeserializeObject<AndroidHttpWifiResponseTrack>(response.ResponseBody);
                        if (androidHttpResultTrack != null && androidHttpResultTrack.token != null)
                        {
                            // Unlike the prepare step, a WIFI record with the same serviceId is
                            // only logged here and the connect goes on; ConnectQMsgEvevntMethod
                            // settles the duplicate later.
                            ARDeviceInfo repeatDeviceInfo = DeviceManager.getInstence().FindDeviceByServiceId(androidHttpResultTrack.serviceId);
                            if (repeatDeviceInfo != null && repeatDeviceInfo.ConnectType == DeviceConnectEnum.WIFI)
                            {
                                LogMessager.Write("WIFI 1 Connected" + response.ResponseCode, LogMessager.LogMessageType.Info);
                            }

                            int websocketLocalPort = SocketFactory.getInstence().GetWebSocket(usbDevice.SerialNumber);
                            string websocketUrlStr = string.Format("127.0.0.1:{0}", websocketLocalPort);
                            serviceManager.deviceObject.ServiceId = androidHttpResultTrack.serviceId;
                            // ConnectStateActionHandler receives this client's status changes
                            // tagged as USB.
                            AdWebSocketClient adWebSocketClient = new AdWebSocketClient(websocketUrlStr, serviceManager.deviceObject, ConnectStateActionHandler, DeviceConnectEnum.USB);
                            if (adWebSocketClient.Start())
                            {
                                _msgQManager.AddConnectedWebSocket(serviceManager.deviceObject.IPAddressPort, adWebSocketClient);
                            }
                            LogMessager.Write("MonitorData Connected Success:" + response.ResponseCode, LogMessager.LogMessageType.Info);
                        }
                    }
                    catch (Exception e)
                    {
                        LogMessager.Write("MonitorData Error:" + response.ResponseCode + "\n" + e.StackTrace, LogMessager.LogMessageType.Error);
                    }
                    finally
                    {
                        response.Close();
                    }
                }
                else
                {
                    // A non-OK first reply is closed and the same URL is requested once more.
                    LogMessager.WriteInfo("ReMonitorData httpReq response:" + response.ResponseCode);
                    response.Close();
                    httpReq = new HttpReqNetClient(string.Format("http://127.0.0.1:{0}/adbconnect", localPort), "GET");
                    httpReq.ContentType("application/json");
                    if (httpReq != null)
                    {
                        HttpResponse httpResponse = httpReq.GetHttpResponse();
                        if (httpResponse != null)
                        {
                            if (httpResponse.ResponseCode == HttpStatusCode.OK.ToString())
                            {
                                try
                                {
                                    AndroidHttpWifiResponseTrack androidHttpResultTrack = SerializerHelper.DeserializeObject<AndroidHttpWifiResponseTrack>(httpResponse.ResponseBody);
                                    // The retry also requires ip and socketIp in the reply before
                                    // connecting.
                                    if (androidHttpResultTrack != null && androidHttpResultTrack.token != null && androidHttpResultTrack.ip != null && androidHttpResultTrack.socketIp != null)
                                    {
                                        ARDeviceInfo repeatDeviceInfo = DeviceManager.getInstence().FindDeviceByServiceId(androidHttpResultTrack.serviceId);
                                        if (repeatDeviceInfo != null && repeatDeviceInfo.ConnectType == DeviceConnectEnum.WIFI)
                                        {
                                            LogMessager.Write("WIFI 2 Connected" + response.ResponseCode, LogMessager.LogMessageType.Info);
                                        }

                                        int websocketLocalPort = SocketFactory.getInstence().GetWebSocket(usbDevice.SerialNumber);
                                        string websocketUrlStr = string.Format("127.0.0.1:{0}", websocketLocalPort);
                                        serviceManager.deviceObject.ServiceId = androidHttpResultTrack.serviceId;
                                        AdWebSocketClient adWebSocketClient = new AdWebSocketClient(websocketUrlStr, serviceManager.deviceObject, ConnectStateActionHandler, DeviceConnectEnum.USB);
                                        if (adWebSocketClient.Start())
                                        {
                                            _msgQManager.AddConnectedWebSocket(serviceManager.deviceObject.IPAddressPort, adWebSocketClient);
                                        }
                                        LogMessager.Write("MonitorData Connected Success:" + response.ResponseCode, LogMessager.LogMessageType.Info);
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogMessager.Write("MonitorData Error:" + response.ResponseCode + "\n" + e.StackTrace, LogMessager.LogMessageType.Error);
                                }
                                finally
                                {
                                    httpResponse.Close();
                                }
                            }
                            else
                            {
                                LogMessager.WriteInfo("MonitorData httpReq response:" + response.ResponseCode);
                                httpResponse.Close();
                                if (ARDeviceConnectErrorEvent != null)
                                {
                                    // Message and code are both the text "ConnectError".
                                    ARDeviceConnectErrorEvent(ErrorEnum.ConnectError.ToString(), "ConnectError");
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion
        #endregion

        private void HttpConnectUSBDevice(ARDeviceInfo deviceInfo)
        {
        }

        //回调Connected状态，可能次数为出错 错误类型，连接成功，
        private void ConnectStateActionHandler(ARDeviceInfo track, AdWifiConnStatusCode statusCode, DeviceConnectEnum connectEnumType)
        {
            // Wraps the status into a queue message. Under EnQueueMsgLock, EventWait is set only
            // when this message lands in an empty queue; messages added to a non-empty queue do
            // not set it again.
            AdConnectMessageQueueStack adConnectTCPMsg = new AdConnectMessageQueueStack();
            adConnectTCPMsg.DeviceInfo = track;
            adConnectTCPMsg.ConnectEnumType = connectEnumType;
            adConnectTCPMsg.StatusCode = statusCode;
            lock (_msgQManager.EnQueueMsgLock)
            {
                if (_msgQManager.ConnectMsgMQ.Count == 0)
                {
                    _msgQManager.ConnectMsgMQ.Enqueue(adConnectTCPMsg);
                    _msgQManager.EventWait.Set();
                }
                else
                {
                    _msgQManager.ConnectMsgMQ.Enqueue(adConnectTCPMsg);
                }
            }
        }

        /// <summary>
        /// Looks up the WebSocket stored under the record's IPAddressPort; nothing happens when
        /// none is found or the stored object is not an AdWebSocketClient.
        /// </summary>
        public void DisConnection(ARDeviceInfo deviceInfo)
        {
            AdWebSocketClient webSocket = _msgQManager.FindConnectedWebSocket(deviceInfo.IPAddressPort) as AdWebSocketClient;
            if (webSocket != null)
            {
                webSocket.DisDeviceConnect();
            }
        }

        /// <summary>
        /// Each message is handled inside a task from Task.Factory.StartNew, so subscribers may be
        /// called off the thread that raised the queue event. Close and change-finish remove the
        /// record and announce a disconnect, connected-success fetches details and settles
        /// duplicate serviceIds, app-intent codes are forwarded as ints, and other codes are
        /// ignored.
        /// </summary>
        public void ConnectQMsgEvevntMethod(AdConnectMessageQueueStack queueStack)
        {
            Task.Factory.StartNew(() =>
            {
                if (queueStack != null)
                {
                    ARDeviceInfo deviceInfo = null;
                    switch (queueStack.StatusCode)
                    {
                        case AdWifiConnStatusCode.AD_WIFI_CLOSE: //手机断开连接
                        case AdWifiConnStatusCode.AD_WIFI_CHANGE_FINISH: //成功USB设备变为无线
                            {
                                // A null DeviceInfo makes both codes do nothing.
                                if (queueStack.DeviceInfo != null)
                                {
                                    DeviceManager.getInstence().RemoveDevice(queueStack.DeviceInfo);
                                    if (ARDeviceDisconnectEvent != null)
                                    {
                                        ARDeviceDisconnectEvent(queueStack.DeviceInfo);
                                    }
                                }
                            }
                            break;
                        case AdWifiConnStatusCode.AD_WIFI_CONNECTED_SUCCESS: //成功连接
                            // CreateARDeviceInfo fills in and returns the same object it is given,
                            // so arDevice is queueStack.DeviceInfo.
                            ARDeviceInfo arDevice = CreateARDeviceInfo(queueStack.DeviceInfo, queueStack.ConnectEnumType);
                            deviceInfo = DeviceManager.getInstence().FindDeviceByServiceId(arDevice.ServiceId);
                            // Another record with the same serviceId: a WIFI one has its WebSocket
                            // closed, is removed and announced as disconnected before the new one
                            // is announced; a USB one stays and the new record is still announced.
                            // With no other record, the new one is announced directly.
                            if (deviceInfo != null && deviceInfo != arDevice)
                            {
                                if (deviceInfo.ConnectType == DeviceConnectEnum.WIFI)
                                {
                                    //WIFI模式下USB插入中推送了连接成功信息,移除wifi模式 并断开
                                    DisConnection(deviceInfo);
                                    DeviceManager.getInstence().RemoveDeviceByServiceId(deviceInfo);
                                    if (ARDeviceDisconnectEvent != null)
                                    {
                                        ARDeviceDisconnectEvent(deviceInfo);
                                    }
                                    if (ARDeviceConnectedEvent != null)
                                    {
                                        ARDeviceConnectedEvent(arDevice); //基本设备信息为clone原始设备信息
                                    }
                                }
                                else if (deviceInfo.ConnectType == DeviceConnectEnum.USB) //USB已经连接，此时是Wifi设备
                                {
                                    if (ARDeviceConnectedEvent != null)
                                    {
                                        ARDeviceConnectedEvent(arDevice); //基本设备信息为clone原始设备信息
                                    }
                                }
                            }
                            else
                            {
                                if (ARDeviceConnectedEvent != null)
                                {
                                    ARDeviceConnectedEvent(arDevice); //基本设备信息为clone原始设备信息
                                }
                            }
                            break;

                        case AdWifiConnStatusCode.AD_APP_INTENT_CONNECTED_SERVER:
                        case AdWifiConnStatusCode.AD_APP_INTENT_OPEN_SUCCESS:
                        case AdWifiConnStatusCode.AD_APP_INTENT_NOT_AGREE:
                        case AdWifiConnStatusCode.AD_APP_INTENT_NOT_INIT:
                            // Convert.ToInt32 gives the enum's underlying number, which is what
                            // subscribers receive.
                            int statusCode = Convert.ToInt32(queueStack.StatusCode);
                            if (ARAppStatusEvent != null)
                            {
                                ARAppStatusEvent(queueStack.DeviceInfo, statusCode);
                            }
                            break;
                        default:
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Requests device details from the app at the record's IPAddressPort and copies them into
        /// a DeviceBaseInfo and storage list. On a null parse or an exception both stay null and
        /// are still written, replacing earlier values. ConnectType is set to USB on every path.
        /// </summary>
        public ARDeviceInfo CreateARDeviceInfo(ARDeviceInfo deviceInfo, DeviceConnectEnum connectEnumType)
        {
            DeviceBaseInfo deviceBaseInfo = null;
            List<StorageModel> storageDatas = null;

            try
            {
                HttpReqNetClientExtend httpReq = new HttpReqNetClientExtend();
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestDeviceInfoURL, deviceInfo.IPAddressPort);
                string result = httpReq.RequestHttpData(requestUrl, 10000);
                AdHttpRequestDeviceInfoTrack track = SerializerHelper.DeserializeObject<AdHttpRequestDeviceInfoTrack>(result);
                if (track != null)
                {
                    deviceBaseInfo = new DeviceBaseInfo();
                    deviceBaseInfo.androidVersion = track.androidVersion;
                    deviceBaseInfo.deviceBrand = track.deviceBrand;
                    deviceBaseInfo.deviceModel = track.deviceModel;
                    deviceBaseInfo.deviceName = track.deviceName;
                    deviceBaseInfo.screenSize = track.screenSize;
                    // The second assignment wins: with a record named "A" and a reply naming "B",
                    // the base info keeps "A" while the record's DeviceName becomes "B".
                    deviceBaseInfo.deviceName = deviceInfo.DeviceName;
                    // phoneNumber is filled with the device serial.
                    deviceBaseInfo.phoneNumber = deviceInfo.SerialNumber;
                    storageDatas = track.storageDataList;
                    deviceInfo.DeviceName = track.deviceName;
                }
                else
                {
                    LogMessager.Write(string.Format("Get DeviceBaseInfo failed:{0}", result), LogMessager.LogMessageType.Error);
                }
            }
            catch (Exception e)
            {
                LogMessager.Write(string.Format("Get DeviceBaseInfo Exception:{0}", e.StackTrace), LogMessager.LogMessageType.Error);
            }

            deviceInfo.DeviceBaseData = deviceBaseInfo;
            deviceInfo.DeviceStorage = storageDatas;
            deviceInfo.ConnectType = DeviceConnectEnum.USB;

            return deviceInfo;
        }

        public bool QueryDeviceDetailInfo(ARDeviceInfo deviceInfo)
        {
            bool result = true;
            string serialNumber = deviceInfo.SerialNumber;
            return result;
        }

        public void WakeupDeviceScreen(string serialNumber)
        {
            // An empty serial is ignored without calling adb.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            AdbHelper.Wakeupscreen(serialNumber);
        }

        public void SetWaitSerialNumber(string serialNumber, bool isRoot)
        {
            if (_deviceMonitor != null)
            {
                // WaitDeviceTime is a shared AdbHelper setting: 30000 for a root wait, 120000
                // otherwise. Without a monitor neither the time nor the serial changes.
                AdbHelper.WaitDeviceTime = isRoot ? 30000 : 120000;
                _deviceMonitor.RootSerialNumber = serialNumber;
            }
        }

        public void CleanRootDevice()
        {
            if (_deviceMonitor != null)
            {
                // Only the serial is cleared; the wait time set by SetWaitSerialNumber stays as it
                // was.
                _deviceMonitor.RootSerialNumber = null;
            }
        }
    }
}
