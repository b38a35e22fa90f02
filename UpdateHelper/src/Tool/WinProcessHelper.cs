/*
 * Static helpers for finding and stopping Windows processes by id, by name, and through WMI
 * queries on Win32_Process that link children to parents. The class also declares kernel32 entry
 * points for opening a file and closing a handle, along with the flag values they take.
 * ProcessEntry is the plain name-and-id record that the parent lookups collect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security;

namespace UpdateHelper.Tool
{
    /// <summary>
    /// Windows 进程帮助类
    /// </summary>
    public static class WinProcessHelper
    {
        /// <summary>
        /// OpenFile静态常数
        /// </summary>
        public static int OF_READWRITE = 2;
        /// <summary>
        /// These are flag values for _lopen's second argument, and HFILE_ERROR (-1) is the failure
        /// value _lopen returns.
        /// </summary>
        public static int OF_SHARE_DENY_NONE = 0x40;
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);

        /// <summary>
        /// 以读写方式打开一个已经存在的文件或创建一个新的文件
        /// </summary>
        /// <param name="lpPathName"></param>
        /// <param name="iReadWrite"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);


        /// <summary>
        /// Releases a handle obtained from the kernel, such as one opened with _lopen.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// 根据ID杀死执行进程
        /// </summary>
        /// <param name="pid"></param>
        /// <returns></returns>
        public static void KillProc(int pid)
        {
            // Scans every running process and kills the one with the matching id. Exceptions from
            // Kill, such as access denied, go to the caller.
            Process[] processes = Process.GetProcesses();//获取已开启的所有进程
            foreach (Process p in processes)
            {
                if (p.Id == pid)
                {
                    p.Kill();//关闭进程
                }
            }
        }

        /// <summary>
        /// 根据名称杀死执行进程
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public static void KillProc(string processName)
        {
            Process[] processes = Process.GetProcesses();//获取已开启的所有进程
            foreach (Process p in processes)
            {
                // The name comparison ignores case and uses the name without .exe; for example,
                // "7z" matches a process named 7Z, and every match is killed.
                if (p.ProcessName.ToLower() == processName.ToLower())
                {
                    p.Kill();//关闭进程
                }
            }
        }

        /// <summary>
        /// 获取ATH进程的父进程列表
        /// </summary>
        /// <returns></returns>
        public static List<ProcessEntry> GetUsedProcess()
        {
            List<ProcessEntry> processlist = new List<ProcessEntry>();
            // Only processes with one fixed name are examined.
            Process[] processes = Process.GetProcessesByName("ATH");
            if (processes.Count() > 0)
            {
                foreach (Process p in processes)
                {
                    // The parent of each process is looked up and added to processlist.
                    var getresult = GetUsedProcess(p.Id, ref processlist);
                    // getresult is a nullable bool, so this holds only for an explicit false,
                    // meaning the parent is no longer running, and the process itself is then
                    // killed.
                    if (getresult == false)
                    {
                        p.Kill();
                    }
                }
            }

            return processlist;
        }

        public static bool KillAllChildProcess(int processid)
        {
            int childprocessid = 0;
            // Queries WMI for all direct children of processid. Only children whose lowercase name
            // contains one of two listed executable names are killed, each through KillProc by id.
            using (
              ManagementObjectSearcher searcher =
                  new ManagementObjectSearcher("Select ProcessId, Name, ParentProcessId From Win32_Process Where ParentProcessId=" + processid))
            using (ManagementObjectCollection moc = searcher.Get())
            {
                string processName = "";
                foreach (ManagementObject mo in moc)
                {
                    childprocessid = Convert.ToInt32(mo["ProcessId"]);
                    processName = mo["Name"].ToString().ToLower();
                    if (processName.Contains("imobieupdate.exe")|| processName.Contains("ath.exe"))
                    {
                        KillProc(childprocessid);
                    }
                }
            }
            // Always returns true, and failures surface as exceptions.
            return true;
        }

        public static bool? GetUsedProcess(int processid, ref List<ProcessEntry> processlist)
        {
            bool? result = false;
            string query = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", processid);
            using ManagementObjectSearcher search = new ManagementObjectSearcher("root\\CIMV2", query);
            using ManagementObjectCollection collection = search.Get();
            var results = collection.GetEnumerator();
            // A process id with no matching process yields no row, and the method throws.
            if (!results.MoveNext()) throw new Exception("Huh?");
            var queryObj = results.Current;
            // WMI returns ParentProcessId as an unsigned 32-bit value, hence the cast.
            uint parentPID = (uint)queryObj["ParentProcessId"];
            Process parentProcess = null;
            try
            {
                // GetProcessById throws when no process has that id, for example when the parent
                // has already exited, and result then becomes false.
                parentProcess = Process.GetProcessById((int)parentPID);
                result = true;
            }
            catch
            {
                result = false;
            }
            if (result == true)
            {
                // The parent is recorded unless it is this program. Its name gets .exe appended,
                // so app becomes app.exe.
                if (parentProcess.Id != Process.GetCurrentProcess().Id)
                {
                    ProcessEntry processnew = new ProcessEntry();
                    processnew.Processname = parentProcess.ProcessName + ".exe";
                    processnew.Pid = parentProcess.Id;
                    processlist.Add(processnew);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// 进程实体类
    /// </summary>
    public class ProcessEntry
    {
        /// <summary>
        /// Holds the process name including the .exe suffix added by GetUsedProcess.
        /// </summary>
        private string _processname = "";
        public string Processname
        {
            get
            {
                return _processname;
            }
            set
            {
                _processname = value;
            }
        }

        /// <summary>
        /// Holds the process id, which stays 0 until assigned.
        /// </summary>
        private int _pid = 0;
        public int Pid
        {
            get
            {
                return _pid;
            }
            set
            {
                _pid = value;
            }
        }
    }
}
