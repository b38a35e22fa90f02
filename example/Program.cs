/*
 * Subscribes console handlers to a new USB monitor and to the Wi-Fi monitor singleton, then starts
 * USB watching. It fetches a pairing QR image, saves it as a PNG in the temp folder and waits for
 * Enter. Both connected handlers pass the device to PrintData, which queries the phone at its
 * IPAddressPort for contacts and message threads and prints their counts and first three names.
 */
using AdCommLibrary.MonitorDevice;
using AdHttpCommLibrary.Communicate.Contact;
using AdHttpCommLibrary.Communicate.SMS;
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.MonitorDevice;
using CommonModelLibrary.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Example
{
    /// <summary>
    /// What the desktop app does with the libraries: watches USB phones and pairs a Wi-Fi phone,
    /// prints each event, and on a connect lists a few contacts and messages of the phone.
    /// </summary>
    public class Program
    {
        static void Main(string[] args)
        {
            ARMonitorDevice usb = new ARMonitorDevice();
            usb.ARDeviceConnectingEvent += d => Console.WriteLine("USB connecting: {0}", d.SerialNumber);
            usb.ARDeviceConnectedEvent += d => { Console.WriteLine("USB connected: {0} ({1}) at {2}", d.DeviceName, d.SerialNumber, d.IPAddressPort); PrintData(d); };
            usb.ARDeviceDisconnectEvent += d => Console.WriteLine("USB disconnected: {0}", d.SerialNumber);
            usb.ARDeviceConnectErrorEvent += (message, code, level) => Console.WriteLine("USB error: {0} {1}", code, message);
            // Handlers are attached before monitoring starts, so no event raised from then on goes
            // unheard.
            usb.RegisterDevicesMonitor();

            ARMonitorHttpWifiDevice wifi = ARMonitorHttpWifiDevice.getInstence();
            wifi.ARConnectingWifiEvent += d => Console.WriteLine("Wi-Fi connecting: {0}", d.DeviceName);
            wifi.ARConnectedWifiEvent += d => { Console.WriteLine("Wi-Fi connected: {0} at {1}", d.DeviceName, d.IPAddressPort); PrintData(d); };
            wifi.ARDisconnectWifiEvent += d => Console.WriteLine("Wi-Fi disconnected: {0}", d == null ? "" : d.DeviceName);
            wifi.ARConnectErrorWifiEvent += (d, code) => Console.WriteLine("Wi-Fi error: {0}", code);
            wifi.ARWifiQRInvalidEvent += invalid => Console.WriteLine("QR code no longer valid");
            // Null stands for no answer from the pairing server. The bytes are written out
            // unchanged as a PNG file, replacing any earlier one.
            byte[] qrCode = wifi.RequestQuickMarkData();
            if (qrCode != null)
            {
                string qrPath = Path.Combine(Path.GetTempPath(), "pairing-qr.png");
                File.WriteAllBytes(qrPath, qrCode);
                Console.WriteLine("Scan the QR code in {0} with the phone app", qrPath);
            }
            else
            {
                Console.WriteLine("No QR code: the pairing server did not answer");
            }

            Console.WriteLine("Watching phones; press Enter to quit.");
            // Blocks the main thread; once Main returns, the process ends and both monitors with
            // it.
            Console.ReadLine();
        }

        static void PrintData(ARDeviceInfo device)
        {
            // A null query result is read as an empty list, so it prints 0 rather than throwing.
            List<HttpContactModel> contacts = new HttpContact(device.IPAddressPort).Query<List<HttpContactModel>>() ?? new List<HttpContactModel>();
            List<HttpThreadsEntity> threads = new HttpSMS(device.IPAddressPort).Query<List<HttpThreadsEntity>>() ?? new List<HttpThreadsEntity>();
            // Shows at most the first three names; a contact without displayname shows as an empty
            // entry between commas.
            Console.WriteLine("  {0} contacts: {1}", contacts.Count, string.Join(", ", contacts.Take(3).Select(c => c.displayname == null ? "" : c.displayname.value)));
            Console.WriteLine("  {0} message threads: {1}", threads.Count, string.Join(", ", threads.Take(3).Select(t => t.threadsname)));
        }
    }
}
