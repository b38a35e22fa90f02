namespace ARUsbLibrary.Model
{
    /// <summary>
    /// A phone seen on USB: its adb serial number and its USB ids as "VID_xxxx" and "PID_xxxx".
    /// </summary>
    public class UsbDeviceInfo
    {
        public string Serialnumber { get; set; }
        public string Vid { get; set; }
        public string Pid { get; set; }
    }

    public enum ErrorEnum
    {
        NOTSUPPORTDEVICE,
        ADBPORT_OCCUPY,
        UNABLE_READ_DEVICE,
        MISMATCHED,
        ConnectError,
    }
}
