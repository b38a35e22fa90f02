/*
 * Extracts archives by running 7z.exe from the application's base directory as a hidden child
 * process. Success is judged by its exit code and by whether new entries appear in the target
 * folder. DeCompress can unpack nested archives in several passes through a scratch folder before
 * the last pass writes into the target. Every error text is added to the caller's StringBuilder,
 * and any running 7z processes are killed before extracting. One shared instance is handed out
 * through getInstence.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace UpdateHelper.Tool
{
    /// <summary>
    /// 压缩帮助类
    /// </summary>
    public class Com7zHelpers
    {
        /// <summary>
        /// These are 7-Zip archive type switches (-t&lt;type&gt;) that can be added to the
        /// command-line arguments.
        /// </summary>
        public const String Format_7Z = "-t7z";
        public const String Format_GZIP = "-tgzip";
        public const String Format_ZIP = "-tzip";
        public const String Format_BZIP2 = "-tbzip2 "; //带有一个空格
        public const String Format_TAR = "-ttar";
        public const String Format_ISO = "-tiso";
        public const String Format_UDF = "-tudf";

        private Com7zHelpers() { }
        /// <summary>
        /// Created on the first getInstence call and returned unchanged on later calls.
        /// </summary>
        private static Com7zHelpers _instence = null;
        /// <summary>
        /// 获取实例对象
        /// </summary>
        /// <returns></returns>
        public static Com7zHelpers getInstence()
        {
            if (_instence == null)
            {
                _instence = new Com7zHelpers();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// 解压缩文件
        /// </summary>
        /// <param name="filePath">解压文件地址</param>
        /// <param name="tagDirPath">解压路径</param>
        /// <param name="time">解压次数</param>
        /// <returns></returns>
        public bool DeCompress(string filePath,string tagDirPath,int time,ref StringBuilder builder)
        {
            bool result = false;
            // The scratch folder is named after the archive without its extension; for example,
            // Setup-x.7z in D gives D\Setup-x. It is wiped and recreated so earlier passes leave
            // nothing behind, and it is deleted again at the end.
            string defaultDir= Path.Combine(tagDirPath, Path.GetFileNameWithoutExtension(filePath));
            // Any running 7z process is killed twice: once through WinProcessHelper, which matches
            // the name ignoring case, and once through KillProcess, which ignores errors.
            WinProcessHelper.KillProc("7z");
            if (Directory.Exists(defaultDir))
            {
                Directory.Delete(defaultDir, true);
            }
            Directory.CreateDirectory(defaultDir);
            KillProcess();
            // time is the number of extraction passes, and 0 skips the loop and returns false.
            // Passes before the last extract into the scratch folder and the last pass extracts
            // into tagDirPath. With time 1, as SetupHelper calls it, only the final branch runs.
            for (int i=0;i< time; i++)
            {
                if (i != time - 1)
                {
                    // x extracts with full paths, -o sets the output folder with no space before
                    // the path, and -r recurses into subdirectories.
                    string arguments = string.Format(" x \"{0}\" -o\"{1}\" -r", filePath, defaultDir);
                    if (!RunProcess(arguments, ref builder))
                    {
                        result = false;
                        break;
                    }
                    // The next pass works on the file this pass produced, taken to be the archive
                    // name minus one extension; for example, pkg.tar.gz becomes scratch\pkg.tar.
                    filePath = Path.Combine(defaultDir, Path.GetFileNameWithoutExtension(filePath));
                    Thread.Sleep(500);
                }
                else
                {
                    if (File.Exists(filePath))
                    {
                        KillProcess();
                        // The entry count is taken before extracting. If the number of files plus
                        // folders in tagDirPath is unchanged after 7z exits, the pass counts as
                        // failed. Files that only overwrite existing ones do not raise the count.
                        int entryCount = Directory.GetFileSystemEntries(tagDirPath).Length;
                        string arguments = string.Format(" x \"{0}\" -o\"{1}\" -r", filePath, tagDirPath);
                        if (!RunProcess(arguments, ref builder))
                        {
                            result = false;
                            break;
                        }
                        Thread.Sleep(500);

                        var targetDir = new DirectoryInfo(tagDirPath);
                        if (targetDir.GetFiles().Length+targetDir.GetDirectories().Length==entryCount)
                        {
                            builder.Append("DeCompress File Failed.");
                            builder.AppendLine();
                            Program.OutputMessage(OperationEnum.Log, "DeCompress File Failed.");
                            result = false;
                        }
                        else
                        {
                            result=true;
                        }                   
                    }
                    else
                    {
                        builder.Append("DeCompress File Not Exsit.");
                        builder.AppendLine();
                        Program.OutputMessage(OperationEnum.Log, "DeCompress File Not Exsit.");
                        result = false;
                    }
                }
            }
            // The scratch folder is removed whatever the result, and errors during removal are
            // ignored so the return value does not change.
            try
            {
                if (Directory.Exists(defaultDir))
                {
                    Directory.Delete(defaultDir, true);
                }
            }
            catch (Exception) { }
            return result;
        }

        /// <summary>
        /// 执行解压缩命令
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        private bool RunProcess(string arguments, ref StringBuilder builder)
        {
            bool result = false;
            // 7z.exe must sit beside the running program. If it is missing, the message is
            // recorded and false is returned without starting anything.
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "7z.exe");
            if (!File.Exists(fileName))
            {
                builder.Append("7z.exe is not exists: "+ fileName);
                builder.Append("\r\n");
                return result;
            }
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = fileName;
            psi.Arguments = arguments;
            // Setting UseShellExecute to false together with CreateNoWindow keeps the console tool
            // from showing a window.
            psi.UseShellExecute = false;
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.CreateNoWindow = true;
            try
            {
                using (Process p = Process.Start(psi))
                {
                    // No timeout is set, so this waits as long as 7z runs.
                    p.WaitForExit();
                    // Only exit code 0 counts as success, and any other code is written to the
                    // builder.
                    result = p.ExitCode == 0;
                    if (!result)
                    {
                        builder.Append("7z exit code: " + p.ExitCode);
                        builder.Append("\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                builder.Append("Run process failed: " + ex.Message);
                builder.Append("\r\n");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// 杀死进程
        /// </summary>
        private void KillProcess()
        {
            try
            {
                // Matches the process name without its extension. Every exception, such as access
                // denied or a process that has already exited, is ignored.
                Process[] processes = Process.GetProcessesByName("7z");
                if (processes != null && processes.Count() > 0)
                {
                    foreach (Process p in processes)
                    {
                        p.Kill();
                    }
                }
            }
            catch
            {
            }
        }
    }
}
