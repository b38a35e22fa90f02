namespace CommonModelLibrary.Model
{
    /// <summary>
    /// How a phone is linked. The files name each link in more than one way; the aliases are the same value.
    /// </summary>
    public enum DeviceConnectEnum
    {
        USB = 0,
        Usb = USB,
        WIFI,
        Wifi = WIFI,
        WifiConnect = WIFI,
    }
}
