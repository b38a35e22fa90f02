/*
 * Drives the built UpdateHelper end to end. Each test makes a real 7z package and serves it from a
 * TestHttpServer, then writes a one-line config naming the download URL, app folder, program and
 * log folder. It runs the helper under dotnet and answers its prompt on standard input. The
 * asserts then read the helper's output and the app folder, which starts with only old.txt. Fake
 * running copies of the app are sleep processes under borrowed names, killed in Dispose along with
 * the whole work folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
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
        /// <summary>
        /// Each test gets a fresh folder, because xUnit builds a new instance for every test; the
        /// space in "App Folder" is written to the config as an underscore.
        /// </summary>
        private readonly string _work = Path.Combine(Path.GetTempPath(), "backend-update-" + Guid.NewGuid().ToString("N"));
        private readonly string _appFolder;
        private readonly string _logFolder;
        private readonly List<Process> _running = new List<Process>();

        public UpdateHelperTests()
        {
            _appFolder = Path.Combine(_work, "App Folder");
            _logFolder = Path.Combine(_work, "logs");
            Directory.CreateDirectory(_appFolder);
            File.WriteAllText(Path.Combine(_appFolder, "old.txt"), "old");
        }

        /// <summary>
        /// A 7z package holding UpdTestApp.exe (a script that leaves a mark when started) and a
        /// folder with two files; switches go to 7z's add command.
        /// </summary>
        private byte[] Package(params string[] switches)
        {
            string source = Path.Combine(_work, "package");
            Directory.CreateDirectory(Path.Combine(source, "data"));
            File.WriteAllText(Path.Combine(source, "data", "one.txt"), "first");
            File.WriteAllText(Path.Combine(source, "data", "two.txt"), "second");
            string app = Path.Combine(source, "UpdTestApp.exe");
            // The package's program is a shell script that, when started, creates a file named
            // started beside itself, which the update test polls for.
            File.WriteAllText(app, "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
            File.SetUnixFileMode(app, (UnixFileMode)0x1ED);
            string package = Path.Combine(_work, "update.7z");
            // 7z a packs everything in source, with any extra switches, into update.7z under
            // _work; the call waits for 7z to finish.
            Process.Start(new ProcessStartInfo("7z", new[] { "a", package, "./*" }.Concat(switches)) { WorkingDirectory = source, RedirectStandardOutput = true }).WaitForExit();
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
            // The config fields are joined by semicolons and end with a newline: url;app
            // folder;program;log folder. For example, App Folder is written as App_Folder.
            File.WriteAllText(Path.Combine(setup, name), string.Join(";", url, _appFolder.Replace(" ", "_"), "UpdTestApp.exe", _logFolder) + "\n");
            string dll = Directory.GetFiles(Path.Combine(PhoneAppProcess.RepoRoot, "UpdateHelper", "bin"), "UpdateHelper.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            File.Copy(Path.Combine(PhoneAppProcess.RepoRoot, "stubs", "7z.exe"), Path.Combine(Path.GetDirectoryName(dll), "7z.exe"), true);

            using (Process process = Process.Start(new ProcessStartInfo("dotnet", new[] { dll, name }) { RedirectStandardInput = true, RedirectStandardOutput = true }))
            {
                // The answer is written before the output is read to the end: "true" goes on to
                // install, and any other answer stops after the download.
                process.StandardInput.WriteLine(answer);
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                // The helper is expected to have deleted its config file by the time it exits.
                Assert.False(File.Exists(Path.Combine(setup, name)));
                return output;
            }
        }

        /// <summary>
        /// Starts a copy of sleep under the given process name.
        /// </summary>
        private Process Running(string name)
        {
            string program = Path.Combine(_work, name);
            if (!File.Exists(program))
            {
                // sleep is copied under the wanted name so that the process carries that name;
                // later calls with the same name reuse the copy.
                File.Copy("/bin/sleep", program);
            }
            _running.Add(Process.Start(program, "60"));
            return _running[_running.Count - 1];
        }

        [Fact]
        public void UpdatesTheAppFolderAndRestartsTheApp()
        {
            byte[] package = Package();
            // Both running instances of the package's program end; one whose name only contains it goes on.
            Process[] running = { Running("UpdTestApp"), Running("UpdTestApp"), Running("UpdTestApp2") };
            using (TestHttpServer server = new TestHttpServer(c => { c.Response.ContentLength64 = package.Length; c.Response.OutputStream.Write(package, 0, package.Length); }))
            {
                string output = Run("http://" + server.Address + "/update.7z", "true");

                Assert.Contains("DwonloadProgress:100", output);
                Assert.Contains("DwonloadComplete:True", output);
                Assert.Contains("InstallStart:", output);
            }
            Assert.True(running[0].HasExited && running[1].HasExited);
            Assert.False(running[2].HasExited);
            Assert.Equal("first", File.ReadAllText(Path.Combine(_appFolder, "data", "one.txt")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(_appFolder, "data", "two.txt")));
            Assert.Equal("old", File.ReadAllText(Path.Combine(_appFolder, "old.txt")));
            // A setup.ini holding 000 marks a finished install; a failed unpack is expected to
            // leave some other value.
            Assert.Equal("000", File.ReadAllText(Path.Combine(_appFolder, "setup.ini")).Trim());
            // Waits up to 50 × 100 ms = 5 s for the restarted script to leave its mark.
            for (int i = 0; i < 50 && !File.Exists(Path.Combine(_appFolder, "started")); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(Path.Combine(_appFolder, "started")));
            // The log folder holds a single file, whose wording differs from the lines on standard
            // output.
            Assert.Contains("Dwonload Complete: True", File.ReadAllText(Directory.GetFiles(_logFolder).Single()));
        }

        [Fact]
        public void CorruptOrEmptyPackageIsReportedAsFailed()
        {
            // Stored apart, so 7z unpacks the first file before the second fails its CRC check.
            byte[] corrupt = Package("-mx=0", "-ms=off");
            // ASCII decoding maps one character to one byte, so the index of "second" in the
            // string is its byte offset; its s becomes S, which breaks the stored file's CRC.
            corrupt[Encoding.ASCII.GetString(corrupt).IndexOf("second")] = (byte)'S';
            // 7z d removes every entry from update.7z on disk, which makes the empty package;
            // corrupt was already read into memory and does not change.
            Process.Start(new ProcessStartInfo("7z", new[] { "d", Path.Combine(_work, "update.7z"), "*", "-r" }) { RedirectStandardOutput = true }).WaitForExit();
            byte[] empty = File.ReadAllBytes(Path.Combine(_work, "update.7z"));
            foreach (byte[] package in new[] { corrupt, empty })
            {
                using (TestHttpServer server = new TestHttpServer(c => { c.Response.ContentLength64 = package.Length; c.Response.OutputStream.Write(package, 0, package.Length); }))
                {
                    Assert.Contains("DwonloadComplete:True", Run("http://" + server.Address + "/update.7z", "true"));
                }
                // Both packages download, but neither install may report 000, and the folder keeps
                // only old.txt and setup.ini, so the file unpacked before the CRC failure does not
                // remain.
                Assert.NotEqual("000", File.ReadAllText(Path.Combine(_appFolder, "setup.ini")).Trim());
                Assert.Equal(new[] { "old.txt", "setup.ini" }, Directory.GetFileSystemEntries(_appFolder).Select(Path.GetFileName).OrderBy(n => n));
            }
        }

        [Fact]
        public void AnswerOtherThanTrueLeavesTheAppFolderUntouched()
        {
            byte[] package = Package();
            using (TestHttpServer server = new TestHttpServer(c => { c.Response.ContentLength64 = package.Length; c.Response.OutputStream.Write(package, 0, package.Length); }))
            {
                Assert.Contains("DwonloadComplete:True", Run("http://" + server.Address + "/update.7z", "false"));
            }
            // With any answer other than "true", the helper writes nothing into the app folder,
            // not even setup.ini.
            Assert.Equal(new[] { "old.txt" }, Directory.GetFileSystemEntries(_appFolder).Select(Path.GetFileName));
        }

        [Fact]
        public void FailedDownloadIsReported()
        {
            // FreePort gives a port with nothing listening, so the download fails and no
            // completion line may follow.
            string output = Run(string.Format("http://127.0.0.1:{0}/update.7z", TestHttpServer.FreePort()), "true");

            Assert.Contains("DwonloadError:", output);
            Assert.DoesNotContain("DwonloadComplete", output);
            Assert.Equal(new[] { "old.txt" }, Directory.GetFileSystemEntries(_appFolder).Select(Path.GetFileName));
        }

        public void Dispose()
        {
            // Kills the sleep copies, then deletes the work folder with its app folder, package
            // and logs.
            _running.ForEach(p => p.Kill());
            Directory.Delete(_work, true);
        }
    }
}
