/*
 * Keeps one process-wide list of connected-phone records, reached through getInstence, and guards
 * each read and change with a lock on that list. Adding skips null and any record the list already
 * contains. Removing and finding match a record by reference, by serial number ignoring case, by
 * service id, or by IP address and port. Each lookup returns the first match in the order records
 * were added, or null.
 */
using CommonModelLibrary.Model;
using System;
using System.Collections.Generic;

namespace CommonModelLibrary.Utility
{
    /// <summary>
    /// The one list of connected phones, USB and Wi-Fi alike. Callers may lock ConnectedDevices
    /// itself; every call here takes the same lock.
    /// </summary>
    public class DeviceManager
    {
        private static readonly DeviceManager _instence = new DeviceManager();
        private readonly List<ARDeviceInfo> _devices = new List<ARDeviceInfo>();

        public static DeviceManager getInstence()
        {
            return _instence;
        }

        /// <summary>
        /// Hands out the list itself rather than a copy, so a caller that enumerates or changes it
        /// must hold lock(ConnectedDevices) to stay in step with the methods below.
        /// </summary>
        public List<ARDeviceInfo> ConnectedDevices
        {
            get { return _devices; }
        }

        public int GetDeviceCount()
        {
            lock (_devices)
            {
                return _devices.Count;
            }
        }

        public void AddDevice(ARDeviceInfo device)
        {
            lock (_devices)
            {
                // Duplicates are judged by List.Contains, that is, by ARDeviceInfo's equality; a
                // null device is ignored.
                if (device != null && !_devices.Contains(device))
                {
                    _devices.Add(device);
                }
            }
        }

        public void AddDeviceByServiceId(ARDeviceInfo device)
        {
            // The service id plays no part here: the same null and duplicate rules as AddDevice
            // apply.
            AddDevice(device);
        }

        /// <summary>
        /// Removes every entry with the device's serial number (case-insensitive).
        /// </summary>
        public void RemoveDevice(ARDeviceInfo device)
        {
            lock (_devices)
            {
                // Matches the same object, or any entry whose serial number equals the device's
                // ignoring case, so removing "abc123" also drops an entry "ABC123"; a device with
                // a null serial number removes only itself. The device must not be null once the
                // list has entries, because its SerialNumber is read for every entry that is not
                // the same reference.
                _devices.RemoveAll(d => d == device || (device.SerialNumber != null && string.Equals(d.SerialNumber, device.SerialNumber, StringComparison.OrdinalIgnoreCase)));
            }
        }

        public void RemoveDeviceByServiceId(ARDeviceInfo device)
        {
            lock (_devices)
            {
                // Unlike RemoveDevice, service ids are compared exactly, case included.
                _devices.RemoveAll(d => d == device || (device.ServiceId != null && d.ServiceId == device.ServiceId));
            }
        }

        public ARDeviceInfo FindDevice(string serialNumber)
        {
            lock (_devices)
            {
                // A null serial number finds nothing, not even an entry whose own serial number is
                // null.
                return _devices.Find(d => serialNumber != null && string.Equals(d.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase));
            }
        }

        public ARDeviceInfo FindDeviceByServiceId(string serviceId)
        {
            lock (_devices)
            {
                return _devices.Find(d => serviceId != null && d.ServiceId == serviceId);
            }
        }

        public ARDeviceInfo FindDeviceByDeviceIPAddressPort(string ipAddressPort)
        {
            lock (_devices)
            {
                return _devices.Find(d => ipAddressPort != null && d.IPAddressPort == ipAddressPort);
            }
        }
    }
}
