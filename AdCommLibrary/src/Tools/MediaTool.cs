/*
 * Reads tags from a media file through a MediaTypeDll wrapper held in MI, which is created on
 * first use. Each public getter makes sure MI exists, opens the given path, and reads one field of
 * the general stream through MediaGetProperty, giving an empty string when anything throws.
 * ReleaseMediaInfo drops the wrapper so the next getter builds a new one. A static helper turns a
 * "Duration: HH:MM:SS.xx," text into milliseconds.
 */
using System;
using System.Linq;
using AdCommLibrary.ToolsHelper;
using AdCommLibrary.ToolsHelper.MediaInfo;
using AdCommLibrary.ToolsHelper.SysLog;


namespace AdCommLibrary.Tools
{
    public class MediaTool
    {
        /// <summary>
        /// Null until InitMediaInfo runs and again after ReleaseMediaInfo; all getters share it and
        /// call Open on it before each read.
        /// </summary>
        private MediaTypeDll MI;

        public void InitMediaInfo()
        {
            // Each getter calls this when MI is null, so the Option calls run once for each new
            // instance.
            MI = new MediaTypeDll();
            MI.Option("Info_Version", "");
            MI.Option("Info_Parameters");
            MI.Option("Info_Codecs");
        }

        public void ReleaseMediaInfo()
        {
            if (MI != null)
            {
                // Clearing the field makes the next getter call InitMediaInfo again.
                MI = null;
            }
        }

        /// <summary>
        /// Exceptions from InitMediaInfo or Open are caught as well, so the caller sees "" instead
        /// of an error.
        /// </summary>
        public string GetVideoDuration(string videoPath)
        {
            try
            {
                if (MI == null)
                {
                    InitMediaInfo();
                }
                MI.Open(videoPath);
                return MediaGetProperty(StreamKind.GENERAL, "Duration"); ;
            }
            catch
            { 
            }
            return "";
        }

        public string GetAlbums(string videoPath)
        {
            try
            {
                if (MI == null)
                {
                    InitMediaInfo();
                }
                MI.Open(videoPath);
                return MediaGetProperty(StreamKind.GENERAL, "Album");
            }
            catch (Exception)
            {
                return "";
            }
        }

        public string GetArtist(string videoPath)
        {
            try
            {
                if (MI == null)
                {
                    InitMediaInfo();
                }
                MI.Open(videoPath);
                // The "Performer" field of the general stream is what this method returns as the
                // artist.
                return MediaGetProperty(StreamKind.GENERAL, "Performer");
            }
            catch (Exception)
            {
                return "";
            }
        }

        private string MediaGetProperty(StreamKind streamKind, string propertyName)
        {
            string outstr = "";
            try
            {
                // Stream index 0 selects the first general stream; a failed read becomes "".
                outstr = MI.Get(streamKind, 0, propertyName);
            }
            catch (Exception)
            {
                outstr = "";
            }
            return outstr;
        }

        private static string getVideoDurationByMeta(string result)
        {

            string durationStr = "";
            // Text without "Duration:" yields "".
            if (result.Contains("Duration:"))
            {
                result = result.Substring(result.LastIndexOf("Duration:"));
                // Cuts the text before its first comma. "Duration: 00:01:30.60, start" becomes
                // "Duration: 00:01:30.60", then " 00:01:30.60", which splits into " 00", "01" and
                // "30.60".
                result = result.Substring(result.LastIndexOf("Duration:"), result.Length - result.LastIndexOf("Duration:") - (result.Length - result.IndexOf(",")));
                result = result.Substring(result.IndexOf(":") + 1, result.Length - result.IndexOf(":") - 1);
                string[] resultArray = result.Split(':');
                int hour = 0, minute = 0, second = 0;
                double midSecond = 0;
                int.TryParse(resultArray[0], out hour);
                int.TryParse(resultArray[1], out minute);
                double.TryParse(resultArray[2], out midSecond);
                // A failed or zero seconds parse leaves second at 0; otherwise 30.60 rounds to 31.
                if (midSecond != 0)
                {
                    second = Convert.ToInt32(midSecond);
                }
                // Hour 0, minute 1 and second 31 give 91 seconds, which becomes "91000"; the 1000L
                // factor makes the product a long.
                durationStr = ((hour * 60 * 60 + minute * 60 + second) * 1000L).ToString();

            }
            return durationStr.Trim();
        }
    }
}
