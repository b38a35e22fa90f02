using ARUsbLibrary;
using ARUsbLibrary.AdbTool;
using System;
using System.Diagnostics;
using System.IO;

namespace BackEnd.Tests
{
    /// <summary>
    /// Points the libraries at the adb stand-in (stubs/adb) with a state folder of this test run,
    /// and plugs and unplugs its phones.
    /// </summary>
    public static class AdbStub
    {
        /// <summary>
        /// A new GUID-named folder for each test run, so one run never sees devices plugged by
        /// another.
        /// </summary>
        public static readonly string State = Path.Combine(Path.GetTempPath(), "adb-stub-" + Guid.NewGuid().ToString("N"));
        private static readonly string Adb = Path.Combine(PhoneAppProcess.RepoRoot, "stubs", "adb", "adb");

        /// <summary>
        /// Because the class declares a static constructor, this runs once before the first use of
        /// any of its members, State included. Child processes started later inherit these
        /// environment variables.
        /// </summary>
        static AdbStub()
        {
            Environment.SetEnvironmentVariable("ADB_STUB_STATE", State);
            // The stub folders go first, so their commands are found ahead of any other adb on
            // PATH. The parts are joined with ':', the Unix separator.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(PhoneAppProcess.RepoRoot, "stubs", "adb") + ":" + Path.Combine(PhoneAppProcess.RepoRoot, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            AdbHelper.AdbPath = Adb;
            ARDeviceMonitor.UsbSysfsRoot = Path.Combine(State, "usb");
        }

        public static string Run(params string[] args)
        {
            using (Process process = Process.Start(new ProcessStartInfo(Adb, args) { RedirectStandardOutput = true }))
            {
                // Standard output is read to the end before waiting, so the child cannot stall on
                // a full pipe. Standard error is not captured.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        public static string DevicePath(string serial, params string[] parts)
        {
            // For example, DevicePath("X1", "sdcard", "a.txt") gives
            // State/devices/X1/sdcard/a.txt.
            return Path.Combine(State, "devices", serial, Path.Combine(parts));
        }

        public static void Plug(string serial, string vid = "18d1", string pid = "4ee7")
        {
            Run("plug", serial, vid, pid);
        }

        public static void Unplug(string serial)
        {
            Run("unplug", serial);
        }
    }
}
