using ARUsbLibrary.AdbTool;

namespace AdCommLibrary.Cmd
{
    public class ShellCmd
    {
        /// <summary>
        /// Runs adb with the arguments and gives what it printed.
        /// </summary>
        public string SyncCmdExcute(string arguments)
        {
            return AdbHelper.RunAdb(arguments);
        }
    }
}
