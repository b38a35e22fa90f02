/*
 * Drives the USB phone monitor through a stub adb that keeps each phone's state in files, and
 * checks connecting, app install and update, shared sockets, screen wake-up and waiting for a
 * rebooting phone. The fixture attaches handlers and registers one monitor for all tests in the
 * class. Each handler turns a monitor event into a short string in one queue and records connected
 * devices by serial. Tests plug and unplug serials through the stub, read the queue with Next and
 * read the stub's files. Every test unplugs its phone in a finally block, so no phone stays
 * plugged into the shared monitor for later tests.
 */
using AdCommLibrary.AndroidSocket.MutilConnect;
using AdCommLibrary.MonitorDevice;
using AdHttpCommLibrary.Communicate.Contact;
using AdHttpCommLibrary.Model;
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// One USB monitor for Google phones, as a caller registers it, shared by the tests.
    /// </summary>
    public sealed class UsbMonitorFixture : IDisposable
    {
        /// <summary>
        /// Unbounded queue filled by the monitor's event handlers and drained only by Next, so an
        /// event nobody reads stays queued until a later Next call skips or returns it.
        /// </summary>
        public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
        public readonly ARMonitorDevice Monitor = new ARMonitorDevice(SupportDeviceEnum.GOOGLE);

        public UsbMonitorFixture()
        {
            // The stub's state directory is created before the monitor is registered and starts
            // calling the stub.
            Directory.CreateDirectory(AdbStub.State);
            Monitor.ARDeviceConnectingEvent += d => Events.Add("connecting:" + d.SerialNumber);
            // The device is stored before the event string is queued, so once a test has read
            // "connected:..." from Next, indexing Connected by that serial cannot miss.
            Monitor.ARDeviceConnectedEvent += d => { Connected[d.SerialNumber] = d; Events.Add("connected:" + d.SerialNumber + ":" + d.DeviceName); };
            Monitor.ARDeviceDisconnectEvent += d => Events.Add("disconnected:" + d.SerialNumber);
            // Error events keep only the code, with no serial, so Next cannot tell which phone an
            // error belongs to and returns it for any phone.
            Monitor.ARDeviceConnectErrorEvent += (message, code, level) => Events.Add("error:" + code);
            // Handlers are attached before registration, so events raised as registration starts
            // are not lost.
            Monitor.RegisterDevicesMonitor();
        }

        public readonly ConcurrentDictionary<string, ARDeviceInfo> Connected = new ConcurrentDictionary<string, ARDeviceInfo>();

        /// <summary>
        /// Waits for the next event about the phone, skipping other phones' events.
        /// </summary>
        public string Next(string serial, int milliseconds = 60000)
        {
            string received;
            // The timeout applies to each take, not to the whole call, so a steady stream of other
            // phones' events can stretch the wait. Those events are consumed and dropped. For
            // example, with the queue holding "connected:USB0001:USB Phone" and then
            // "connecting:USB0005", Next("USB0005") discards the first and returns the second.
            while (Events.TryTake(out received, milliseconds))
            {
                if (received.Contains(serial) || received.StartsWith("error:"))
                {
                    return received;
                }
            }
            return null;
        }

        public void Dispose()
        {
            Monitor.UnRegisterDevicesMonitor();
        }
    }

    [Collection("Adb")]
    public class UsbPhoneTests : IClassFixture<UsbMonitorFixture>
    {
        private readonly UsbMonitorFixture _usb;

        public UsbPhoneTests(UsbMonitorFixture usb)
        {
            _usb = usb;
        }

        [Fact]
        public void PluggedPhoneIsInstalledConnectedServesClientsAndSocketsThenUnplugs()
        {
            AdbStub.Plug("USB0001");
            try
            {
                Assert.Equal("connecting:USB0001", _usb.Next("USB0001"));
                Assert.Equal("connected:USB0001:USB Phone", _usb.Next("USB0001"));
                // The stub's "app" file reads "3" after connecting, so the monitor installed the
                // app before reporting the phone connected.
                Assert.Equal("3", File.ReadAllText(AdbStub.DevicePath("USB0001", "app")).Trim());
                ARDeviceInfo device = _usb.Connected["USB0001"];
                Assert.Equal(DeviceConnectEnum.USB, device.ConnectType);
                // The device manager holds the very instance the event carried, not a copy.
                Assert.Same(device, DeviceManager.getInstence().FindDevice("USB0001"));

                HttpContact contacts = new HttpContact(device.IPAddressPort);
                contacts.Import(new List<HttpContactModel>() { new HttpContactModel() { displayname = new HttpStringValues() { value = "Ann" } }, new HttpContactModel() { displayname = new HttpStringValues() { value = "Bob" } } });
                Assert.Equal(new[] { "Ann", "Bob" }, contacts.Query<List<HttpContactModel>>().Select(c => c.displayname.value));

                // A second phone plugged in at the same time has its own app and data; unplugging
                // it leaves the first connected and usable.
                Directory.CreateDirectory(AdbStub.DevicePath("USB0005"));
                // The second phone gets its own model name before it is plugged, so its connected
                // event can be told apart from the first phone's by name.
                File.WriteAllText(AdbStub.DevicePath("USB0005", "model"), "Second Phone");
                AdbStub.Plug("USB0005");
                try
                {
                    Assert.Equal("connecting:USB0005", _usb.Next("USB0005"));
                    Assert.Equal("connected:USB0005:Second Phone", _usb.Next("USB0005"));
                    ARDeviceInfo second = _usb.Connected["USB0005"];
                    Assert.Equal("USB0005", second.ServiceId);
                    Assert.NotEqual(device.IPAddressPort, second.IPAddressPort);
                    HttpContact secondContacts = new HttpContact(second.IPAddressPort);
                    // The second phone starts with no contacts although Ann and Bob were imported
                    // to the first, so the two phones' data is kept apart.
                    Assert.Empty(secondContacts.Query<List<HttpContactModel>>());
                    secondContacts.Import(new List<HttpContactModel>() { new HttpContactModel() { displayname = new HttpStringValues() { value = "Cy" } } });
                    Assert.Equal(new[] { "Cy" }, secondContacts.Query<List<HttpContactModel>>().Select(c => c.displayname.value));
                }
                finally
                {
                    AdbStub.Unplug("USB0005");
                }
                Assert.Equal("disconnected:USB0005", _usb.Next("USB0005"));
                Assert.Null(DeviceManager.getInstence().FindDevice("USB0005"));
                Assert.Same(device, DeviceManager.getInstence().FindDevice("USB0001"));
                Assert.Equal(new[] { "Ann", "Bob" }, contacts.Query<List<HttpContactModel>>().Select(c => c.displayname.value));

                // The socket pool: a socket handed back is handed out again; past four in use,
                // one handed back is closed and its forward removed.
                SocketFactory sockets = SocketFactory.getInstence();
                Socket first = sockets.GetSocket("USB0001");
                first.Send(Encoding.ASCII.GetBytes("ping"));
                byte[] echo = new byte[4];
                // Four bytes come back after sending "ping", so a pooled socket reaches the phone.
                Assert.Equal(4, first.Receive(echo));
                sockets.CloseDisposeSocket(first, "USB0001");
                // With few sockets in use, a socket handed back stays open and is the next one
                // handed out.
                Assert.Same(first, sockets.GetSocket("USB0001"));
                List<Socket> more = Enumerable.Range(0, 4).Select(i => sockets.GetSocket("USB0001")).ToList();
                // The first socket plus four more gives five distinct sockets in use at once.
                Assert.Equal(5, more.Append(first).Distinct().Count());
                // The socket's remote port names the stub's forward file, so each socket has a
                // forward of its own.
                int port = ((System.Net.IPEndPoint)more[3].RemoteEndPoint).Port;
                Assert.True(File.Exists(AdbStub.DevicePath("USB0001", "forwards", port.ToString())));
                // With five sockets out, handing one back closes it. The next two lines check that
                // its forward file is gone and that sending on it throws.
                sockets.CloseDisposeSocket(more[3], "USB0001");
                Assert.False(File.Exists(AdbStub.DevicePath("USB0001", "forwards", port.ToString())));
                Assert.Throws<ObjectDisposedException>(() => more[3].Send(new byte[1]));
            }
            finally
            {
                AdbStub.Unplug("USB0001");
            }
            Assert.Equal("disconnected:USB0001", _usb.Next("USB0001"));
            Assert.Null(DeviceManager.getInstence().FindDevice("USB0001"));
        }

        [Fact]
        public void PhoneOfAnotherMakerIsMismatched()
        {
            // Plugged with vendor and product ids other than the defaults, this phone gets a
            // MISMATCHED error and no app is installed.
            AdbStub.Plug("USB0002", "04e8", "6860");
            try
            {
                Assert.Equal("connecting:USB0002", _usb.Next("USB0002"));
                Assert.Equal("error:MISMATCHED", _usb.Next("USB0002"));
                Assert.False(File.Exists(AdbStub.DevicePath("USB0002", "app")));
            }
            finally
            {
                AdbStub.Unplug("USB0002");
            }
        }

        [Fact]
        public void OlderInstalledAppIsUpdated()
        {
            Directory.CreateDirectory(AdbStub.DevicePath("USB0003"));
            File.WriteAllText(AdbStub.DevicePath("USB0003", "app"), "1");
            AdbStub.Plug("USB0003");
            try
            {
                Assert.Equal("connecting:USB0003", _usb.Next("USB0003"));
                Assert.Equal("connected:USB0003:USB Phone", _usb.Next("USB0003"));
                Assert.Equal("3", File.ReadAllText(AdbStub.DevicePath("USB0003", "app")).Trim());

                // The phone drops off adb and comes back with its app still running: it connects again.
                AdbStub.Run("plug", "USB0003", "18d1", "4ee7", "offline");
                Thread.Sleep(3000);
                AdbStub.Plug("USB0003");
                Assert.Equal("connecting:USB0003", _usb.Next("USB0003"));
                Assert.Equal("connected:USB0003:USB Phone", _usb.Next("USB0003"));
            }
            finally
            {
                AdbStub.Unplug("USB0003");
            }
        }

        [Fact]
        public void ScreenIsWokenAndARebootingPhoneIsWaitedFor()
        {
            AdbStub.Plug("USB0004");
            try
            {
                Assert.Equal("connecting:USB0004", _usb.Next("USB0004"));
                Assert.Equal("connected:USB0004:USB Phone", _usb.Next("USB0004"));
                _usb.Monitor.WakeupDeviceScreen("USB0004");
                // WakeupDeviceScreen makes the stub record key event 224 for the phone.
                Assert.Equal("224", File.ReadAllText(AdbStub.DevicePath("USB0004", "keyevents")).Trim());

                // Once waiting is set for this serial, unplugging raises no event within three
                // seconds and plugging back raises none within two. After CleanRootDevice, the
                // final unplug is reported again.
                _usb.Monitor.SetWaitSerialNumber("USB0004", true);
                AdbStub.Unplug("USB0004");
                Assert.Null(_usb.Next("USB0004", 3000));
                AdbStub.Plug("USB0004");
                Assert.Null(_usb.Next("USB0004", 2000));
                _usb.Monitor.CleanRootDevice();
            }
            finally
            {
                AdbStub.Unplug("USB0004");
            }
            Assert.Equal("disconnected:USB0004", _usb.Next("USB0004"));
        }
    }
}
