using System.Collections.Generic;

namespace CommonModelLibrary.Model
{
    /// <summary>
    /// One connected phone, as the monitors register it in DeviceManager.
    /// </summary>
    public class ARDeviceInfo
    {
        public string SerialNumber { get; set; }
        public string DeviceName { get; set; }
        /// <summary>"vid&amp;pid" of a USB phone.</summary>
        public string VPID { get; set; }
        public DeviceConnectEnum ConnectType { get; set; } = DeviceConnectEnum.USB;
        /// <summary>The phone app's HTTP address, "ip:port".</summary>
        public string IPAddressPort { get; set; }
        public string ServiceId { get; set; }
        public bool isSwitchFromWIFI { get; set; }
        public DeviceBaseInfo DeviceBaseData { get; set; }
        public List<StorageModel> DeviceStorage { get; set; }
    }

    public class DeviceBaseInfo
    {
        public string androidVersion { get; set; }
        public string deviceBrand { get; set; }
        public string deviceModel { get; set; }
        public string deviceName { get; set; }
        public string screenSize { get; set; }
        public string phoneNumber { get; set; }
    }
}
