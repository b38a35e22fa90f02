using AdHttpCommLibrary.MonitorDevice;
using CommonModelLibrary.Model;
using CommonModelLibrary.Utility;
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// One PhoneApp stand-in paired over Wi-Fi the way the program pairs a phone, shared by the
    /// tests of the "Phone" collection.
    /// </summary>
    public sealed class PhoneFixture : IDisposable
    {
        public PhoneFixture()
        {
            Phone = new PhoneAppProcess("Data Phone", "data-phone");
            AdHttpRequestURLManager.getInstence().requestWIFIURL = Phone.PairingUrl;
            ManualResetEventSlim connected = new ManualResetEventSlim();
            ARMonitorHttpWifiDevice.ARConnectedWifiHandler handler = d => { if (d.ServiceId == "data-phone") { Device = d; connected.Set(); } };
            ARMonitorHttpWifiDevice.getInstence().ARConnectedWifiEvent += handler;
            // A fresh code of this phone's pairing server; a poll of an earlier code may hold the
            // monitor for up to a minute before this one's starts.
            ARMonitorHttpWifiDevice.getInstence().ClearQrCoder();
            ARMonitorHttpWifiDevice.getInstence().RequestQuickMarkData();
            Phone.ScanShownCode();
            bool isPaired = connected.Wait(90000);
            ARMonitorHttpWifiDevice.getInstence().ARConnectedWifiEvent -= handler;
            if (!isPaired)
            {
                Phone.Dispose();
                throw new TimeoutException("The data phone did not pair over Wi-Fi");
            }
            Work = Path.Combine(Path.GetTempPath(), "backend-work-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Work);
        }

        public PhoneAppProcess Phone { get; private set; }
        public ARDeviceInfo Device { get; private set; }
        /// <summary>A local folder for the files a test imports and exports.</summary>
        public string Work { get; private set; }

        /// <summary>
        /// Writes a local file under Work and gives its path.
        /// </summary>
        public string LocalFile(string relativePath, string content)
        {
            string path = Path.Combine(Work, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Puts a file into the phone's own storage, as if it were made on the phone.
        /// </summary>
        public string PhoneFile(string relativePath, string content)
        {
            string path = Path.Combine(Phone.Storage, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        public void Dispose()
        {
            ARMonitorHttpWifiDevice.getInstence().DisConnection(Device);
            Phone.Dispose();
            Directory.Delete(Work, true);
        }
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
