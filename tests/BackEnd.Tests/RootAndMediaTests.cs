using AdCommLibrary.Tools;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace BackEnd.Tests
{
    [Collection("Adb")]
    public class RootAndMediaTests
    {
        private static CheckRootStatus CheckRoot(string serial, string folders)
        {
            CheckRootStatus check = new CheckRootStatus(folders);
            // Runs the check on a pool thread and fails the test if it takes longer than 30 s,
            // rather than letting the test hang.
            Assert.True(Task.Run(() => check.CheckDeviceRootStatus(serial)).Wait(30000));
            return check;
        }

        [Fact]
        public void RootCheckFindsSuInTheListedFolders()
        {
            AdbStub.Plug("ROOT01");
            AdbStub.Plug("PLAIN01");
            try
            {
                // ROOT01 gets su in /system/xbin; PLAIN01 gets only sudo in /system/bin, which is
                // expected not to count.
                Directory.CreateDirectory(AdbStub.DevicePath("ROOT01", "fs", "system", "xbin"));
                File.WriteAllText(AdbStub.DevicePath("ROOT01", "fs", "system", "xbin", "su"), "");
                Directory.CreateDirectory(AdbStub.DevicePath("PLAIN01", "fs", "system", "bin"));
                File.WriteAllText(AdbStub.DevicePath("PLAIN01", "fs", "system", "bin", "sudo"), "");

                // An empty folder list is expected to search /system/xbin. A list that names that
                // folder finds su, and one without it does not.
                CheckRootStatus rooted = CheckRoot("ROOT01", "");
                Assert.True(rooted.IsRoot);
                Assert.Equal("su", rooted.RootName);
                Assert.True(CheckRoot("ROOT01", "/data/local:/system/xbin").IsRoot);
                Assert.False(CheckRoot("ROOT01", "/system/bin:/vendor/bin").IsRoot);
                CheckRootStatus plain = CheckRoot("PLAIN01", "");
                Assert.False(plain.IsRoot);
                Assert.Equal("", plain.RootName);

                // The same check again on a phone without root; a phone adb can't reach; no serial
                // with one phone attached.
                Assert.True(Task.Run(() => rooted.CheckDeviceRootStatus("PLAIN01")).Wait(30000));
                // Reusing the instance on PLAIN01 sets IsRoot back to false, so the result for the
                // earlier serial does not carry over.
                Assert.False(rooted.IsRoot);
                Assert.False(CheckRoot("GONE01", "").IsRoot);
                AdbStub.Unplug("PLAIN01");
                // With PLAIN01 unplugged, ROOT01 is the only device, and an empty serial is
                // expected to reach it.
                Assert.True(CheckRoot("", "").IsRoot);
            }
            finally
            {
                AdbStub.Unplug("ROOT01");
                AdbStub.Unplug("PLAIN01");
            }
        }

        /// <summary>
        /// A two-second silent WAV with an ID3 tag (album, performer).
        /// </summary>
        private static string TaggedWav()
        {
            // Builds a RIFF chunk: the tag, the little-endian length, the data, and one zero pad
            // byte when the length is odd.
            Func<string, byte[], byte[]> chunk = (tag, data) => Encoding.ASCII.GetBytes(tag).Concat(BitConverter.GetBytes(data.Length)).Concat(data).Concat(new byte[data.Length % 2]).ToArray();
            Func<string, string, byte[]> frame = (id, text) =>
            {
                byte[] data = new byte[] { 3 }.Concat(Encoding.UTF8.GetBytes(text)).ToArray();
                // Builds an ID3 frame: the id, the size made big-endian by reversing
                // BitConverter's bytes, two flag bytes, then encoding byte 3 (UTF-8) and the text.
                // For example, TALB gives 4+4+2+14 = 24 bytes.
                return Encoding.ASCII.GetBytes(id).Concat(BitConverter.GetBytes(data.Length).Reverse()).Concat(new byte[2]).Concat(data).ToArray();
            };
            byte[] frames = frame("TALB", "Loopback Hits").Concat(frame("TPE1", "The Testers")).ToArray();
            // ID3v2.4 header with the size split into 7-bit groups; the 46 bytes of frames (24 for
            // TALB plus 22 for TPE1) give size bytes 0 and 46.
            byte[] id3 = Encoding.ASCII.GetBytes("ID3").Concat(new byte[] { 4, 0, 0, 0, 0, (byte)(frames.Length >> 7), (byte)(frames.Length & 0x7F) }).Concat(frames).ToArray();
            // PCM mono at 8000 samples/s, 16000 bytes/s, 16-bit; the 32000 zero data bytes below
            // last 2 s, the "2000" ms the test expects.
            byte[] format = new byte[] { 1, 0, 1, 0 }.Concat(BitConverter.GetBytes(8000)).Concat(BitConverter.GetBytes(16000)).Concat(new byte[] { 2, 0, 16, 0 }).ToArray();
            byte[] body = Encoding.ASCII.GetBytes("WAVE").Concat(chunk("fmt ", format)).Concat(chunk("data", new byte[32000])).Concat(chunk("id3 ", id3)).ToArray();
            string path = Path.Combine(Path.GetTempPath(), "backend-media-" + Guid.NewGuid().ToString("N") + ".wav");
            File.WriteAllBytes(path, chunk("RIFF", body));
            return path;
        }

        [Fact]
        public void MediaFactsOfATaggedFileAndOfAFileThatIsNotMedia()
        {
            string song = TaggedWav();
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "not media");
            MediaTool media = new MediaTool();

            Assert.Equal("2000", media.GetVideoDuration(song));
            Assert.Equal("Loopback Hits", media.GetAlbums(song));
            Assert.Equal("The Testers", media.GetArtist(song));
            // For a file that is not media, the tool answers with empty strings rather than
            // throwing.
            Assert.Equal("", media.GetVideoDuration(text));
            Assert.Equal("", media.GetArtist(text));
            File.Delete(song);
            File.Delete(text);
        }
    }
}
