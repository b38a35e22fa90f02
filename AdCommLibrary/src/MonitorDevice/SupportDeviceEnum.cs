namespace AdCommLibrary.MonitorDevice
{
    /// <summary>
    /// 支持的设备类型
    /// </summary>
    public enum SupportDeviceEnum
    {
        /// <summary>
        /// 只匹配ADB设备的HardWare标识
        /// </summary>
        ALL,

        /// <summary>
        /// 三星
        /// </summary>
        SAMSUNG,

        /// <summary>
        /// 华为
        /// </summary>
        HUAWEI,

        /// <summary>
        /// HTC
        /// </summary>	
        HTC,

        /// <summary>
        /// Google
        /// </summary>
        GOOGLE,

        /// <summary>
        /// 索尼
        /// </summary>
        Sony
    }
}
