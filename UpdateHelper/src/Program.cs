/*
 * Runs as a console helper that reads a one-line, semicolon-separated config file, deletes it, and
 * passes the download URL, install folder and executable name to SetupHelper, which downloads and
 * installs the update. The first argument names the config file. Progress is reported through
 * OutputMessage as "Operation:message" lines on standard output, so a controlling process can
 * follow along by reading them. The log folder from the config is kept in a static field that
 * WriteLog reads later, so WriteLog works only after Main has parsed the config.
 */
using System;
using System.IO;
using UpdateHelper.Tool;

namespace UpdateHelper
{
    /// <summary>
    /// 操作类型枚举
    /// </summary>
    public enum OperationEnum
    {
        /// <summary>
        /// 启动成功
        /// </summary>
        StartSuccess = 100,

        /// <summary>
        /// 启动失败
        /// </summary>
        StartFailed = 101,

        /// <summary>
        /// 下载开始
        /// </summary>
        DwonloadStart = 200,

        /// <summary>
        /// 下载进行中
        /// </summary>
        DwonloadProgress = 201,

        /// <summary>
        /// 下载失败
        /// </summary>
        DwonloadError = 202,

        /// <summary>
        /// 下载完成
        /// </summary>
        DwonloadComplete = 203,

        /// <summary>
        /// 安装开始
        /// </summary>
        InstallStart = 300,

        /// <summary>
        /// 记录日志
        /// </summary>
        Log = 400,
    }

    /// <summary>
    /// 入口函数
    /// </summary>
    public class Program
    {
        /// <summary>
        /// 日志存放地址
        /// </summary>
        private static string logFolderPath;

        /// <summary>
        /// 程序入口
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // success becomes true only after all four config fields have been read, and a false
            // value at the end makes the process exit.
            bool success = false;
            if (args.Length>0)
            {
                // Only the file name comes from the argument, and the folder is fixed under the
                // user's temp path; for example, argument cfg.txt resolves to that temp
                // subfolder's Setup\cfg.txt.
                string updateConfigPath = Path.Combine(Path.GetTempPath(), "calriVio", "Setup", args[0]);
                if (File.Exists(updateConfigPath))
                {
                    OutputMessage(OperationEnum.Log, "Start read update info.");
                    string downloadURL = "";
                    string folderPath = "";
                    string exeName = "";

                    try
                    {
                        using (StreamReader reader = new StreamReader(updateConfigPath))
                        {
                            string line = reader.ReadLine();
                            // Only the first line is read, and every underscore in it, including
                            // any in the URL, becomes a space before the line is split on
                            // semicolons; for example, 'u;C:\My_App;App.exe;C:\Logs' yields the
                            // folder 'C:\My App'.
                            var fields = line.Replace("_", " ").Split(new string[] { ";" }, StringSplitOptions.None);

                            if (fields.Length>1)
                            {
                                // Fields are positional: 0 is the URL, 1 the install folder, 2 the
                                // executable name and 3 the log folder. Any exception while
                                // reading leaves success false.
                                exeName = fields[2];
                                folderPath = fields[1];
                                downloadURL = fields[0];
                                logFolderPath = fields[3];
                                success = true;
                            }                      
                        }
                    }
                    catch (Exception ex)
                    {
                        // Read failures are reported with the download-error code, so the listener
                        // sees them as a failed download.
                        OutputMessage(OperationEnum.DwonloadError, ex.Message);
                    }
                    // The config is deleted whether or not it parsed, so each config file is used
                    // by only one run.
                    File.Delete(updateConfigPath);
                    if (success)
                    {
                        OutputMessage(OperationEnum.StartSuccess);
                        SetupHelper helper = new SetupHelper(downloadURL, folderPath, exeName);
                        // StartDownload runs synchronously, and its completion handler ends the
                        // process once the download finishes, so control comes back here only when
                        // no completion event is raised.
                        helper.StartDownload();
                    }
                }
                else
                {
                    OutputMessage(OperationEnum.Log, "Can not find config file, path: " + updateConfigPath);
                }
            }

            if (!success)
            {
                // The exit code is 0 even on failure, so callers learn the outcome only from the
                // messages on standard output.
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// 输出参数
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="message"></param>
        public static void OutputMessage(OperationEnum operation,string message="")
        {
            // Each line is the enum name, a colon, then the message, for example
            // 'DwonloadProgress:42.5'. With the default empty message the line is just
            // 'StartSuccess:'.
            Console.WriteLine(operation.ToString()+":"+message);
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="log"></param>
        public static void WriteLog(string log)
        {
            //设置日志地址
            if (!Directory.Exists(logFolderPath))
            {
                // Relies on logFolderPath having been set by Main, and creates the folder if it
                // does not exist.
                Directory.CreateDirectory(logFolderPath);
            }
            // The file name has a timestamp to the second, and the writer opens in append mode, so
            // calls within the same second add to one file.
            string logFilePath = Path.Combine(logFolderPath, "log-"+DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
            using (StreamWriter writer = new StreamWriter(logFilePath, true))
            {
                writer.WriteLine(log);
            }
        }
    }
}
