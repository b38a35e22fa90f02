using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Communicate.Apk;
using AdHttpCommLibrary.Communicate.Audio;
using AdHttpCommLibrary.Communicate.Document;
using AdHttpCommLibrary.Communicate.Ringtone;
using AdHttpCommLibrary.Communicate.Video;
using AdHttpCommLibrary.Communicate.iBook;
using AdHttpCommLibrary.Model;
using HttpLib;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Apps, music, videos, ringtones, books and files on the paired phone.
    /// </summary>
    [Collection("Phone")]
    public class PhoneFileTests
    {
        /// <summary>
        /// Shared by every test of the collection, so anything a test leaves on the phone is still
        /// there for later tests.
        /// </summary>
        private readonly PhoneFixture _phone;

        public PhoneFileTests(PhoneFixture phone)
        {
            _phone = phone;
        }

        /// <summary>
        /// Gives each test its own export folder under Work; for example, "apps" gives
        /// Work/export-apps.
        /// </summary>
        private string Export(string name)
        {
            return Path.Combine(_phone.Work, "export-" + name);
        }

        [Fact]
        public void AppsInstallListExportIconUninstall()
        {
            HttpApp apps = new HttpApp(_phone.Device.IPAddressPort);
            apps.Import(new List<string>() { _phone.LocalFile("Notes é.apk", "notes-apk") });
            apps.InstallApk(_phone.LocalFile("Maps.apk", "maps-apk"));

            // The test expects Query to list both apps in the order they were added, with "Notes
            // é" keeping its non-ASCII character.
            List<HttpAppModel> installed = apps.Query<List<HttpAppModel>>();
            Assert.Equal(new[] { "Notes é", "Maps" }, installed.Select(a => a.appname));
            Assert.NotEmpty(apps.GetThumbnailData(installed[0]));
            // Export writes each app's package under its app name, so Maps comes back as Maps.apk
            // holding the bytes that were installed.
            apps.Export(Export("apps"), installed);
            Assert.Equal("maps-apk", File.ReadAllText(Path.Combine(Export("apps"), "Maps.apk")));

            // Delete answers with the number of removed packages as text: "1" for one package, and
            // "-1" for an empty list.
            Assert.Equal("1", apps.Delete(new List<string>() { installed[0].pname }));
            Assert.Equal("Maps", Assert.Single(apps.Query<List<HttpAppModel>>()).appname);
            Assert.Equal("-1", apps.Delete(new List<string>()));

            // A phone that uninstalls the first package and then fails: only the first counts.
            int replies = 0;
            byte[] ok = Encoding.UTF8.GetBytes("{\"result\":\"OK\"}");
            // replies++ == 0 reads the count before raising it, so only the first request gets the
            // OK body and every later one gets a 500.
            using (TestHttpServer failing = new TestHttpServer(c => { if (replies++ == 0) c.Response.OutputStream.Write(ok, 0, ok.Length); else c.Response.StatusCode = 500; }))
            {
                Assert.Equal("1", new HttpApp(failing.Address).Delete(new List<string>() { "first", "second" }));
            }
        }

        [Fact]
        public void MusicImportAlbumsExportArtworkDeleteInBatchesErase()
        {
            HttpAudio music = new HttpAudio(_phone.Device.IPAddressPort);
            // Makes 150 local songs named song000.mp3 to song149.mp3; their content is not padded,
            // so song001.mp3 holds "song 1".
            music.Import(Enumerable.Range(0, 150).Select(i => _phone.LocalFile("songs/song" + i.ToString("000") + ".mp3", "song " + i)).ToList());
            List<HttpAudioModel> songs = music.Query<List<HttpAudioModel>>();
            Assert.Equal(150, songs.Count);
            // All 150 songs sit in one album, whose albumId is also its folder in the phone's
            // storage; the cover below goes there.
            HttpAudioAlbumModel album = Assert.Single(music.RequestAudioAlbumList<List<HttpAudioAlbumModel>>());
            Assert.Equal(150, album.count);

            music.Export(Export("music"), songs.Take(2).ToList());
            Assert.Equal("song 1", File.ReadAllText(Path.Combine(Export("music"), "song001.mp3")));
            // There is no artwork until cover.jpg is placed in the album's folder; after that
            // QueryAudioArtWork returns exactly those bytes.
            Assert.Null(music.QueryAudioArtWork(songs[0]));
            File.WriteAllBytes(Path.Combine(_phone.Phone.Storage, album.albumId, "cover.jpg"), new byte[] { 4, 2 });
            Assert.Equal(new byte[] { 4, 2 }, music.QueryAudioArtWork(songs[0]));

            List<string> deleted = new List<string>();
            int reported = 0;
            // The per-track delete events and the reported success count are both expected to
            // reach 120, which leaves 30 of the 150 songs.
            music.SingleDeleteADTrackEvent += deleted.Add;
            music.SingleTransferSuccessEvent += (ok, count, total) => reported = count;
            music.Delete(songs.Take(120).ToList());
            Assert.Equal(120, deleted.Count);
            Assert.Equal(120, reported);
            Assert.Equal(30, music.Query<List<HttpAudioModel>>().Count);
            Assert.True(music.EraseDevice());
            Assert.Empty(music.Query<List<HttpAudioModel>>());
        }

        [Fact]
        public void VideosImportAlbumListExportThumbnailDeleteErase()
        {
            HttpVideo videos = new HttpVideo(_phone.Device.IPAddressPort);
            videos.Import(new List<string>() { _phone.LocalFile("clip1.mp4", "clip one"), _phone.LocalFile("clip2.mp4", "clip two") });
            // Video Query returns albums; both clips land in a single album, and QueryList reads
            // that album's clips.
            HttpVideoAlbumModel album = Assert.Single(videos.Query<List<HttpVideoAlbumModel>>());
            List<HttpVideoModel> clips = videos.QueryList<List<HttpVideoModel>>(album.albumId, 0, 100);
            Assert.Equal(new[] { "clip1.mp4", "clip2.mp4" }, clips.Select(c => c.name));

            videos.Export(Export("videos"), clips);
            Assert.Equal("clip two", File.ReadAllText(Path.Combine(Export("videos"), "clip2.mp4")));
            // A thumbnail is found by the clip's base name: clip1.jpg in the album folder serves
            // clip1.mp4, while clip2.mp4 has none and gets null.
            File.WriteAllBytes(Path.Combine(_phone.Phone.Storage, album.albumId, "clip1.jpg"), new byte[] { 7 });
            Assert.Equal(new byte[] { 7 }, videos.QueryVideoArtWork(clips[0]));
            Assert.Null(videos.QueryVideoArtWork(clips[1]));

            videos.Delete(new List<HttpVideoModel>() { clips[0] });
            Assert.Equal("clip2.mp4", Assert.Single(videos.QueryList<List<HttpVideoModel>>(album.albumId, 0, 100)).name);
            Assert.True(videos.EraseDevice());
            Assert.Empty(videos.Query<List<HttpVideoAlbumModel>>());
        }

        [Fact]
        public void RingtonesListAndExport()
        {
            // Ringtones exist only on the phone side, under a Ringtones folder, and are expected
            // to be listed as Bell.ogg then Chime.mp3.
            _phone.PhoneFile("Ringtones/Bell.ogg", "bell");
            _phone.PhoneFile("Ringtones/Chime.mp3", "chime");
            HttpRingtone ringtones = new HttpRingtone(_phone.Device.IPAddressPort);

            List<HttpRingtoneModel> listed = ringtones.Query<List<HttpRingtoneModel>>();
            Assert.Equal(new[] { "Bell.ogg", "Chime.mp3" }, listed.Select(r => r.displayName));
            List<double> progress = new List<double>();
            // Progress is reported in percent; the last report of a finished export must be
            // exactly 100.0.
            ringtones.TransferProgressEvent += progress.Add;
            ringtones.Export(Export("ringtones"), listed);
            Assert.Equal("chime", File.ReadAllText(Path.Combine(Export("ringtones"), "Chime.mp3")));
            Assert.Equal(100.0, progress[progress.Count - 1]);
        }

        [Fact]
        public void BooksImportListExportDelete()
        {
            HttpiBook books = new HttpiBook(_phone.Device.IPAddressPort);
            books.Import(new List<string>() { _phone.LocalFile("Moby.epub", "whale"), _phone.LocalFile("Manual.pdf", "pages") });
            List<HttpDocumentModel> listed = books.Query<List<HttpDocumentModel>>();
            // The listing order of books is not relied on, so the names are sorted before they are
            // compared.
            Assert.Equal(new[] { "Manual.pdf", "Moby.epub" }, listed.Select(b => b.displayName).OrderBy(n => n));

            books.Export(Export("books"), listed);
            Assert.Equal("whale", File.ReadAllText(Path.Combine(Export("books"), "Moby.epub")));
            books.Delete(listed.Where(b => b.displayName == "Moby.epub").ToList());
            Assert.Equal("Manual.pdf", Assert.Single(books.Query<List<HttpDocumentModel>>()).displayName);
        }

        [Fact]
        public void FilesFolderImportListSearchRenameMoveExportDelete()
        {
            HttpDocument files = new HttpDocument(_phone.Device.IPAddressPort);
            _phone.LocalFile("Trip/notes.txt", "day one");
            _phone.LocalFile("Trip/Photos/beach.jpg", "sand");
            // CreateFolder returns the new folder's model; its filePath is the import target both
            // for a whole local folder tree and for a single file.
            HttpDocumentModel docs = files.CreateFolder("/", "Docs");
            files.ImportDocument(Path.Combine(_phone.Work, "Trip"), docs.filePath);
            files.ImportDocument(_phone.LocalFile("todo.txt", "milk"), docs.filePath);

            HttpDocumentModel trip = files.QueryList<HttpDocumentRoot>("/Docs", 0, 100).list.Single(d => d.displayName == "Trip");
            // Photos is expected before notes.txt, an order that a case-insensitive alphabetical
            // sort would reverse.
            Assert.Equal(new[] { "Photos", "notes.txt" }, files.QueryList<HttpDocumentRoot>(trip.filePath, 0, 100).list.Select(d => d.displayName));
            // A search by type and key finds the nested file by its full phone path; a search that
            // matches nothing, here music, yields null rather than an empty root.
            Assert.Equal("/Docs/Trip/Photos/beach.jpg", files.SearchFile<HttpDocumentRoot>("image", 0, 100, "beach").list.Single().filePath);
            Assert.Null(files.SearchFile<HttpDocumentRoot>("music", 0, 100));

            // Exporting a folder recreates its subtree locally, so beach.jpg ends up under
            // Trip/Photos.
            files.Export(Export("files"), trip);
            Assert.Equal("sand", File.ReadAllText(Path.Combine(Export("files"), "Trip", "Photos", "beach.jpg")));

            // "0000" is the success code of both rename and move; the renamed file is listed again
            // to get its new model before it is moved.
            Assert.Equal("0000", files.RenameFileOrFolder("/Docs/todo.txt", "shopping.txt"));
            HttpDocumentModel shopping = files.QueryList<HttpDocumentRoot>("/Docs", 0, 100).list.Single(d => d.displayName == "shopping.txt");
            Assert.Equal("0000", files.MoveFileOrFolder(shopping, trip.filePath));
            Assert.Contains("shopping.txt", files.QueryList<HttpDocumentRoot>(trip.filePath, 0, 100).list.Select(d => d.displayName));

            // Deleting Trip also removes what it contains, including the moved shopping.txt, which
            // leaves /Docs empty.
            files.Delete(new List<HttpDocumentModel>() { trip });
            Assert.Empty(files.QueryList<HttpDocumentRoot>("/Docs", 0, 100).list);
        }

        [Fact]
        public void SkipStopsAnExportAndPauseHoldsAWorkerUntilStarted()
        {
            _phone.PhoneFile("Skip/one.bin", "1");
            _phone.PhoneFile("Skip/two.bin", "2");
            HttpDocument files = new HttpDocument(_phone.Device.IPAddressPort);
            List<HttpDocumentModel> listed = files.QueryList<HttpDocumentRoot>("/Skip", 0, 100).list;
            List<string> items = new List<string>();
            // SkipCommand is called from inside the item event, so the export stops after naming
            // the first item and two.bin is never written.
            files.SingleTransferItemEvent += name => { items.Add(name); files.SkipCommand(); };

            files.Export(Export("skip"), listed);

            Assert.Equal(new[] { "one.bin" }, items);
            Assert.False(File.Exists(Path.Combine(Export("skip"), "two.bin")));

            // A separate client checks pause: CheckSuspendThread blocks while paused, so the
            // worker must still run after 500 ms and must finish within 5 s of StartCommand.
            HttpDocument paused = new HttpDocument(_phone.Device.IPAddressPort);
            paused.PauseCommand();
            System.Threading.Tasks.Task worker = System.Threading.Tasks.Task.Run(() => paused.CheckSuspendThread());
            Assert.False(worker.Wait(500));
            paused.StartCommand();
            Assert.True(worker.Wait(5000));
        }

        [Fact]
        public void SettingsViewIsOpenedOnThePhone()
        {
            HttpSendActionToDevice.SendSwitchAPPSettingView(_phone.Device.IPAddressPort);

            Assert.Contains("\"settingViewOpened\":1", new HttpReqNetClientExtend().RequestHttpData("http://" + _phone.Device.IPAddressPort + "/applications/permissions", 5000));
        }
    }
}
