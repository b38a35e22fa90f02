namespace AdCommLibrary.AndroidSocket.MutilConnect
{
    /// <summary>
    /// 连接模式
    /// </summary>
    public enum ConnectModeEnum
    {
        /// <summary>
        /// 使用USB模式
        /// </summary>
        Usb = 0,

        /// <summary>
        /// 使用WiFi模式
        /// </summary>
        Wifi
    }
}
