/*
 * Checks that the phone app's HTTP service answers. It borrows a port from PortTable, forwards it
 * to the phone's port 8099, and polls /adbconnect until a reply comes or WaitDeviceTime runs out.
 * It then removes the forward and gives the port back.
 */
using ARUsbLibrary.AdbTool;
using CommonModelLibrary.Model;
using HttpLib;
using System.Diagnostics;
using System.Threading;
using ToolsHelper.SysLog;

namespace ARUsbLibrary
{
    /// <summary>
    /// Waits, after the phone app was started, until its service answers through an adb forward,
    /// then raises SocketPrepareCompleteEvent.
    /// </summary>
    public class ServiceManager
    {
        public delegate void SocketPrepareCompleteHandler(ServiceManager serviceManager);
        public event SocketPrepareCompleteHandler SocketPrepareCompleteEvent;

        private const int PhoneHttpPort = 8099;

        public ServiceManager(ARDeviceInfo deviceObject)
        {
            this.deviceObject = deviceObject;
        }

        public ARDeviceInfo deviceObject { get; private set; }

        public void WaitServiceSocket()
        {
            PortItem item = PortTable.Instance.GetPortItem();
            if (item == null)
            {
                LogMessager.WriteInfo("WaitServiceSocket: no free port");
                return;
            }
            string serialNumber = deviceObject.SerialNumber;
            AdbHelper.RunAdb(string.Format("-s {0} forward tcp:{1} tcp:{2}", serialNumber, item.CPort, PhoneHttpPort));
            string url = string.Format("http://127.0.0.1:{0}/adbconnect", item.CPort);
            bool isReady = false;
            Stopwatch watch = Stopwatch.StartNew();
            // Each try may take up to 2 s plus a 500 ms pause, so the default 120000 ms allows at
            // most about 240 tries.
            while (!isReady && watch.ElapsedMilliseconds < AdbHelper.WaitDeviceTime)
            {
                // Any reply other than "001" counts as the service being up.
                isReady = new HttpReqNetClientExtend().RequestHttpData(url, 2000) != "001";
                if (!isReady)
                {
                    Thread.Sleep(500);
                }
            }
            // The forward and the port are freed whether or not the service answered, so the
            // forward serves only this check.
            AdbHelper.RunAdb(string.Format("-s {0} forward --remove tcp:{1}", serialNumber, item.CPort));
            PortTable.Instance.Release(item.CPort);
            LogMessager.WriteInfo(string.Format("WaitServiceSocket {0}: {1}", serialNumber, isReady ? "ready" : "timed out"));
            // Raised on the calling thread and only on success; a timeout is just logged.
            if (isReady && SocketPrepareCompleteEvent != null)
            {
                SocketPrepareCompleteEvent(this);
            }
        }
    }
}
