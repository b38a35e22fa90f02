using System;
using System.Runtime.InteropServices;

namespace AdCommLibrary.ToolsHelper.MediaInfo
{
    public enum StreamKind
    {
        GENERAL,
        VIDEO,
        AUDIO,
        TEXT,
        OTHER,
        IMAGE,
        MENU,
    }

    /// <summary>
    /// MediaInfo over the system's libmediainfo (Debian package libmediainfo0v5), through its
    /// UTF-8 calls.
    /// </summary>
    public class MediaTypeDll
    {
        private const string Library = "libmediainfo.so.0";

        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_New();
        [DllImport(Library)]
        private static extern void MediaInfoA_Delete(IntPtr handle);
        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName);
        [DllImport(Library)]
        private static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, int streamKind, IntPtr streamNumber, [MarshalAs(UnmanagedType.LPUTF8Str)] string parameter, int infoKind, int searchKind);
        [DllImport(Library)]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string option, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);

        private readonly IntPtr _handle;

        public MediaTypeDll()
        {
            _handle = MediaInfoA_New();
            MediaInfoA_Option(_handle, "CharSet", "UTF-8");
        }

        ~MediaTypeDll()
        {
            MediaInfoA_Delete(_handle);
        }

        /// <summary>
        /// Opens a file (closing the one before); 1 when it could be read.
        /// </summary>
        public int Open(string fileName)
        {
            MediaInfoA_Close(_handle);
            return (int)MediaInfoA_Open(_handle, fileName);
        }

        public string Option(string option, string value = "")
        {
            return Marshal.PtrToStringUTF8(MediaInfoA_Option(_handle, option, value));
        }

        /// <summary>
        /// A field of the open file by its name, as text; "" when it has none.
        /// </summary>
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            // infoKind 1 is the field's text, searchKind 0 looks the field up by name.
            return Marshal.PtrToStringUTF8(MediaInfoA_Get(_handle, (int)streamKind, (IntPtr)streamNumber, parameter, 1, 0));
        }
    }
}
