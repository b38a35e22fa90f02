using AdHttpCommLibrary.Communicate.Apk;
using AdHttpCommLibrary.Communicate.Ringtone;
using AdHttpCommLibrary.Model;
using HttpLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;

namespace BackEnd.Tests
{
    public class HttpTransferTests
    {
        [Fact]
        public void RequestGives001WhenNothingListens()
        {
            string url = string.Format("http://127.0.0.1:{0}/device/info", TestHttpServer.FreePort());

            Assert.Equal("001", new HttpReqNetClientExtend().RequestHttpData(url, 2000));
            Assert.Null(new HttpReqNetClient(url, "GET").GetHttpResponse());
        }

        [Fact]
        public void ExportDownloadsEachFileWithProgress()
        {
            Dictionary<string, byte[]> files = new Dictionary<string, byte[]>() { { "a", new byte[300000] }, { "b", Encoding.UTF8.GetBytes("second") } };
            new Random(1).NextBytes(files["a"]);
            string folder = Path.Combine(Path.GetTempPath(), "backend-export-" + Guid.NewGuid().ToString("N"));
            using (TestHttpServer server = new TestHttpServer(c =>
            {
                byte[] data = files[c.Request.QueryString["id"]];
                c.Response.OutputStream.Write(data, 0, data.Length);
            }))
            {
                HttpRingtone ringtone = new HttpRingtone(server.Address);
                List<string> items = new List<string>();
                List<double> progress = new List<double>();
                List<int> done = new List<int>();
                ringtone.SingleTransferItemEvent += items.Add;
                ringtone.TransferProgressEvent += progress.Add;
                ringtone.SingleTransferSuccessEvent += (ok, count, total) => { if (ok) done.Add(count); };

                ringtone.Export(folder, new List<HttpRingtoneModel>()
                {
                    new HttpRingtoneModel() { displayName = "a.mp3", downloadUrl = "a", size = 300000 },
                    new HttpRingtoneModel() { displayName = "b.ogg", downloadUrl = "b", size = 6 },
                });

                Assert.Equal(files["a"], File.ReadAllBytes(Path.Combine(folder, "a.mp3")));
                Assert.Equal("second", File.ReadAllText(Path.Combine(folder, "b.ogg")));
                Assert.Equal(new[] { "a.mp3", "b.ogg" }, items);
                Assert.Equal(new[] { 1, 2 }, done);
                Assert.Equal(100.0, progress[progress.Count - 1]);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ImportUploadsFileWithItsAttributesAndGivesTheLastReply()
        {
            string apk = Path.Combine(Path.GetTempPath(), "backend import é.apk");
            File.WriteAllText(apk, "apk-bytes");
            List<string> received = new List<string>();
            using (TestHttpServer server = new TestHttpServer(c =>
            {
                string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                received.Add(c.Request.Url.AbsolutePath + "|" + Uri.UnescapeDataString(c.Request.Headers["fileName"].Replace('+', ' ')) + "|" + c.Request.Headers["size"] + "|" + body);
                byte[] reply = Encoding.UTF8.GetBytes("{\"result\":\"" + received.Count + "\"}");
                c.Response.OutputStream.Write(reply, 0, reply.Length);
            }))
            {
                string result = new HttpApp(server.Address).Import(new List<string>() { apk, apk });

                Assert.Equal("{\"result\":\"2\"}", result);
                Assert.Equal(2, received.Count);
                Assert.Equal("/applications/postUploadFile|backend import é.apk|9|apk-bytes", received[0]);
            }
            File.Delete(apk);
        }
    }
}
