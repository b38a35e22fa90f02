// Stand-in for the companion app on the phone (and for the Wi-Fi pairing server), bound to
// loopback: it serves the phone app's HTTP service, its WebSocket, /adbconnect and the pairing
// server's routes, and keeps what it is given in memory and in its storage folder.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using QRCoder;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace PhoneApp
{
    public class Program
    {
        // The codes the WebSocket carries (the phone app's side of AdWifiConnStatusCode).
        const string KeepConnect = "102";
        const string Disconnect = "103";

        static string Host = "127.0.0.1";
        static int HttpPort = 8099;
        static int WebSocketPort = 8899;
        static int SocketPort = 55518;
        static string Storage = Path.Combine(Path.GetTempPath(), "phoneapp-storage");
        static string DeviceName = "Pixel Stand-in";
        static string ServiceId = "phoneapp-" + Environment.MachineName;

        public static void Main(string[] args)
        {
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--host": Host = args[i + 1]; break;
                    case "--http-port": HttpPort = int.Parse(args[i + 1]); break;
                    case "--ws-port": WebSocketPort = int.Parse(args[i + 1]); break;
                    case "--socket-port": SocketPort = int.Parse(args[i + 1]); break;
                    case "--storage": Storage = args[i + 1]; break;
                    case "--name": DeviceName = args[i + 1]; break;
                    case "--service-id": ServiceId = args[i + 1]; break;
                }
            }
            Directory.CreateDirectory(Storage);

            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(string.Format("http://{0}:{1}", Host, HttpPort), string.Format("http://{0}:{1}", Host, WebSocketPort));
            WebApplication app = builder.Build();
            app.UseWebSockets();

            app.MapGet("/device/info", () => Json(new JsonObject
            {
                ["androidVersion"] = "14",
                ["deviceBrand"] = "Stand-in",
                ["deviceModel"] = "PhoneApp",
                ["deviceName"] = DeviceName,
                ["screenSize"] = "1080x2400",
                ["storageDataList"] = new JsonArray(StorageInfo()),
            }));
            app.MapGet("/adbconnect", () => Json(Address(Guid.NewGuid().ToString("N"))));
            app.Map("/websocket", ServeWebSocket);
            Pairing.Map(app);
            Data.Map(app, Storage);

            ServeSocket();
            Console.WriteLine("PhoneApp {0} on {1}:{2} (WebSocket {3}, socket {4}), storage {5}", DeviceName, Host, HttpPort, WebSocketPort, SocketPort, Storage);
            app.Run();
        }

        /// <summary>
        /// Where this phone app is reached, as the pairing server and /adbconnect give it.
        /// </summary>
        internal static JsonObject Address(string token)
        {
            return new JsonObject
            {
                ["token"] = token,
                ["ip"] = Host + ":" + HttpPort,
                ["socketIp"] = Host + ":" + WebSocketPort,
                ["serviceId"] = ServiceId,
                ["deviceName"] = DeviceName,
            };
        }

        internal static IResult Json(JsonNode node)
        {
            return Results.Text(node.ToJsonString(), "application/json", Encoding.UTF8);
        }

        static JsonObject StorageInfo()
        {
            DriveInfo drive = new DriveInfo(Path.GetFullPath(Storage));
            return new JsonObject { ["path"] = "/storage/emulated/0", ["totalSize"] = drive.TotalSize, ["availableSize"] = drive.AvailableFreeSpace };
        }

        /// <summary>
        /// The raw socket service: it answers each connection with what it receives.
        /// </summary>
        static void ServeSocket()
        {
            TcpListener listener = new TcpListener(IPAddress.Parse(Host), SocketPort);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(async () =>
                    {
                        using (client)
                        {
                            try { await client.GetStream().CopyToAsync(client.GetStream()); }
                            catch (IOException) { }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Answers a handshake with the code it received, echoes KEEPCONNECT, and answers
        /// DISCONNECT with DISCONNECT before closing.
        /// </summary>
        static async Task ServeWebSocket(HttpContext context)
        {
            if (!context.WebSockets.IsWebSocketRequest)
            {
                context.Response.StatusCode = 400;
                return;
            }
            using (WebSocket socket = await context.WebSockets.AcceptWebSocketAsync())
            {
                byte[] buffer = new byte[1024];
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result;
                    try { result = await socket.ReceiveAsync(buffer, CancellationToken.None); }
                    catch (WebSocketException) { return; }
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        return;
                    }
                    string message = Encoding.UTF8.GetString(buffer, 0, result.Count);
                    Console.WriteLine("WebSocket received {0}", message);
                    await socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None);
                    if (message == Disconnect)
                    {
                        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The pairing server: issues a token with its QR code, tells a poller the phone's address
    /// once the phone has scanned that token, and lets the phone scan the code now shown.
    /// </summary>
    static class Pairing
    {
        static readonly ConcurrentDictionary<string, bool> Scanned = new ConcurrentDictionary<string, bool>();
        static string Shown;

        public static void Map(WebApplication app)
        {
            app.MapGet("/pair/qrcode", () =>
            {
                string token = Guid.NewGuid().ToString("N");
                Scanned[token] = false;
                Shown = token;
                byte[] png = new PngByteQRCode(new QRCodeGenerator().CreateQrCode(token, QRCodeGenerator.ECCLevel.Q)).GetGraphic(4);
                return Program.Json(new JsonObject { ["QR_Coder"] = new JsonArray(png.Select(b => (JsonNode)(int)b).ToArray()), ["Token"] = token });
            });
            app.MapPost("/pair/scan", () =>
            {
                string token = Shown;
                if (token == null)
                {
                    return Results.NotFound();
                }
                Scanned[token] = true;
                return Program.Json(new JsonObject { ["token"] = token });
            });
            app.MapGet("/pair/{token}", (string token) =>
            {
                bool scanned;
                if (!Scanned.TryGetValue(token, out scanned))
                {
                    return Results.NotFound();
                }
                return Program.Json(scanned ? Program.Address(token) : new JsonObject { ["token"] = token });
            });
        }
    }
}
