using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Runs the built UpdateHelper as a process, with the 7z.exe stand-in beside it, against a
    /// package served by a listener in the test.
    /// </summary>
    public class UpdateHelperTests : IDisposable
    {
        private readonly string _work = Path.Combine(Path.GetTempPath(), "backend-update-" + Guid.NewGuid().ToString("N"));
        private readonly string _appFolder;
        private readonly string _logFolder;

        public UpdateHelperTests()
        {
            _appFolder = Path.Combine(_work, "App Folder");
            _logFolder = Path.Combine(_work, "logs");
            Directory.CreateDirectory(_appFolder);
            File.WriteAllText(Path.Combine(_appFolder, "old.txt"), "old");
        }

        /// <summary>
        /// A 7z package holding UpdTestApp.exe (a script that leaves a mark when started) and a
        /// folder with two files.
        /// </summary>
        private byte[] Package()
        {
            string source = Path.Combine(_work, "package");
            Directory.CreateDirectory(Path.Combine(source, "data"));
            File.WriteAllText(Path.Combine(source, "data", "one.txt"), "first");
            File.WriteAllText(Path.Combine(source, "data", "two.txt"), "second");
            string app = Path.Combine(source, "UpdTestApp.exe");
            File.WriteAllText(app, "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
            File.SetUnixFileMode(app, (UnixFileMode)0x1ED);
            string package = Path.Combine(_work, "update.7z");
            Process.Start(new ProcessStartInfo("7z", new[] { "a", package, "./*" }) { WorkingDirectory = source, RedirectStandardOutput = true }).WaitForExit();
            return File.ReadAllBytes(package);
        }

        /// <summary>
        /// Writes the config, runs UpdateHelper, types the answer and gives its output.
        /// </summary>
        private string Run(string url, string answer)
        {
            string name = "update-" + Guid.NewGuid().ToString("N");
            string setup = Path.Combine(Path.GetTempPath(), "calriVio", "Setup");
            Directory.CreateDirectory(setup);
            File.WriteAllText(Path.Combine(setup, name), string.Join(";", url, _appFolder.Replace(" ", "_"), "UpdTestApp.exe", _logFolder) + "\n");
            string dll = Directory.GetFiles(Path.Combine(PhoneAppProcess.RepoRoot, "004_UpdateHelper", "bin"), "UpdateHelper.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            File.Copy(Path.Combine(PhoneAppProcess.RepoRoot, "stubs", "7z.exe"), Path.Combine(Path.GetDirectoryName(dll), "7z.exe"), true);

            using (Process process = Process.Start(new ProcessStartInfo("dotnet", new[] { dll, name }) { RedirectStandardInput = true, RedirectStandardOutput = true }))
            {
                process.StandardInput.WriteLine(answer);
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                Assert.False(File.Exists(Path.Combine(setup, name)));
                return output;
            }
        }

        [Fact]
        public void UpdatesTheAppFolderAndRestartsTheApp()
        {
            byte[] package = Package();
            using (TestHttpServer server = new TestHttpServer(c => { c.Response.ContentLength64 = package.Length; c.Response.OutputStream.Write(package, 0, package.Length); }))
            {
                string output = Run("http://" + server.Address + "/update.7z", "true");

                Assert.Contains("DwonloadProgress:100", output);
                Assert.Contains("DwonloadComplete:True", output);
                Assert.Contains("InstallStart:", output);
            }
            Assert.Equal("first", File.ReadAllText(Path.Combine(_appFolder, "data", "one.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(_appFolder, "data", "two.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_appFolder, "old.txt")));
            Assert.Equal("000", File.ReadAllText(Path.Combine(_appFolder, "setup.ini")).Trim());
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(_appFolder, "started")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(Path.Combine(_appFolder, "started")));
            Assert.Contains("Dwonload Complete: True", File.ReadAllText(Directory.GetFiles(_logFolder).Single()));
        }

        [Fact]
        public void AnswerOtherThanTrueLeavesTheAppFolderUntouched()
        {
            byte[] package = Package();
            using (TestHttpServer server = new TestHttpServer(c => { c.Response.ContentLength64 = package.Length; c.Response.OutputStream.Write(package, 0, package.Length); }))
            {
                Assert.Contains("DwonloadComplete:True", Run("http://" + server.Address + "/update.7z", "false"));
            }
            Assert.Equal(new[] { "old.txt" }, Directory.GetFileSystemEntries(_appFolder).Select(Path.GetFileName));
        }

        [Fact]
        public void FailedDownloadIsReported()
        {
            string output = Run(string.Format("http://127.0.0.1:{0}/update.7z", TestHttpServer.FreePort()), "true");

            Assert.Contains("DwonloadError:", output);
            Assert.DoesNotContain("DwonloadComplete", output);
            Assert.Equal(new[] { "old.txt" }, Directory.GetFileSystemEntries(_appFolder).Select(Path.GetFileName));
        }

        public void Dispose()
        {
            Directory.Delete(_work, true);
        }
    }
}
