// Stand-in for the analytics service the USB monitor reports user actions to: it writes each
// action to the log and sends nothing.
using ToolsHelper.SysLog;

namespace ToolsHelper.GoogleTracing
{
    public enum CategoryEnum
    {
        Connect,
    }

    public class TracingUserAction
    {
        private static readonly TracingUserAction _instence = new TracingUserAction();

        public static TracingUserAction getInstence()
        {
            return _instence;
        }

        public void CreateActionToAnayticsLibrary(CategoryEnum category, string action, string label)
        {
            LogMessager.WriteInfo(string.Format("Analytics (not sent): {0} / {1} / {2}", category, action, label));
        }
    }
}
