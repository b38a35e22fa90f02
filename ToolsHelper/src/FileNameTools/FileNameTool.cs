/*
 * Passes the name to Tools.CorrectFileName, which turns each disallowed character into '_'.
 */
namespace ToolHelper.FileNameTools
{
    public class FileNameTool
    {
        public static string GetValidFileName(string name)
        {
            return ToolsHelper.Tool.Tools.CorrectFileName(name);
        }
    }
}
