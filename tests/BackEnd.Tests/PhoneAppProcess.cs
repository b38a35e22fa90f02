using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using HttpLib;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs the PhoneApp stand-in on free loopback ports with its own storage folder; its output
    /// goes to a log file in that folder. Dispose ends it.
    /// </summary>
    public sealed class PhoneAppProcess : IDisposable
    {
        private readonly Process _process;

        public PhoneAppProcess(string name, string serviceId)
        {
            HttpPort = TestHttpServer.FreePort();
            WebSocketPort = TestHttpServer.FreePort();
            Storage = Path.Combine(Path.GetTempPath(), "phoneapp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Storage);
            // Takes the most recently written PhoneApp.dll under any folder in bin, so the latest
            // build is used whichever configuration produced it. First throws if none has been
            // built.
            string dll = Directory.GetFiles(Path.Combine(RepoRoot, "stubs", "PhoneApp", "bin"), "PhoneApp.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            // The socket port is a further free port passed as argument {5} and is not stored.
            string args = string.Format("--http-port {0} --ws-port {1} --socket-port {5} --storage '{2}' --name '{3}' --service-id '{4}'", HttpPort, WebSocketPort, Storage, name, serviceId, TestHttpServer.FreePort());
            // exec lets dotnet replace the shell, so _process is the app itself. Standard input
            // comes from /dev/null.
            _process = Process.Start(new ProcessStartInfo("/bin/sh", new[] { "-c", string.Format("exec dotnet '{0}' {1} > '{2}/phoneapp.log' 2>&1 < /dev/null", dll, args, Storage) }));
            // Up to 100 tries, each with a 1 s timeout and a 200 ms pause, while the answer is
            // still "001". The constructor returns even if the app never answers.
            for (int i = 0; i < 100 && new HttpReqNetClientExtend().RequestHttpData("http://" + Address + "/device/info", 1000) == "001"; i++)
            {
                Thread.Sleep(200);
            }
        }

        public int HttpPort { get; private set; }
        public int WebSocketPort { get; private set; }
        public string Storage { get; private set; }
        public string Address { get { return "127.0.0.1:" + HttpPort; } }
        /// <summary>
        /// The {0} is for string.Format with a token, matching the /pair/{token} route.
        /// </summary>
        public string PairingUrl { get { return "http://" + Address + "/pair/{0}"; } }

        public static string RepoRoot
        {
            get
            {
                string dir = AppContext.BaseDirectory;
                // Walks up from the test binaries until it finds a folder holding BackEnd.sln. If
                // none is found, dir eventually becomes null and Path.Combine throws.
                while (!File.Exists(Path.Combine(dir, "BackEnd.sln")))
                {
                    dir = Path.GetDirectoryName(dir);
                }
                return dir;
            }
        }

        /// <summary>
        /// The phone scans the QR code the pairing server shows now.
        /// </summary>
        public void ScanShownCode()
        {
            new HttpReqNetClientExtend().RequestHttpData("http://" + Address + "/pair/scan", 5000, "POST");
        }

        public void Dispose()
        {
            // Waiting for exit before the delete lets the log file close first.
            _process.Kill(true);
            _process.WaitForExit();
            Directory.Delete(Storage, true);
        }
    }
}
