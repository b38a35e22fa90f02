/*
 * Pairs a phone app process with the shared Wi-Fi monitor through a shown code, then walks four
 * cases in order on the same monitor and device manager. The cases are a plain pair and
 * disconnect, a paired app that dies, a code replaced before anyone scans it, and a scan by a
 * phone already linked over USB. Monitor events become strings in one queue. Leftover events are
 * drained between cases so a later take does not see them. All handlers are removed in finally
 * because the monitor outlives the test.
 */
using AdHttpCommLibrary.MonitorDevice;
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using System.Collections.Concurrent;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Phone")]
    public class WifiPairingTests
    {
        [Fact]
        public void PairsOverWifiThenDisconnectsAndAReplacedCodeIsInvalid()
        {
            using (PhoneAppProcess phone = new PhoneAppProcess("Wifi Phone", "wifi-pairing-test"))
            {
                // The monitor takes the pairing URL from this shared setting, so it is pointed at
                // the phone's process before a code is requested.
                AdHttpRequestURLManager.getInstence().requestWIFIURL = phone.PairingUrl;
                ARMonitorHttpWifiDevice monitor = ARMonitorHttpWifiDevice.getInstence();
                BlockingCollection<string> events = new BlockingCollection<string>();
                ARMonitorHttpWifiDevice.ARConnectedWifiHandler connected = d => events.Add("connected:" + d.DeviceName);
                // The device can be null here, so the handler writes "disconnected:" with an empty
                // id rather than throwing.
                ARMonitorHttpWifiDevice.ARDisconnectWifiHandler disconnected = d => events.Add("disconnected:" + (d == null ? null : d.ServiceId));
                ARMonitorHttpWifiDevice.ARWifiQRInvalidHandler invalid = i => events.Add("invalid:" + i);
                ARMonitorHttpWifiDevice.ARConnectErrorWifiHandler error = (d, code) => events.Add("error:" + (d == null ? null : d.ServiceId) + ":" + code);
                monitor.ARConnectedWifiEvent += connected;
                monitor.ARDisconnectWifiEvent += disconnected;
                try
                {
                    // A non-empty code must be shown before the phone is told to scan it.
                    Assert.NotEmpty(monitor.RequestQuickMarkData());
                    phone.ScanShownCode();

                    string received;
                    Assert.True(events.TryTake(out received, 30000));
                    Assert.Equal("connected:Wifi Phone", received);
                    // The device is found by the service id given to PhoneAppProcess, and its
                    // address is the process's own.
                    ARDeviceInfo device = DeviceManager.getInstence().FindDeviceByServiceId("wifi-pairing-test");
                    Assert.Equal(phone.Address, device.IPAddressPort);
                    Assert.Equal(DeviceConnectEnum.WIFI, device.ConnectType);
                    Assert.Equal("PhoneApp", device.DeviceBaseData.deviceModel);
                    // The model and storage size come back from the phone during pairing.
                    Assert.True(device.DeviceStorage[0].totalSize > 0);

                    // DisConnection both raises the disconnected event and removes the device from
                    // the manager.
                    monitor.DisConnection(device);
                    Assert.True(events.TryTake(out received, 10000));
                    Assert.Equal("disconnected:wifi-pairing-test", received);
                    Assert.Null(DeviceManager.getInstence().FindDeviceByServiceId("wifi-pairing-test"));

                    // A paired phone whose app dies: error, then disconnected.
                    PhoneAppProcess doomed = new PhoneAppProcess("Doomed Phone", "wifi-error-test");
                    try
                    {
                        AdHttpRequestURLManager.getInstence().requestWIFIURL = doomed.PairingUrl;
                        // ClearQrCoder drops the earlier code before one for the doomed phone is
                        // requested.
                        monitor.ClearQrCoder();
                        Assert.NotEmpty(monitor.RequestQuickMarkData());
                        doomed.ScanShownCode();
                        Assert.True(events.TryTake(out received, 30000));
                        Assert.Equal("connected:Doomed Phone", received);
                        // The error handler is attached only after pairing, so only errors from
                        // the dying app are recorded.
                        monitor.ARConnectErrorWifiEvent += error;
                    }
                    finally
                    {
                        doomed.Dispose();
                    }
                    Assert.True(events.TryTake(out received, 20000));
                    // The dead app is reported as error code -1 before it is reported
                    // disconnected.
                    Assert.Equal("error:wifi-error-test:-1", received);
                    // Other events are skipped until this phone's disconnect, which must come
                    // within 20 seconds of the last event.
                    while (events.TryTake(out received, 20000) && received != "disconnected:wifi-error-test") { }
                    Assert.Equal("disconnected:wifi-error-test", received);
                    monitor.ARConnectErrorWifiEvent -= error;
                    // Everything still queued is drained with a short timeout.
                    while (events.TryTake(out received, 1000)) { }

                    // A code shown and then replaced before any phone scanned it.
                    AdHttpRequestURLManager.getInstence().requestWIFIURL = phone.PairingUrl;
                    monitor.ClearQrCoder();
                    Assert.NotEmpty(monitor.RequestQuickMarkData());
                    // The invalid handler is attached after the first code is shown. Replacing
                    // that code raises invalid with True.
                    monitor.ARWifiQRInvalidEvent += invalid;
                    monitor.ClearQrCoder();
                    Assert.NotEmpty(monitor.RequestQuickMarkData());
                    Assert.True(events.TryTake(out received, 10000));
                    Assert.Equal("invalid:True", received);

                    // The replaced code's poll stops at once, so the new code pairs at once.
                    phone.ScanShownCode();
                    // The phone pairs within 20 seconds of scanning although its earlier code was
                    // replaced.
                    while (events.TryTake(out received, 20000) && received != "connected:Wifi Phone") { }
                    Assert.Equal("connected:Wifi Phone", received);
                    monitor.DisConnection(DeviceManager.getInstence().FindDeviceByServiceId("wifi-pairing-test"));
                    while (events.TryTake(out received, 10000) && received != "disconnected:wifi-pairing-test") { }
                    while (events.TryTake(out received, 1000)) { }

                    // A phone already linked over USB scans the code: its poll ends and the code is invalid.
                    ARDeviceInfo usbLinked = new ARDeviceInfo() { SerialNumber = "usb-linked", ServiceId = "wifi-pairing-test" };
                    // A USB-linked entry with the paired phone's service id is registered before
                    // the scan.
                    DeviceManager.getInstence().AddDeviceByServiceId(usbLinked);
                    byte[] shown = monitor.RequestQuickMarkData();
                    phone.ScanShownCode();
                    while (events.TryTake(out received, 20000) && received != "invalid:True") { }
                    Assert.Equal("invalid:True", received);
                    // After the scan the code is invalid, and a new, different code is shown.
                    Assert.NotEqual(shown, monitor.RequestQuickMarkData());
                    // The fake USB entry is removed so the shared manager does not keep it.
                    DeviceManager.getInstence().RemoveDeviceByServiceId(usbLinked);
                }
                finally
                {
                    // Handlers come off the shared monitor so later tests do not write into this
                    // queue.
                    monitor.ARConnectedWifiEvent -= connected;
                    monitor.ARDisconnectWifiEvent -= disconnected;
                    monitor.ARWifiQRInvalidEvent -= invalid;
                    monitor.ARConnectErrorWifiEvent -= error;
                }
            }
        }
    }
}
