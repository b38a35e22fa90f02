namespace AdCommLibrary.AndroidSocket.MutilConnect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using AdCommLibrary.Cmd;
    using ARUsbLibrary.AdbTool;
    using ToolsHelper.SysLog;

    /// <summary>
    /// Socket 连接工厂类
    /// </summary>
    public class SocketFactory
    {
        /// <summary>
        /// Android访问IP
        /// </summary>
        private const string localIP = "127.0.0.1";

        /// <summary>
        /// Android 端口
        /// </summary>
        private const int androidPort = 55518;

        /// <summary>
        /// 保存所有连接
        /// </summary>
        static Dictionary<string, List<TcpForwardSocket>> connections = null;

        /// <summary>
        /// 同步锁
        /// </summary>
        private static readonly object syncLock = new Object();

        /// <summary>
        /// 每一项最大连接数
        /// </summary>
        private static readonly int ItemMaxConnectionCount = 4;

        /// <summary>
        /// 保存连接模式信息
        /// </summary>
        Dictionary<string, ConnectModeData> connectModeDict = new Dictionary<string, ConnectModeData>();


        /// <summary>
        /// 声明全局私有的静态实例
        /// </summary>
        private static volatile SocketFactory _instence = null;


        /// <summary>
        /// 定义全局的公共静态方法
        /// </summary>
        /// <returns></returns>
        public static SocketFactory getInstence()
        {
            // Double-checked locking: the outer test skips the lock once the instance exists, and
            // the inner test stops two threads that both saw null from each building a factory.
            // Because _instence is volatile, each reader sees the latest reference.
            if (_instence == null)
            {
                lock (syncLock)
                {
                    if (_instence == null)
                    {
                        _instence = new SocketFactory();
                        // The shared pool is created together with the instance, so every method
                        // that touches connections relies on getInstence having run first.
                        connections = new Dictionary<string, List<TcpForwardSocket>>();
                    }
                }
            }

            return _instence;
        }

        /// <summary>
        /// TCP Forward
        /// </summary>
        /// <returns>整数</returns>
        private int TcpForward(string serialNumber)
        {
            // Takes a free pair of local and phone ports from PortTable; -1 tells the caller that
            // no forward was made.
            PortItem item = PortTable.Instance.GetPortItem();
            if (item == null)
            {
                LogMessager.WriteInfo("TcpForward:get port failed");
                return -1;
            }

            int port = item.CPort;

            ShellCmd cmd = new ShellCmd();

            // The arguments follow adb's forward syntax. For example, serial ABC with CPort 20001
            // and SPort 30001 gives "-s ABC forward tcp:20001 tcp:30001", which makes local port
            // 20001 reach port 30001 on the phone.
            string data = string.Format("-s {0} forward tcp:{1} tcp:{2} ", serialNumber, item.CPort, item.SPort);
            cmd.SyncCmdExcute(data);
            // The command's output is not read here, so whether the forward worked only shows when
            // the socket tries to connect.
            return port;
        }

        /// <summary>
        /// Create a new Socket Connect
        /// </summary>
        /// <param name="port">端口</param>
        /// <returns>创建socket连接</returns>
        private Socket CreateSocketConnect(int port)
        {
            // USB sockets connect to the loopback address, because the forward makes the phone
            // reachable through a local port.
            return CommonCreateSocketConnect(port, localIP);
        }


        /// <summary>
        /// 创建socket 连接
        /// </summary>
        /// <param name="port">端口</param>
        /// <param name="ip">IP地址</param>
        /// <returns>socket </returns>
        private Socket CreateSocketConnect(int port, string ip)
        {
            return CommonCreateSocketConnect(port, ip);
        }

        /// <summary>
        /// 公共创建Socket 方法
        /// </summary>
        /// <param name="port">端口</param>
        /// <param name="ipAddress">IP地址</param>
        /// <returns>socket连接</returns>
        private Socket CommonCreateSocketConnect(int port, string ipAddress)
        {
            // On any failure the partly built socket is disposed and null is returned, so callers
            // only test for null and never see exceptions from connecting.
            Socket client = null;

            IPEndPoint endPoint = null;
            bool exceptionFlag = false;

            try
            {
                client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // A bad address string or an out-of-range port makes these constructors throw; the
                // general catch below turns that into a null result.
                endPoint = new IPEndPoint(IPAddress.Parse(ipAddress), port);
                client.Connect(endPoint);
            }
            catch (SocketException socketException)
            {
                exceptionFlag = true;
                LogMessager.WriteInfo("Create socket exception:" + socketException.Message);
            }
            catch (Exception e)
            {
                exceptionFlag = true;
                LogMessager.WriteInfo("Create socket exception:" + e.Message);
            }
            finally
            {
                // exceptionFlag keeps the finally block from disposing a socket that connected
                // successfully.
                if (client != null && exceptionFlag)
                {
                    try
                    {
                        client.Dispose();
                    }
                    catch (Exception e)
                    {
                        LogMessager.WriteInfo("Socket dispose exception:" + e.Message);
                    }

                    client = null;
                }
            }

            return client;
        }

        /// <summary>
        /// 从缓存的Connections中获取Socket Connect
        /// </summary>
        /// <param name="serialNumber">手机的序列号</param>
        /// <returns>socket</returns>
        private Socket GetConnectionFromAlreadyConnections(string serialNumber)
        {
            // A free pooled socket of this device in its current connect mode is handed out and
            // marked in use; the caller holds syncLock.
            List<TcpForwardSocket> itemValueList;
            // Pool keys are upper-cased, so serial numbers that differ only in case share one pool
            // entry.
            if (!connections.TryGetValue(serialNumber.ToUpper(), out itemValueList) || itemValueList == null)
            {
                return null;
            }
            // connectModeDict is keyed by the serial number exactly as given, not upper-cased; a
            // device with no stored mode is treated as USB.
            ConnectModeEnum connectMode = connectModeDict.ContainsKey(serialNumber) ? connectModeDict[serialNumber].ConnectModeItem : ConnectModeEnum.Usb;
            // Only idle sockets in the device's current mode that still pass CheckSocketIsAllow
            // can be chosen; sockets that fail the check are skipped but stay in the list.
            TcpForwardSocket item = itemValueList.FirstOrDefault(t => !t.IsUsing && t.ConnectModeEnum == connectMode && CheckSocketIsAllow(t.socket));
            if (item == null)
            {
                return null;
            }
            item.IsUsing = true;
            return item.socket;
        }

        /// <summary>
        /// Runs when a caller returns a socket. It finds the pool entry by reference and marks it
        /// idle. If the entry has passed the age limit, or the device holds more than
        /// ItemMaxConnectionCount sockets of one mode, it removes one entry and closes it instead.
        /// A socket that is not in the pool is left alone.
        /// </summary>
        private void UpdateConnections(string serialNumber, Socket socket)
        {
            string serialNumberKey = serialNumber.ToUpper();

            if (connections.ContainsKey(serialNumberKey))
            {
                List<TcpForwardSocket> itemValueList = connections[serialNumberKey];

                if (itemValueList != null)
                {
                    int itemValueListCount = itemValueList.Count;

                    for (int i = 0; i < itemValueListCount; i++)
                    {
                        if (itemValueList[i].socket != null
                            && socket != null
                            && itemValueList[i].socket.Equals(socket)
                            )
                        {
                            // Both counts cover the device's whole list, including sockets still
                            // lent out.
                            int usbCount = itemValueList.Where(t => t.ConnectModeEnum == ConnectModeEnum.Usb).Count();
                            int wifiCount = itemValueList.Where(t => t.ConnectModeEnum == ConnectModeEnum.Wifi).Count();

                            // A tick is 100 ns, so 9,000,000,000 ticks is 900 seconds; an entry
                            // more than 15 minutes old counts as expired.
                            bool isOutTimeMaxTime = (DateTime.Now.Ticks - itemValueList[i].BirthTime) > 9000000000;

                            bool isRemoveItemValue = false;
                            Socket needRemoveSocket = null;

                            //如果已经超时了 或者 连接数大于限制
                            if (isOutTimeMaxTime || usbCount > ItemMaxConnectionCount || wifiCount > ItemMaxConnectionCount)
                            {
                                //如果只有一个连接并且连接数大于最大链接。
                                if (itemValueListCount == 1)
                                {
                                    //直接移除
                                    isRemoveItemValue = true;
                                    // When this is the device's only entry, the whole key is
                                    // dropped, so no empty list is left behind.
                                    needRemoveSocket = socket;
                                    connections.Remove(serialNumberKey);
                                }
                                else
                                {
                                    //只有超时才进入
                                    if (isOutTimeMaxTime)
                                    {
                                        // An expired returned socket is removed at its own index i
                                        // and closed below.
                                        isRemoveItemValue = true;
                                        needRemoveSocket = socket;
                                        itemValueList.RemoveAt(i);
                                    }
                                    else
                                    {
                                        //获取当前项
                                        TcpForwardSocket currentSocket = itemValueList[i];
                                        //连接模式
                                        ConnectModeEnum currentConnMode = currentSocket.ConnectModeEnum;
                                        //如果超内嵌最大值
                                        if (usbCount > ItemMaxConnectionCount)
                                        {
                                            currentConnMode = currentSocket.ConnectModeEnum;
                                        }
                                        else if (wifiCount > ItemMaxConnectionCount)
                                        {
                                            currentConnMode = currentSocket.ConnectModeEnum;
                                        }

                                        // removeFlag records whether the search below removed an
                                        // idle entry; otherwise the returned socket itself goes.
                                        bool removeFlag = false;
                                        //如果当前项的连接模式与当前项保存的一致，要删除当前项
                                        for (int j = 0; j < itemValueList.Count; j++)
                                        {
                                            //查找
                                            if (currentSocket.ConnectModeEnum == currentConnMode && !currentSocket.IsUsing)
                                            {
                                                // The socket is read before RemoveAt(j) shifts
                                                // the next entry into index j.
                                                needRemoveSocket = itemValueList[j].socket;
                                                itemValueList.RemoveAt(j);
                                                removeFlag = true;
                                                isRemoveItemValue = true;
                                                break;
                                            }
                                        }

                                        // Each over-limit return that has not expired removes
                                        // exactly one entry: either the idle entry found above or
                                        // the returned socket. For example, five USB entries drop
                                        // to four.
                                        if (!removeFlag)
                                        {
                                            isRemoveItemValue = true;
                                            needRemoveSocket = socket;
                                            itemValueList.RemoveAt(i);
                                        }
                                    }

                                    // A list emptied by these removals takes its key out of the
                                    // pool.
                                    if (itemValueList.Count == 0)
                                    {
                                        connections.Remove(serialNumberKey);
                                    }
                                }
                            }
                            else
                            {
                                // The socket is within the age and count limits, so it goes back
                                // to the pool as idle for the next GetSocket of this device.
                                itemValueList[i].IsUsing = false;
                            }

                            // A socket removed in the branches above is closed, and its port and
                            // forward released.
                            if (isRemoveItemValue && needRemoveSocket != null)
                            {
                                CloseInternalDisposeSocket(needRemoveSocket, serialNumber);
                            }

                            // The list may just have been changed, so the loop must stop here.
                            // Continuing would read from the shortened list with the old
                            // count.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 添加到 Dictionary
        /// </summary>
        /// <param name="serialNumber">手机序列号</param>
        /// <param name="socket">socket连接</param>
        /// <param name="connectModeEnum">连接模式</param>
        private void InsertToConnections(string serialNumber, Socket socket, ConnectModeEnum connectModeEnum)
        {
            // New entries start with IsUsing set, so the socket just handed to the caller cannot
            // be lent out twice. BirthTime starts the 15-minute age that UpdateConnections checks.
            TcpForwardSocket tmpForwardSocket = new TcpForwardSocket()
            {
                SerialNumber = serialNumber,
                IsNormal = true,
                BirthTime = System.DateTime.Now.Ticks,
                socket = socket,
                IsUsing = true,
                ConnectModeEnum = connectModeEnum
            };

            string serialNumberKey = serialNumber.ToUpper();
            if (connections.ContainsKey(serialNumberKey))
            {
                // A key that maps to null gets a fresh list before the add.
                if (connections[serialNumberKey] == null)
                {
                    connections[serialNumberKey] = new List<TcpForwardSocket>();
                }

                connections[serialNumberKey].Add(tmpForwardSocket);
            }
            else
            {
                connections.Add(serialNumberKey, new List<TcpForwardSocket>()
                {
                    tmpForwardSocket
                });
            }
        }

        /// <summary>
        /// 根据手机序列号获取Socket对象
        /// </summary>
        /// <param name="serialNumber">手机序列号</param>
        /// <returns>Socket</returns>
        public Socket GetSocket(string serialNumber)
        {
            // A null or empty serial number gives null without touching the pool.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            // A device with a stored mode follows it; otherwise the USB path is used.
            if (connectModeDict.ContainsKey(serialNumber))
            {
                ConnectModeData connectMode = connectModeDict[serialNumber];
                return CommonGetSocketMethod(serialNumber, connectMode);
            }

            return CreateUsbSocket(serialNumber);
        }

        /// <summary>
        /// 获取socket对象
        /// </summary>
        /// <param name="serialNumber">设备唯一标识符</param>
        /// <param name="connectMode">连接模式</param>
        /// <returns>Socket</returns>
        public Socket GetSocket(string serialNumber, ConnectModeData connectMode)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            // The mode passed in applies only to this call and is not stored in connectModeDict.
            return CommonGetSocketMethod(serialNumber, connectMode);
        }

        #region CommonGetSocketMethod
        /// <summary>
        /// 创建socket 连接
        /// </summary>
        /// <param name="serialNumber">设备唯一标识符</param>
        /// <param name="connectMode">连接模式</param>
        /// <returns>Socket</returns>
        private Socket CommonGetSocketMethod(string serialNumber, ConnectModeData connectMode)
        {
            if (connectMode == null || string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            if (connectMode.ConnectModeItem == ConnectModeEnum.Usb)
            {
                return CreateUsbSocket(serialNumber);
            }
            else if (connectMode.ConnectModeItem == ConnectModeEnum.Wifi)
            {
                return CreateWifiSocket(serialNumber, connectMode.IPEndPoint);
            }

            // A mode value other than Usb or Wifi gives null.
            return null;
        }
        #endregion

        /// <summary>
        /// 通过WiFi创建一个新的Socket
        /// </summary>
        /// <param name="serialNumber">手机的序列号</param>
        /// <param name="ipAddress">IP地址</param>
        /// <returns>Socket</returns>
        private Socket CreateWifiSocket(string serialNumber, string ipAddress)
        {
            Socket client = null;
            lock (syncLock)
            {
                // A pooled WiFi socket found here is drained and closed, and a fresh connection is
                // made below whether or not one was found.
                client = GetConnectionFromAlreadyConnections(serialNumber);
                if (null != client)
                {
                    LogMessager.WriteInfo("Get from aready connections, Point:" + client.RemoteEndPoint.ToString());
                    if (client.Available > 0)
                    {
                        // Available is the number of unread bytes, so one Receive of that size
                        // empties the receive buffer.
                        byte[] unreadData = new byte[client.Available];
                        client.Receive(unreadData);
                    }

                    if (client != null)
                    {
                        client.Close();
                        client = null;
                    }
                }



                // The phone is tried on 55518 first and, if that connect fails, on 55519.
                client = CreateSocketConnect(androidPort, ipAddress);
                if (client == null)
                {
                    int port = androidPort + 1;

                    client = CreateSocketConnect(port, ipAddress);
                }

                if (client != null && client.Connected)
                {
                    if (CheckSocketIsAllow(client))
                    {
                        InsertToConnections(serialNumber, client, ConnectModeEnum.Wifi);
                        return client;
                    }

                    // A connected socket that fails the check is closed and null is returned, so
                    // it never enters the pool.
                    client.Close();
                    return null;
                }
            }

            // Reached only when no connected socket was made, so client is normally null here.
            return client;

        }

        /// <summary>
        /// 检查socket连接是否可以用
        /// </summary>
        /// <param name="socket">socket连接</param>
        /// <returns>是否可以用</returns>
        private bool CheckSocketIsAllow(Socket socket)
        {
            // Usable while connected and not closed by the phone: a closed socket polls readable
            // with nothing to read.
            try
            {
                return socket != null && socket.Connected && !(socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (Exception)
            {
                // Poll and Available throw on a disposed socket; that counts as unusable.
                return false;
            }
        }

        /// <summary>
        /// 通过ADB创建一个与手机通信的Socket对象
        /// </summary>
        /// <param name="serialNumber">手机的序列号</param>
        /// <returns>Socket规划</returns>
        private Socket CreateUsbSocket(string serialNumber)
        {
            Socket client = null;
            lock (syncLock)
            {
                // A pooled socket is reused only after stale unread bytes are thrown away, so the
                // caller's next read starts with fresh data.
                client = GetConnectionFromAlreadyConnections(serialNumber);
                if (null != client)
                {
                    if (client.Available > 0)
                    {
                        byte[] unreadData = new byte[client.Available];
                        client.Receive(unreadData);
                    }

                    // A pooled socket that fails the check after draining is not returned; the
                    // code goes on to build a new connection.
                    if (CheckSocketIsAllow(client))
                    {
                        return client;
                    }
                }

                // First attempt: forward a new local port to the phone and connect through it.
                int port = TcpForward(serialNumber);
                if (port != -1)
                {
                    client = CreateSocketConnect(port);
                }

                // Recovery path: free the port, restart the adb server and then forward again with
                // a new port.
                if (client == null)
                {
                    LogMessager.WriteInfo("Create socket failed.");
                    PortTable.Instance.Release(port);

                    //杀掉 ADB 进程
                    KillADBResetForward();

                    port = TcpForward(serialNumber);
                    // The second forward is not checked for -1. A port of -1 makes the IPEndPoint
                    // constructor throw, which CommonCreateSocketConnect catches, so client stays
                    // null.
                    client = CreateSocketConnect(port);
                }

                // A socket is pooled only after it connects and passes CheckSocketIsAllow.
                // Otherwise null is returned, and the connected socket is closed with its port and
                // forward released.
                if (client != null && client.Connected)
                {
                    if (CheckSocketIsAllow(client))
                    {
                        InsertToConnections(serialNumber, client, ConnectModeEnum.Usb);
                        return client;

                    }

                    LogMessager.WriteInfo("New Create socket can't be used");
                    CloseInternalDisposeSocket(client, serialNumber);
                    return null;
                }
            }

            //总是纪录日志
            LogMessager.WriteInfo("-----------create socket end---------");
            // Reached only when no connected socket came out of either attempt, so null is
            // returned.
            return client;
        }

        /// <summary>
        /// kill adb progress
        /// </summary>
        private void KillADBResetForward()
        {
            // Ends the adb process and starts the server again before the second forward attempt
            // in CreateUsbSocket.
            AdbHelper.KillAdbProcess();
            AdbHelper.StartAdbServer(null);
        }

        /// <summary>
        /// 关闭socket
        /// </summary>
        /// <param name="client">socket 连接</param>
        /// <param name="serialNumber">设备唯一标识符</param>
        private void CloseInternalDisposeSocket(Socket client, string serialNumber)
        {
            if (client != null)
            {
                EndPoint endPoint = null;
                // The remote endpoint is read only while the socket is connected; a dropped socket
                // skips the port release and forward removal and is only disposed.
                if (client.Connected)
                {
                    endPoint = client.RemoteEndPoint;
                }

                if (endPoint != null)
                {
                    string epInfo = endPoint.ToString();
                    if (!string.IsNullOrEmpty(epInfo))
                    {
                        string[] epArray = epInfo.Split(':');
                        if (epArray.Length > 1)
                        {
                            int port = 0;
                            // Text that does not parse leaves port at 0, and that value still goes
                            // to Release and to the remove command.
                            int.TryParse(epArray[1], out port);
                            PortTable.Instance.Release(port);

                            ShellCmd cmd = new ShellCmd();
                            string data = string.Format("-s {0} forward --remove tcp:{1} ", serialNumber, port);
                            cmd.SyncCmdExcute(data);
                        }
                    }
                }

                // Close runs only on a connected socket, but Dispose runs in every case.
                if (client.Connected)
                {
                    client.Close();
                }

                client.Dispose();
            }
            else
            {
                LogMessager.WriteInfo("Client is null.");
            }
        }

        /// <summary>
        /// 关闭资源
        /// </summary>
        /// <param name="client">socket</param>
        /// <param name="serialNumber">设备唯一标识符</param>
        public void CloseDisposeSocket(Socket client, string serialNumber)
        {
            // Returning a socket goes through UpdateConnections under the pool lock, which either
            // frees its entry for reuse or removes it and closes it.
            lock (syncLock)
            {
                //放入池中，同时执行update连接操作
                //遍历连接池，移除已经关闭的连接
                UpdateConnections(serialNumber, client);
            }
        }

        /// <summary>
        /// 当USB设备断开时清理资源
        /// </summary>
        /// <param name="serialNumber">手机序列号</param>
        public void CloseSocketWhenDeviceDisconnect(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }

            // Pool keys are upper-cased, but the mode lookup below uses the serial number as
            // given.
            string serialNumberKey = serialNumber.ToUpper();
            lock (syncLock)
            {
                //移除对应的关闭
                //放入池中，同时执行update连接操作
                //遍历连接池，移除已经关闭的连接

                if (connections.ContainsKey(serialNumberKey))
                {
                    List<TcpForwardSocket> itemValue = connections[serialNumberKey];
                    // Sockets are closed only when the device's stored mode is USB; a device with
                    // no stored mode, or in WiFi mode, keeps its whole pool.
                    if (connectModeDict.ContainsKey(serialNumber) && ConnectModeEnum.Usb == connectModeDict[serialNumber].ConnectModeItem)
                    {
                        for (int i = 0; i < itemValue.Count; i++)
                        {
                            TcpForwardSocket t = itemValue[i];
                            if (ConnectModeEnum.Usb == t.ConnectModeEnum)
                            {
                                CloseInternalDisposeSocket(t.socket, t.SerialNumber);
                                itemValue.RemoveAt(i);
                                // Stepping i back after RemoveAt makes the entry that moved into
                                // slot i the next one checked.
                                i--;
                            }
                        }
                    }
                }
            }
        }

        #region Connect mode
        /// <summary>
        /// 设置连接模式
        /// </summary>
        /// <param name="serialNumber">设备唯一标识</param>
        /// <param name="connectMode">连接模式</param>
        /// <param name="ipAddress">如果是wifi,需要传入IP地址</param>
        public void SetConnectMode(string serialNumber, ConnectModeEnum connectMode, string ipAddress = null)
        {
            // Entries are keyed by the exact serial number string. A null or empty ipAddress
            // leaves any stored address as it is, so switching to USB and back to WiFi keeps the
            // earlier IP.
            if (!connectModeDict.ContainsKey(serialNumber))
            {
                ConnectModeData connData = new ConnectModeData();

                if (!string.IsNullOrEmpty(ipAddress))
                {
                    connData.IPEndPoint = ipAddress;
                }
                connData.ConnectModeItem = connectMode;

                connectModeDict.Add(serialNumber, connData);
            }
            else
            {
                ConnectModeData connData = connectModeDict[serialNumber];
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    connData.IPEndPoint = ipAddress;
                }
                connData.ConnectModeItem = connectMode;
            }
        }
        #endregion


        /// <summary>
        /// 移除设备项，当执行disconnect 操作时 调用
        /// </summary>
        /// <param name="serialNumber">设备唯一标识</param>
        public void RemoveConnectModeData(string serialNumber)
        {
            // Only the stored mode is removed; pooled sockets of the device are not touched, and
            // later calls fall back to USB.
            if (connectModeDict.ContainsKey(serialNumber))
            {
                connectModeDict.Remove(serialNumber);
            }
        }

        #region Http Socket
        /// <summary>
        /// 获取http sock
        /// </summary>
        /// <param name="serialNumber">手机序列号</param>
        /// <returns>httep socket链接</returns>
        public int GetHttpSocket(string serialNumber)
        {
            // Returns the local port forwarded to phone port 8099, not a socket; -1 means no port
            // was free.
            return TcpForward(serialNumber, 8099);
        }

        /// <summary>
        /// 通过Web Socket 通讯
        /// </summary>
        /// <param name="serialNumber">手机序列号</param>
        /// <returns>Socket</returns>
        public int GetWebSocket(string serialNumber)
        {
            // Like GetHttpSocket, but for phone port 8899; the result is a local port number or
            // -1.
            return TcpForward(serialNumber, 8899);
        }

        /// <summary>
        /// TCP Forward
        /// </summary>
        /// <param name="serialNumber">设备唯一标识符</param>
        /// <param name="sport">手机端口号</param>
        /// <returns>整数</returns>
        private int TcpForward(string serialNumber, int sport)
        {
            // Works like the one-argument TcpForward but uses a fixed phone port instead of the
            // pair's SPort. The port it returns is not recorded in the connections pool.
            PortItem item = PortTable.Instance.GetPortItem();

            if (item == null)
            {
                LogMessager.WriteInfo("TcpForward:get port failed");
                return -1;
            }

            int port = item.CPort;
            ShellCmd cmd = new ShellCmd();
            string data = string.Format("-s {0} forward tcp:{1} tcp:{2} ", serialNumber, port, sport);
            cmd.SyncCmdExcute(data);

            return port;
        }
        #endregion


    }
}
