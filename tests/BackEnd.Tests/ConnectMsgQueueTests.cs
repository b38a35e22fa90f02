using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    public class ConnectMsgQueueTests
    {
        private static void Produce(AdHttpConnectMsgQManager manager, AdConnectMessageQueueStack message)
        {
            // The producers' own pattern (ARMonitorDevice, ARMonitorHttpWifiDevice).
            lock (manager.EnQueueMsgLock)
            {
                manager.ConnectMsgMQ.Enqueue(message);
                if (manager.ConnectMsgMQ.Count == 1)
                {
                    manager.EventWait.Set();
                }
            }
        }

        [Fact]
        public void UsbAndWifiMessagesReachTheirOwnEvents()
        {
            AdHttpConnectMsgQManager manager = AdHttpConnectMsgQManager.getInstence();
            BlockingCollection<string> seen = new BlockingCollection<string>();
            AdHttpConnectMsgQManager.ConnectMsgHandler usb = m => { if (m.DeviceInfo.SerialNumber.StartsWith("q-")) seen.Add("usb:" + m.DeviceInfo.SerialNumber); };
            AdHttpConnectMsgQManager.ConnectMsgHandler wifi = m => { if (m.DeviceInfo.SerialNumber.StartsWith("q-")) seen.Add("wifi:" + m.DeviceInfo.SerialNumber); };
            manager.ConnectMsgEvevnt += usb;
            manager.WifiConnectMsgEvevnt += wifi;
            try
            {
                Produce(manager, new AdConnectMessageQueueStack() { DeviceInfo = new ARDeviceInfo() { SerialNumber = "q-usb" }, ConnectEnumType = DeviceConnectEnum.USB, StatusCode = AdWifiConnStatusCode.NATCONNECTSUCCESS });
                Produce(manager, new AdConnectMessageQueueStack() { DeviceInfo = new ARDeviceInfo() { SerialNumber = "q-wifi" }, ConnectEnumType = DeviceConnectEnum.Wifi, StatusCode = AdWifiConnStatusCode.WIFISUCCESS });

                string first, second;
                Assert.True(seen.TryTake(out first, 5000));
                Assert.True(seen.TryTake(out second, 5000));
                Assert.Equal("usb:q-usb", first);
                Assert.Equal("wifi:q-wifi", second);
            }
            finally
            {
                manager.ConnectMsgEvevnt -= usb;
                manager.WifiConnectMsgEvevnt -= wifi;
            }
        }
    }
}
