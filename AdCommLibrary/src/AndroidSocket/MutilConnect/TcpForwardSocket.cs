/*
 * Holds one pooled socket together with the device serial, its connect mode, whether a caller
 * currently has it and its creation time in ticks; SocketFactory reads and changes these fields
 * under its lock.
 */
namespace AdCommLibrary.AndroidSocket.MutilConnect
{
    using System.Net.Sockets;


    public class TcpForwardSocket
    {
        /// <summary>
        /// True while the socket is lent out; GetConnectionFromAlreadyConnections skips such
        /// entries, and UpdateConnections sets the flag back to false on return.
        /// </summary>
        private bool _isUsing;
        private ConnectModeEnum _connectModeEnum;

        /// <summary>
        /// 设备唯一标识
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Socket 连接
        /// </summary>
        public Socket socket { get; set; }

        /// <summary>
        /// 是否使用中
        /// </summary>
        public bool IsUsing
        {
            get { return _isUsing; }
            set { _isUsing = value; }
        }

        /// <summary>
        /// 出生时间
        /// </summary>
        public long BirthTime { get; set; }


        private bool _isNormal = true;

        /// <summary>
        /// 是否正常连接，如果连接数不够关闭
        /// </summary>
        public bool IsNormal
        {
            get { return _isNormal; }
            set { _isNormal = value; }
        }

        /// <summary>
        /// 连接模式
        /// </summary>
        public ConnectModeEnum ConnectModeEnum
        {
            get { return _connectModeEnum; }
            set { _connectModeEnum = value; }
        }
    }
}
