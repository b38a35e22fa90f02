using System;
using System.IO;
using System.Linq;

namespace ToolsHelper.Tool
{
    public class Tools
    {
        /// <summary>
        /// The app's own folder under the system temp folder, created on first use.
        /// </summary>
        public static string GetTempPath()
        {
            string path = Path.Combine(Path.GetTempPath(), "calriVio");
            Directory.CreateDirectory(path);
            return path;
        }

        public static bool TryDeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces every character that is not allowed in a file name (on any of the desktop
        /// systems) with '_'.
        /// </summary>
        public static string CorrectFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            char[] invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToArray();
            return new string(name.Select(c => invalid.Contains(c) || c < ' ' ? '_' : c).ToArray());
        }
    }
}
