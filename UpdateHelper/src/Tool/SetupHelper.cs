/*
 * Runs one update. It downloads the package into a fresh folder under the temp path and waits for
 * the controlling process to confirm on standard input. Then it extracts the package, stops
 * running programs the package contains, copies the files over the install folder, writes the
 * outcome to setup.ini there and restarts the configured executable. A StringBuilder collects a
 * report across all steps and is written as a log file at the end. StartDownload must run first
 * because it sets the folder and file path that UpdateFile uses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using UpdateHelper.Tool.Download;

namespace UpdateHelper.Tool
{
    internal class SetupHelper
    {
        private string downloadURL;
        private string startupFolderPath;
        private string startupName;
        /// <summary>
        /// GUID-named folder set by StartDownload. It receives the archive and the extracted files
        /// and is deleted after an install attempt.
        /// </summary>
        private string downloadFolder;
        private string downloadFileFullPath;
        /// <summary>
        /// Running report text that UpdateFile writes out through Program.WriteLog.
        /// </summary>
        private StringBuilder builder = new StringBuilder();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="url"></param>
        public SetupHelper(string url,string folderPath,string exeName)
        {
            // These values come straight from the config fields parsed in Main.
            this.downloadURL = url;
            this.startupFolderPath = folderPath;
            this.startupName = exeName;
        }

        /// <summary>
        /// 开始下载程序
        /// </summary>
        public void StartDownload()
        {
            this.builder.Append("--------------------------Update Info--------------------------");
            builder.AppendLine();
            this.builder.Append("Update Time: "+DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            builder.AppendLine();

            // A new GUID in "N" form (32 hex digits, no dashes) gives each run its own folder.
            this.downloadFolder = Path.Combine(Path.GetTempPath(), "calriVio", "Setup",Guid.NewGuid().ToString("N"));

            //清空原有文件
            if (Directory.Exists(this.downloadFolder))
            {
                Directory.Delete(this.downloadFolder,true);
            }
            Directory.CreateDirectory(this.downloadFolder);

            // The archive name carries a timestamp, and the .7z extension is what DeCompress
            // strips to name its scratch folder.
            string name = "Setup-"+DateTime.Now.ToString("HHmmssMMddyyyy")+".7z";

            this.downloadFileFullPath = Path.Combine(downloadFolder, name);         
            Program.OutputMessage(OperationEnum.Log, "Save folder: "+ downloadFileFullPath);

            this.builder.Append("Save Path: " + downloadFileFullPath);
            builder.AppendLine();
            DownloadHelper downloadHelper = new DownloadHelper();
            downloadHelper.DownloadProgress += DownloadHelper_DownloadProgress;
            downloadHelper.DownloadComplete += DownloadHelper_DownloadComplete;
            // Blocks until the download ends. The completion handler exits the process, so the
            // unsubscribe lines run only when no completion event is raised.
            downloadHelper.DownloadFile(downloadURL, downloadFileFullPath);
            downloadHelper.DownloadProgress -= DownloadHelper_DownloadProgress;
            downloadHelper.DownloadComplete -= DownloadHelper_DownloadComplete;
        }

        private void DownloadHelper_DownloadProgress(double progress)
        {
            // The progress value is written in its default string form, for example
            // 'DwonloadProgress:42.5'.
            Program.OutputMessage(OperationEnum.DwonloadProgress,progress.ToString());
        }

        private void DownloadHelper_DownloadComplete(bool isSuccess)
        {
            this.builder.Append("Dwonload Complete: " + isSuccess.ToString());
            builder.AppendLine();
            // Writes 'DwonloadComplete:True' or 'DwonloadComplete:False' to standard output.
            Program.OutputMessage(OperationEnum.DwonloadComplete, isSuccess.ToString());
            if (isSuccess)
            {
                // Blocks for one line from standard input. Only the exact text 'true' starts the
                // install, and anything else, including end of input, skips it.
                string state=Console.ReadLine();
                if(state== "true")
                {
                    Program.OutputMessage(OperationEnum.InstallStart);
                    UpdateFile();
                }              
            }
            //退出程序
            Environment.Exit(0);
        }

        /// <summary>
        /// 解压更新文件，写入配置文件，重启程序
        /// </summary>
        private void UpdateFile()
        {
            try
            {
                StringBuilder deCompressBuilder = new StringBuilder();
                // Runs one extraction pass into the download folder itself, so the extracted files
                // land beside the archive.
                var result = Com7zHelpers.getInstence().DeCompress(downloadFileFullPath, downloadFolder,1,ref deCompressBuilder);
                this.builder.Append(deCompressBuilder.ToString());
               
                if (result)
                {
                    //删除安装文件
                    try
                    {
                        // The archive is deleted before copying, and CopyFile also skips it by
                        // name.
                        File.Delete(downloadFileFullPath);
                    }
                    catch { }

                    //结束更新包中正在运行的程序
                    KillEXE(Directory.GetFileSystemEntries(downloadFolder));
                    // Before this step, KillEXE checks only the top-level entries of the download
                    // folder for executables to stop.
                    this.builder.Append("Start Copy File: Source Folder:" + downloadFolder + ", Target Folder :"+ startupFolderPath);
                    builder.AppendLine();
                    //拷贝文件
                    CopyFile(downloadFolder, startupFolderPath, Path.GetFileName(downloadFileFullPath));
                    // '000' in setup.ini marks success, and on failure the file holds the error
                    // text instead.
                    WriteUpdateResult("000");
                    // The executable is restarted from the install folder only if it exists there,
                    // and a failed start is only logged.
                    string exePath = Path.Combine(startupFolderPath, startupName);
                    //重启应用
                    if (File.Exists(exePath))
                    {
                        try
                        {
                            Process.Start(exePath);

                        }
                        catch (Exception ex)
                        {
                            this.builder.Append("Restart exe failed: " + ex.Message);
                            builder.AppendLine();
                        }
                    }
                }
                else
                {
                    // The extraction messages become the recorded result, so setup.ini holds the
                    // reason the update failed.
                    WriteUpdateResult(deCompressBuilder.ToString());
                }
            }
            catch (Exception ex)
            {
                // Any exception from extracting, stopping processes or copying is recorded the
                // same way.
                WriteUpdateResult(ex.Message);
                this.builder.Append("Copy File Failed : "+ex.Message);
                builder.AppendLine();
                Program.OutputMessage(OperationEnum.Log, "Update file failed, message: " + ex.Message);
            }
            finally
            {
                // The log is written whether or not the update succeeded.
                Program.WriteLog(this.builder.ToString());
            }
            //删除无用文件夹
            try
            {
                // The temporary folder and everything left in it are removed, and a failed delete
                // is ignored.
                Directory.Delete(downloadFolder,true);
            }
            catch { }
        }

        /// <summary>
        /// 结束正在使用的EXE进程
        /// </summary>
        /// <param name="files"></param>
        private void KillEXE(string[] files)
        {
            if (files != null)
            {
                string name = "";
                // The updater's own process is skipped even if the package contains an executable
                // with the same name.
                string curName = Process.GetCurrentProcess().ProcessName;
            
                foreach (string file in files)
                {
                    // An error on one entry, such as access denied when killing, skips the rest of
                    // that entry but not the other entries.
                    try
                    {
                        // Only names ending in lowercase .exe are considered. The match against
                        // running processes ignores case, so App.exe stops a process named app.
                        if (file.EndsWith(".exe"))
                        {
                            name = Path.GetFileNameWithoutExtension(file);
                            Process[] processes = Process.GetProcesses();
                            foreach (Process item in processes)
                            {
                                if (curName == item.ProcessName)
                                {
                                    continue;
                                }
                                if (item.ProcessName.ToLower() == name.ToLower())
                                {
                                    item.Kill();
                                }
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// 拷贝文件，跳过文件名
        /// </summary>
        /// <param name="source">源文件夹</param>
        /// <param name="target">目标文件夹</param>
        /// <param name="skipFileName">需要跳过的文件名</param>
        private void CopyFile(string source, string target, string skipFileName)
        {
            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }
            if (Directory.Exists(source))
            {
                string[] files = Directory.GetFiles(source);

                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    // The skip name is checked at every folder level, and any name starting with a
                    // dot is never copied.
                    if (fileName == skipFileName || fileName.StartsWith("."))
                    {
                        continue;
                    }
                    string targetFile = Path.Combine(target, fileName);

                    // Existing files in the target are overwritten.
                    File.Copy(file, targetFile,true);
                }
                //复制子目录文件
                foreach (var item in Directory.GetDirectories(source))
                {
                    // Recurses with the same skip name into the matching subfolder of the target,
                    // which is created if missing.
                    CopyFile(item, Path.Combine(target, new DirectoryInfo(item).Name), skipFileName);
                }
            }
        }

        /// <summary>
        /// 记录结果
        /// </summary>
        private void WriteUpdateResult(string result)
        {
            // setup.ini lives in the install folder and holds only the latest result.
            string configFile = Path.Combine(startupFolderPath, "setup.ini");
            bool noException = true ;
            if (File.Exists(configFile))
            {
                try
                {
                    File.Delete(configFile);
                }
                catch
                {
                    // If the old file cannot be deleted, nothing is written and the previous
                    // result stays in place.
                    noException = false;
                }
            }
            if (noException)
            {
                // CreateNew requires that no file exists at the path, which the deletion above
                // provides.
                using (FileStream fs = new FileStream(configFile, FileMode.CreateNew, FileAccess.ReadWrite))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.WriteLine(result);
                    }
                }
            }
        }
    }
}
