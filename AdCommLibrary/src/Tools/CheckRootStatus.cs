/*
 * Runs adb through a cmd.exe child process to list the directories where superuser binaries may
 * sit, and reports whether a file named su, su8 or bdsu appears. CheckDeviceRootStatus checks the
 * serial and the colon-separated directory list given to the constructor, builds one command line
 * and hands it to SyncCmdExcute, which blocks until cmd.exe exits. Output lines reach
 * process_OutputDataReceived, which sets IsRoot and RootName on the first matching token and
 * writes "exit" to cmd.exe's input. The end marker line makes it write "exit" in the same way when
 * nothing matched. The process field links the runner and the handler.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AdCommLibrary.ToolsHelper.SysLog;

namespace AdCommLibrary.Tools
{
    public class CheckRootStatus
    {
        /// <summary>
        /// Compared with each space-separated token of the ls -l output by exact, case-sensitive
        /// equality, so the file-name column "su" matches but "/system/xbin/su" does not.
        /// </summary>
        private readonly string[] ROOTNAME = { "su", "su8", "bdsu" };

        /// <summary>
        /// A serial with spaces, quotes or shell metacharacters fails here and never reaches the
        /// command line.
        /// </summary>
        private static readonly Regex SafeSerial = new Regex(@"^[A-Za-z0-9._:\-]+$");
        /// <summary>
        /// Directory entries that fail this pattern are skipped without a log entry.
        /// </summary>
        private static readonly Regex SafePath = new Regex(@"^[A-Za-z0-9._/\-]+$");

        /// <summary>
        /// Set by SyncCmdExcute before output reading starts, and used by the handler to send
        /// "exit"; each run replaces it.
        /// </summary>
        private Process process = null;
        private string _rootName = "";
        public string RootName
        {
            get { return _rootName; }
            set { _rootName = value; }
        }
        private bool _isRoot = false;
        public bool IsRoot
        {
            get { return _isRoot; }
            set { _isRoot = value; }
        }

        /// <summary>
        /// Colon-separated device directories, for example "/system/bin:/system/xbin".
        /// </summary>
        private string _pathDir = "";


        /// <summary>
        /// Check device's root status.
        /// </summary>
        /// <param name="pathDir"></param>
        public CheckRootStatus(string pathDir)
        {
            _pathDir = pathDir;
        }

        void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Once a name has matched, later lines are ignored, so RootName keeps the first hit.
            if (IsRoot)
            {
                return;
            }
            if (!String.IsNullOrEmpty(e.Data))
            {
                string line = e.Data;
                string[] lineArray = line.Split(' ');
                foreach (var token in lineArray)
                {
                    foreach (var rootName in ROOTNAME)
                    {
                        if (rootName.Equals(token))
                        {
                            IsRoot = true;
                            RootName = token;

                            if (process != null)
                            {
                                process.StandardInput.WriteLine("exit");
                            }
                            return;
                        }
                    }
                }
                // cmd.exe echoes the typed command line, which holds both the marker and "shell";
                // excluding "shell" lets only the real echo output end the session.
                if (line.Contains("ADB_TASK_FINISHED") && !line.Contains("shell"))
                {
                    if (process != null)
                    {
                        process.StandardInput.WriteLine("exit");
                    }
                }
            }
        }

        public void CheckDeviceRootStatus(string serialNumber)
        {
            // An empty or null serial is let through, and adb then takes the one phone attached.
            if (!string.IsNullOrEmpty(serialNumber) && !SafeSerial.IsMatch(serialNumber))
            {
                LogMessager.WriteInfo("Check device root: invalid serial number");
                return;
            }
            // Clears the result of any earlier run before the new check.
            IsRoot = false;
            RootName = "";
            string containDir = "";
            string[] dirArray = null;
            try
            {
                // A null _pathDir makes Split throw; the catch logs it and the default directory
                // list below is used.
                dirArray = _pathDir.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Check device root exception:" + ex.Message);
                dirArray = null;
            }
            if (dirArray == null || dirArray.Count() == 0)
            {
                containDir = ("ls /system/bin/ -l;" +
                             " ls /system/xbin/ -l;" +
                             " ls /system/sbin/ -l;" +
                             " ls /sbin/ -l;" +
                             " ls /vendor/bin/ -l;");
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                foreach (var item in dirArray)
                {
                    if (!SafePath.IsMatch(item))
                    {
                        continue;
                    }
                    // "/system/bin:/system/xbin" becomes "ls /system/bin -l; ls /system/xbin -l;
                    // ". If every entry is skipped, only the marker echo runs on the device.
                    builder.Append(string.Format("ls {0} -l; ", item));
                }
                containDir = builder.ToString();
            }
            string finished = ("echo \"ADB_TASK_FINISHED\"");
            // The trailing echo marks the end of the listing so the output handler can close
            // cmd.exe when no superuser binary is found; when adb itself fails, cmd.exe echoes it.
            string device = string.IsNullOrEmpty(serialNumber) ? "" : "-s " + serialNumber + " ";
            // The device command is the listing followed by the marker echo, all inside quotes,
            // and "|| echo" repeats the marker on the host side when adb fails.
            string paramsStr = string.Format("adb {0}shell \"{1}{2}\" || {2}", device, containDir, finished);
            SyncCmdExcute(paramsStr);
        }

        private void SyncCmdExcute(string paramsStr)
        {
            process = new Process()
            {
                StartInfo =
                {
                    CreateNoWindow = true,
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardError = true
                }
            };
            process.OutputDataReceived += process_OutputDataReceived;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.Start();
            process.StandardInput.WriteLine(paramsStr);
            // Reading starts after the command is written; each line then raises the handler on
            // another thread.
            process.BeginOutputReadLine();
            // cmd.exe ends when the handler writes "exit", so this call lasts until a superuser
            // name or the end marker has been seen.
            process.WaitForExit();
            process.Close();
        }
    }
}
