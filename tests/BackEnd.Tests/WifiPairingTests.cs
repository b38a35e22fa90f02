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
                AdHttpRequestURLManager.getInstence().requestWIFIURL = phone.PairingUrl;
                ARMonitorHttpWifiDevice monitor = ARMonitorHttpWifiDevice.getInstence();
                BlockingCollection<string> events = new BlockingCollection<string>();
                ARMonitorHttpWifiDevice.ARConnectedWifiHandler connected = d => events.Add("connected:" + d.DeviceName);
                ARMonitorHttpWifiDevice.ARDisconnectWifiHandler disconnected = d => events.Add("disconnected:" + (d == null ? null : d.ServiceId));
                ARMonitorHttpWifiDevice.ARWifiQRInvalidHandler invalid = i => events.Add("invalid:" + i);
                monitor.ARConnectedWifiEvent += connected;
                monitor.ARDisconnectWifiEvent += disconnected;
                try
                {
                    Assert.NotEmpty(monitor.RequestQuickMarkData());
                    phone.ScanShownCode();

                    string received;
                    Assert.True(events.TryTake(out received, 30000));
                    Assert.Equal("connected:Wifi Phone", received);
                    ARDeviceInfo device = DeviceManager.getInstence().FindDeviceByServiceId("wifi-pairing-test");
                    Assert.Equal(phone.Address, device.IPAddressPort);
                    Assert.Equal(DeviceConnectEnum.WIFI, device.ConnectType);
                    Assert.Equal("PhoneApp", device.DeviceBaseData.deviceModel);
                    Assert.True(device.DeviceStorage[0].totalSize > 0);

                    monitor.DisConnection(device);
                    Assert.True(events.TryTake(out received, 10000));
                    Assert.Equal("disconnected:wifi-pairing-test", received);
                    Assert.Null(DeviceManager.getInstence().FindDeviceByServiceId("wifi-pairing-test"));

                    // A code shown and then replaced before any phone scanned it.
                    monitor.ClearQrCoder();
                    Assert.NotEmpty(monitor.RequestQuickMarkData());
                    monitor.ARWifiQRInvalidEvent += invalid;
                    monitor.ClearQrCoder();
                    Assert.NotEmpty(monitor.RequestQuickMarkData());
                    Assert.True(events.TryTake(out received, 10000));
                    Assert.Equal("invalid:True", received);
                }
                finally
                {
                    monitor.ARConnectedWifiEvent -= connected;
                    monitor.ARDisconnectWifiEvent -= disconnected;
                    monitor.ARWifiQRInvalidEvent -= invalid;
                }
            }
        }
    }
}
