using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using ToolsHelper.SysLog;

namespace ARUsbLibrary.AdbTool
{
    /// <summary>
    /// adb calls: the server, the phone app's install, version check, start and stop, and the
    /// screen. The adb program is a setting: the ADB_PATH environment variable, or adb on PATH.
    /// </summary>
    public class AdbHelper
    {
        public const string AppPackageName = "com.backend.phoneapp";
        private const string AppActivity = AppPackageName + "/.MainActivity";
        private static readonly Regex VersionCode = new Regex(@"versionCode=(\d+)");

        public static string AdbPath { get; set; } = Environment.GetEnvironmentVariable("ADB_PATH") ?? "adb";

        /// <summary>
        /// How long (ms) a phone that is rebooting (see ARDeviceMonitor.RootSerialNumber) may stay
        /// away before it counts as unplugged.
        /// </summary>
        public static int WaitDeviceTime { get; set; } = 120000;

        /// <summary>
        /// The phone app package shipped with the library.
        /// </summary>
        public static string BundledAppPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Resources", "phoneapp.apk"); }
        }

        /// <summary>
        /// Runs adb with the arguments and gives what it printed (standard output, then errors).
        /// </summary>
        public static string RunAdb(string arguments, int timeOut = 60000)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(AdbPath, arguments)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    RedirectStandardInput = true,
                    CreateNoWindow = true,
                };
                using (Process process = Process.Start(info))
                {
                    process.StandardInput.Close();
                    var error = process.StandardError.ReadToEndAsync();
                    string output = process.StandardOutput.ReadToEnd();
                    if (!process.WaitForExit(timeOut))
                    {
                        process.Kill(true);
                    }
                    return output + error.Result;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write("adb " + arguments + " failed: " + ex.Message, LogMessager.LogMessageType.Error);
                return "";
            }
        }

        public static void StartAdbServer(string arguments = null)
        {
            RunAdb("start-server");
        }

        public static void KillAdbProcess()
        {
            RunAdb("kill-server");
        }

        /// <summary>
        /// Ends every process with that name (".exe" left out).
        /// </summary>
        public static void KillTaskProcess(string processName)
        {
            foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processName)))
            {
                try { process.Kill(); }
                catch (Exception ex) { LogMessager.WriteInfo("Kill " + processName + " failed: " + ex.Message); }
            }
        }

        /// <summary>
        /// "0000": the phone app is not installed; "0001": installed, version unknown; "0002":
        /// installed and as new as the bundled one; "0003": installed and older.
        /// </summary>
        public static string checkWhetherInstallApp(string serialNumber)
        {
            string output = RunAdb(string.Format("-s {0} shell dumpsys package {1}", serialNumber, AppPackageName));
            if (!output.Contains("Package [" + AppPackageName + "]"))
            {
                return "0000";
            }
            Match installed = VersionCode.Match(output);
            Match bundled = VersionCode.Match(File.ReadAllText(BundledAppPath));
            if (!installed.Success || !bundled.Success)
            {
                return "0001";
            }
            return int.Parse(installed.Groups[1].Value) < int.Parse(bundled.Groups[1].Value) ? "0003" : "0002";
        }

        /// <summary>
        /// "0000" when installed, else adb's failure code (such as INSTALL_FAILED_USER_RESTRICTED)
        /// or "DEFAULT".
        /// </summary>
        public static string InstallApp(string serialNumber)
        {
            string output = RunAdb(string.Format("-s {0} install -r \"{1}\"", serialNumber, BundledAppPath), 300000);
            if (output.Contains("Success"))
            {
                return "0000";
            }
            Match failure = Regex.Match(output, @"INSTALL_[A-Z_]+");
            return failure.Success ? failure.Value : "DEFAULT";
        }

        public static bool unInstallApp(string serialNumber)
        {
            return RunAdb(string.Format("-s {0} uninstall {1}", serialNumber, AppPackageName)).Contains("Success");
        }

        public static bool startApp(string serialNumber)
        {
            string output = RunAdb(string.Format("-s {0} shell am start -n {1}", serialNumber, AppActivity));
            return output.Contains("Starting") && !output.Contains("Error");
        }

        public static void stopApp(string serialNumber)
        {
            RunAdb(string.Format("-s {0} shell am force-stop {1}", serialNumber, AppPackageName));
        }

        public static void Wakeupscreen(string serialNumber)
        {
            // KEYCODE_WAKEUP
            RunAdb(string.Format("-s {0} shell input keyevent 224", serialNumber));
        }
    }
}
