using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CommonModelLibrary.Model
{
    /// <summary>
    /// One storage volume of the phone, in bytes.
    /// </summary>
    [DataContract]
    public class StorageModel
    {
        [DataMember]
        public string path { get; set; }
        [DataMember]
        public long totalSize { get; set; }
        [DataMember]
        public long availableSize { get; set; }
    }

    /// <summary>
    /// The phone app's answer to requestDeviceInfoURL.
    /// </summary>
    [DataContract]
    public class AdHttpRequestDeviceInfoTrack
    {
        [DataMember]
        public string androidVersion { get; set; }
        [DataMember]
        public string deviceBrand { get; set; }
        [DataMember]
        public string deviceModel { get; set; }
        [DataMember]
        public string deviceName { get; set; }
        [DataMember]
        public string screenSize { get; set; }
        [DataMember]
        public List<StorageModel> storageDataList { get; set; }
    }

    /// <summary>
    /// Where a phone can be reached: the pairing server's answer once the phone scanned the code,
    /// and the phone app's answer to /adbconnect.
    /// </summary>
    [DataContract]
    public class AndroidHttpWifiResponseTrack
    {
        [DataMember]
        public string token { get; set; }
        /// <summary>The phone app's HTTP "ip:port".</summary>
        [DataMember]
        public string ip { get; set; }
        /// <summary>The phone app's WebSocket "ip:port".</summary>
        [DataMember]
        public string socketIp { get; set; }
        [DataMember]
        public string serviceId { get; set; }
        [DataMember]
        public string deviceName { get; set; }
    }

    /// <summary>
    /// The pairing server's QR code (PNG bytes) and the token it stands for.
    /// </summary>
    [DataContract]
    public class AdWifiQuickMarkTrack
    {
        [DataMember]
        public byte[] QR_Coder { get; set; }
        [DataMember]
        public string Token { get; set; }
    }

    public class AdConnectMessageQueueStack
    {
        public ARDeviceInfo DeviceInfo { get; set; }
        public DeviceConnectEnum ConnectEnumType { get; set; }
        public AdWifiConnStatusCode StatusCode { get; set; }
    }
}
