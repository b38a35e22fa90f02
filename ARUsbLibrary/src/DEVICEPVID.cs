using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ARUsbLibrary
{
    /// <summary>
    /// USB vendor ids of the supported phone makers, by SupportDeviceEnum name.
    /// </summary>
    public class DEVICEPVID
    {
        private static readonly DEVICEPVID _instence = new DEVICEPVID();
        private static readonly Regex VidPattern = new Regex("VID_[0-9A-F]{4}", RegexOptions.IgnoreCase);

        private readonly Dictionary<string, string> _vendors = new Dictionary<string, string>()
        {
            { "VID_04E8", "SAMSUNG" },
            { "VID_12D1", "HUAWEI" },
            { "VID_0BB4", "HTC" },
            { "VID_18D1", "GOOGLE" },
            { "VID_0FCE", "Sony" },
        };

        public static DEVICEPVID Instence()
        {
            return _instence;
        }

        /// <summary>
        /// The maker's name for a "VID_xxxx" or "VID_xxxx&amp;PID_xxxx" value, or "" when unknown.
        /// </summary>
        public string GetDeviceTypeName(string vpid)
        {
            Match match = VidPattern.Match(vpid ?? "");
            string name;
            return match.Success && _vendors.TryGetValue(match.Value.ToUpperInvariant(), out name) ? name : "";
        }
    }
}
