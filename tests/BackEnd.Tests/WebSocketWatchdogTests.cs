/*
 * Plays a WebSocket peer on a local HttpListener that echoes the first message and then stays
 * silent but open. The test checks that AdWebSocketClient reports success at start, nothing for
 * the next ten seconds, and DISCONNECT within the following fifteen.
 */
using CommonModelLibrary.Model;
using HttpLib.WebSocketManager;
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    public class WebSocketWatchdogTests
    {
        [Fact]
        public void SilentPeerAfterHandshakeIsReportedDisconnected()
        {
            int port = TestHttpServer.FreePort();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
                listener.Start();
                // The peer answers the handshake with the code it got, then says nothing more.
                listener.GetContextAsync().ContinueWith(async t =>
                {
                    // A null subprotocol accepts the upgrade without negotiating one.
                    WebSocket socket = (await t.Result.AcceptWebSocketAsync(null)).WebSocket;
                    byte[] buffer = new byte[64];
                    WebSocketReceiveResult handshake = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    // Only handshake.Count bytes are echoed, so the peer returns exactly what it
                    // received and not the rest of the 64-byte buffer.
                    await socket.SendAsync(new ArraySegment<byte>(buffer, 0, handshake.Count), WebSocketMessageType.Text, true, CancellationToken.None);
                    // The peer keeps reading until a close frame, holding the connection open
                    // while sending nothing.
                    while ((await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close) { }
                });
                BlockingCollection<AdWifiConnStatusCode> reports = new BlockingCollection<AdWifiConnStatusCode>();
                // This address is not the listener's. The client connects to the address passed as
                // its first argument.
                ARDeviceInfo device = new ARDeviceInfo() { DeviceName = "silent", ConnectType = DeviceConnectEnum.WIFI, IPAddressPort = "127.0.0.1:1" };
                AdWebSocketClient client = new AdWebSocketClient("127.0.0.1:" + port, device, (d, code, type) => reports.Add(code), DeviceConnectEnum.WIFI);

                Assert.True(client.Start());

                AdWifiConnStatusCode report;
                Assert.True(reports.TryTake(out report, 5000));
                Assert.Equal(AdWifiConnStatusCode.WIFISUCCESS, report);
                // The first window must stay silent, so disconnect is not reported within ten
                // seconds of the success report.
                Assert.False(reports.TryTake(out report, 10000));
                // A DISCONNECT then arrives within the next fifteen seconds, roughly 10 to 25
                // seconds after success.
                Assert.True(reports.TryTake(out report, 15000));
                Assert.Equal(AdWifiConnStatusCode.DISCONNECT, report);
            }
        }
    }
}
