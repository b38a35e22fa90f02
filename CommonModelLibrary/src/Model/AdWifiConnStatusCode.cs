namespace CommonModelLibrary.Model
{
    /// <summary>
    /// Codes sent over the phone's WebSocket (as their numbers) and passed through the connect
    /// message queue. The WebSocket client reports what the monitors read, so a name a monitor
    /// reads is an alias of the code the client reports.
    /// </summary>
    public enum AdWifiConnStatusCode
    {
        WIFISUCCESS = 100,
        WifiConnected = WIFISUCCESS,
        NATCONNECTSUCCESS = 101,
        UsbConnected = NATCONNECTSUCCESS,
        AD_WIFI_CONNECTED_SUCCESS = NATCONNECTSUCCESS,
        KEEPCONNECT = 102,
        DISCONNECT = 103,
        WifiDisconnect = DISCONNECT,
        AD_WIFI_CLOSE = DISCONNECT,
        ERROR = 104,
        ConnectError = ERROR,
        APPFRONTGROUNG = 105,
        APPBACKGROUNG = 106,
        SCREENLIGHTEN = 107,
        SCREENSHUT = 108,
        WifiConnecting = 109,
        AppNotRuning = 110,
        AppPermissionGranted = 111,
        AppPermissionNotGranted = 112,
        AD_WIFI_CHANGE_FINISH = 113,
        AD_APP_INTENT_CONNECTED_SERVER = 114,
        AD_APP_INTENT_OPEN_SUCCESS = 115,
        AD_APP_INTENT_NOT_AGREE = 116,
        AD_APP_INTENT_NOT_INIT = 117,
    }
}
