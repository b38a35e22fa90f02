namespace AdCommLibrary.ToolsHelper.SysLog
{
    /// <summary>
    /// The shared log, under the name this library's files use.
    /// </summary>
    public class LogMessager : global::ToolsHelper.SysLog.LogMessager
    {
    }
}
