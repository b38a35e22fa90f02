/*
 * Polls "adb devices -l" on a background thread and turns changes in its listing into events. Poll
 * compares each serial's state with the one kept in _states, so events fire only when a phone
 * appears or changes state. The ids read by ReadUsbIds are cached in _devices for the later
 * disconnect event. Serials missing from a listing are timed in _goneSince before they are
 * dropped. The lock on _states guards all three maps, and GetAdbDeviceStatus also takes it from
 * callers' threads.
 */
using ARUsbLibrary.AdbTool;
using ARUsbLibrary.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ToolsHelper.SysLog;

namespace ARUsbLibrary
{
    /// <summary>
    /// Watches the phones on USB through "adb devices -l", once a second. A phone in state
    /// "device" raises connecting and then connect; "unauthorized" asks for debug mode; "offline"
    /// raises offline; a phone that is gone raises disconnect. Its USB ids are read from the
    /// host's sysfs for the phone's USB path; the sysfs root is a setting (USB_SYSFS_ROOT).
    /// </summary>
    public class ARDeviceMonitor
    {
        /// <summary>
        /// Of the bool results, only DeviceConnectingHandler's is read; with several subscribers, a
        /// multicast delegate yields the last one's answer.
        /// </summary>
        public delegate void QRScanConnectHandler();
        public delegate bool DeviceConnectingHandler(UsbDeviceInfo usbDeviceInfo);
        public delegate void DeviceConnectHandler(string serialNumber, string vpid);
        public delegate bool DeviceDisconnectHandler(UsbDeviceInfo usbDeviceInfo);
        public delegate void InstallADBDriveHandler(string serialNumber, string vpid, bool isUniversal);
        public delegate bool OpenDebugModelHandler(string serialNumber, string vpid, bool isUnauthorized, bool isCheckDrive);
        public delegate void DeviceOffLineHandler(string serialNumber, string vpid);
        public delegate void OpenUsbMTPModelHandler(string vpid);
        public delegate void DeviceConnectErrorHandler(ErrorEnum errorEnum, string errorMsg, int level);
        public delegate void NormalConnectErrorHandler(string serialNumber, string vpid);

        // Raised by the Windows driver and MTP checks, which have no counterpart here.
        public event QRScanConnectHandler QRScanConnectEvent;
        public event InstallADBDriveHandler InstallADBDriveEvent;
        public event OpenUsbMTPModelHandler OpenUsbMTPModelEvent;
        public event NormalConnectErrorHandler NormalConnectErrorEvent;

        /// <summary>
        /// Connecting, connect, debug-mode and disconnect handlers run on thread-pool tasks and may
        /// overlap the next poll; the offline handler runs on the monitor thread while the lock on
        /// _states is held.
        /// </summary>
        public event DeviceConnectingHandler DeviceConnectingEvent;
        public event DeviceConnectHandler DeviceConnectEvent;
        public event DeviceDisconnectHandler DeviceDisconnectEvent;
        public event OpenDebugModelHandler OpenDebugModelEvent;
        public event DeviceOffLineHandler DeviceOffLineEvent;
        public event DeviceConnectErrorHandler DeviceConnectErrorEvent;

        /// <summary>
        /// Static, so every monitor shares it; the environment variable is read once, while the
        /// property is read again at each id lookup.
        /// </summary>
        public static string UsbSysfsRoot { get; set; } = Environment.GetEnvironmentVariable("USB_SYSFS_ROOT") ?? "/sys/bus/usb/devices";

        /// <summary>
        /// Last adb state per serial; a serial listed here counts as known.
        /// </summary>
        private readonly Dictionary<string, string> _states = new Dictionary<string, string>();
        private readonly Dictionary<string, UsbDeviceInfo> _devices = new Dictionary<string, UsbDeviceInfo>();
        /// <summary>
        /// When each known serial was first missed; the entry is cleared once the serial is listed
        /// again.
        /// </summary>
        private readonly Dictionary<string, DateTime> _goneSince = new Dictionary<string, DateTime>();
        /// <summary>
        /// Set from the first failed listing until a good one, so a streak of failures reports one
        /// error.
        /// </summary>
        private bool _isAdbFailing;

        /// <summary>
        /// Every phone is reported whatever the supported maker is; ARMonitorDevice filters them.
        /// </summary>
        public ARDeviceMonitor(string supportDevice)
        {
        }

        /// <summary>
        /// A phone that is expected to go away for a while (rebooting to root); it counts as
        /// unplugged only after AdbHelper.WaitDeviceTime.
        /// </summary>
        public string RootSerialNumber { get; set; }

        /// <summary>
        /// The polling thread never ends, but as a background thread it does not keep the process
        /// alive; the result is always 0.
        /// </summary>
        public int RegisterUsbMonitor()
        {
            AdbHelper.StartAdbServer();
            Thread monitor = new Thread(() =>
            {
                while (true)
                {
                    Poll();
                    Thread.Sleep(1000);
                }
            });
            monitor.IsBackground = true;
            monitor.Name = "ARDeviceMonitor";
            monitor.Start();
            return 0;
        }

        public string GetConnectDeviceName(string vid)
        {
            return DEVICEPVID.Instence().GetDeviceTypeName(vid);
        }

        /// <summary>
        /// Forgets what was seen of the phone, so its events are raised again on the next look.
        /// </summary>
        public int GetAdbDeviceStatus(string serialNumber, string vpid, string reserve, ref string errorMsg)
        {
            lock (_states)
            {
                // "" stands in for null because Dictionary.Remove throws on a null key.
                _states.Remove(serialNumber ?? "");
            }
            errorMsg = "";
            return 0;
        }

        private void Poll()
        {
            // RunAdb gives "" when adb cannot be run, and that output lands in the failure branch.
            string output = AdbHelper.RunAdb("devices -l", 10000);
            if (!output.Contains("List of devices attached"))
            {
                if (!_isAdbFailing)
                {
                    _isAdbFailing = true;
                    // Output that mentions "smartsocket" or "cannot bind" counts as a busy port;
                    // anything else, empty output included, counts as unreadable.
                    ErrorEnum error = output.Contains("smartsocket") || output.Contains("cannot bind") ? ErrorEnum.ADBPORT_OCCUPY : ErrorEnum.UNABLE_READ_DEVICE;
                    DeviceConnectErrorEvent?.Invoke(error, output, 0);
                }
                return;
            }
            _isAdbFailing = false;
            // Skips the header, splits each line on whitespace (which also drops a trailing '\r')
            // and keeps only lines with two or more tokens, so the blank last line goes. For
            // example, "ABC123 device usb:1-1.2" becomes key "ABC123" with state "device".
            Dictionary<string, string[]> seen = output.Split('\n').Skip(1)
                .Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(p => p.Length >= 2)
                .ToDictionary(p => p[0], p => p);

            lock (_states)
            {
                foreach (var device in seen)
                {
                    string serialNumber = device.Key;
                    string state = device.Value[1];
                    // Being listed again ends any grace period, so a returning RootSerialNumber
                    // phone in its old state raises nothing.
                    _goneSince.Remove(serialNumber);
                    string known;
                    if (_states.TryGetValue(serialNumber, out known) && known == state)
                    {
                        continue;
                    }
                    _states[serialNumber] = state;
                    UsbDeviceInfo info = ReadUsbIds(serialNumber, device.Value.FirstOrDefault(p => p.StartsWith("usb:")));
                    _devices[serialNumber] = info;
                    // "VID_xxxx&PID_xxxx", or just "&" when the ids could not be read.
                    string vpid = info.Vid + "&" + info.Pid;
                    LogMessager.WriteInfo(string.Format("USB device {0} is {1} ({2})", serialNumber, state, vpid));
                    if (state == "device")
                    {
                        Task.Run(() =>
                        {
                            if (DeviceConnectingEvent == null || DeviceConnectingEvent(info))
                            {
                                DeviceConnectEvent?.Invoke(serialNumber, vpid);
                            }
                        });
                    }
                    else if (state == "unauthorized")
                    {
                        Task.Run(() => OpenDebugModelEvent?.Invoke(serialNumber, vpid, true, false));
                    }
                    else if (state == "offline")
                    {
                        DeviceOffLineEvent?.Invoke(serialNumber, vpid);
                    }
                }

                // ToList snapshots the keys because the loop removes from _states, and changing a
                // dictionary while enumerating it throws.
                foreach (string serialNumber in _states.Keys.Where(s => !seen.ContainsKey(s)).ToList())
                {
                    if (!_goneSince.ContainsKey(serialNumber))
                    {
                        _goneSince[serialNumber] = DateTime.Now;
                    }
                    // With WaitDeviceTime at 120000, a RootSerialNumber phone first missed at t
                    // stays known until the first poll after t + 120 s; any other serial is
                    // dropped on the first poll that misses it.
                    if (serialNumber == RootSerialNumber && (DateTime.Now - _goneSince[serialNumber]).TotalMilliseconds < AdbHelper.WaitDeviceTime)
                    {
                        continue;
                    }
                    _states.Remove(serialNumber);
                    _goneSince.Remove(serialNumber);
                    UsbDeviceInfo info = _devices[serialNumber];
                    _devices.Remove(serialNumber);
                    LogMessager.WriteInfo("USB device gone: " + serialNumber);
                    Task.Run(() => DeviceDisconnectEvent?.Invoke(info));
                }
            }
        }

        /// <summary>
        /// The USB ids from sysfs for the "usb:PATH" that adb gives; empty when they can't be read.
        /// </summary>
        private static UsbDeviceInfo ReadUsbIds(string serialNumber, string usbPath)
        {
            UsbDeviceInfo info = new UsbDeviceInfo() { Serialnumber = serialNumber, Vid = "", Pid = "" };
            if (usbPath != null)
            {
                // For "usb:1-1.2", Substring(4) gives "1-1.2", so the folder is
                // UsbSysfsRoot/1-1.2.
                string folder = Path.Combine(UsbSysfsRoot, usbPath.Substring(4));
                try
                {
                    // sysfs holds the id as hex plus a newline, so "1a2b\n" becomes "VID_1A2B".
                    info.Vid = "VID_" + File.ReadAllText(Path.Combine(folder, "idVendor")).Trim().ToUpperInvariant();
                    info.Pid = "PID_" + File.ReadAllText(Path.Combine(folder, "idProduct")).Trim().ToUpperInvariant();
                }
                catch (IOException ex)
                {
                    // A failed read leaves that id empty; if only idProduct fails, the Vid already
                    // read is kept.
                    LogMessager.WriteInfo("Read USB ids of " + serialNumber + " failed: " + ex.Message);
                }
            }
            return info;
        }
    }
}
