namespace AdCommLibrary.AndroidSocket.MutilConnect
{
    /// <summary>
    /// How a phone's sockets are made: over USB (adb forward) or over Wi-Fi to IPEndPoint.
    /// </summary>
    public class ConnectModeData
    {
        public ConnectModeEnum ConnectModeItem { get; set; }
        public string IPEndPoint { get; set; }
    }
}
