// The phone app stand-in's data service: contacts, call log, messages and calendar events kept in
// memory as they are imported, edited and deleted; music, videos, ringtones, books, documents and
// installed apps as files in the storage folder. Lists page by start and count and answer start -1
// on the last page.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using QRCoder;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace PhoneApp
{
    static class Data
    {
        static readonly object Lock = new object();
        static readonly Dictionary<string, List<JsonObject>> Records = new Dictionary<string, List<JsonObject>>();
        static int NextId = 1;
        static bool IsDefaultSmsApp;
        static int SettingViewCount;
        static string Storage;

        static readonly Dictionary<string, string[]> Types = new Dictionary<string, string[]>
        {
            ["audio"] = new[] { "mp3", "m4a", "aac", "ogg", "wav", "flac", "amr" },
            ["video"] = new[] { "mp4", "3gp", "mkv", "avi", "mov", "webm" },
            ["image"] = new[] { "jpg", "jpeg", "png", "gif", "bmp", "webp" },
            ["book"] = new[] { "epub", "pdf", "txt", "mobi", "azw3" },
            ["document"] = new[] { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf", "txt" },
            ["zip"] = new[] { "zip", "rar", "7z" },
            ["apk"] = new[] { "apk" },
        };

        public static void Map(WebApplication app, string storage)
        {
            Storage = Path.GetFullPath(storage);
            Records["messages"] = new List<JsonObject>();
            Records["apps"] = new List<JsonObject>();
            Records["calendars"] = new List<JsonObject> { new JsonObject { ["id"] = "1", ["accountName"] = "Phone", ["displayName"] = "Calendar" } };

            MapRecords(app, "contacts", "insert", "update", "delete", "delContact");
            MapRecords(app, "calllogs", "insert", null, "delete", "delCalllog");
            MapRecords(app, "calendars", "insertEvent", "updateEvent", "deleteEvent", "delCalendar", "events");
            app.MapPost("/calendars/getList", async (HttpRequest r) => Page(List("calendars"), await Body(r)));
            app.MapPost("/calendars/events", async (HttpRequest r) =>
            {
                JsonNode body = await Body(r);
                string calendarId = (string)body["calendarId"];
                return Page(List("events").Where(e => (string)e["calendarId"] == calendarId), body);
            });
            app.MapGet("/contacts/photo", (string id) => Photo(id));
            app.MapPost("/contacts/photo", (string id) => Photo(id));

            app.MapPost("/messages/getList", async (HttpRequest r) => Page(List("messages"), await Body(r)));
            app.MapPost("/messages/insert", async (HttpRequest r) =>
            {
                JsonObject thread = (JsonObject)await Body(r);
                lock (Lock)
                {
                    int threadId = NextId++;
                    thread["id"] = threadId;
                    foreach (JsonNode message in (thread["messageList"] as JsonArray) ?? new JsonArray())
                    {
                        message["_id"] = NextId++;
                        message["thread_id"] = threadId;
                    }
                    Records["messages"].Add(thread);
                }
                return Program.Json(new JsonObject { ["result"] = true });
            });
            app.MapPost("/messages/delete", async (HttpRequest r) => DeleteMessages(await Body(r)));
            app.MapPost("/messages/isDefaultApp", () => Program.Json(new JsonObject { ["isDefaultSMSApp"] = IsDefaultSmsApp, ["needResetSMSApp"] = IsDefaultSmsApp, ["surpportSMS"] = true }));
            // This stub becomes the default SMS app at once; on Android the switch happens only
            // after the user confirms it in a system prompt.
            app.MapPost("/messages/setDefaultApp", () => { IsDefaultSmsApp = true; return Program.Json(new JsonObject { ["setDefaultSMSApp"] = true }); });
            app.MapPost("/messages/resetDefaultApp", () => { IsDefaultSmsApp = false; return Program.Json(new JsonObject { ["resetDefaultSMSApp"] = true }); });
            app.MapPost("/messages/postUploadFile", async (HttpRequest r) => await Upload(r, ".mms"));
            app.MapMethods("/messages/eraseDevice", new[] { "DELETE", "POST" }, () => Erase("messages"));

            app.MapPost("/applications/getList", async (HttpRequest r) => Page(List("apps"), await Body(r)));
            app.MapPost("/applications/postUploadFile", async (HttpRequest r) =>
            {
                string path = await Save(r, ".apps");
                return path == null ? Results.BadRequest() : Install(path);
            });
            app.MapPost("/applications/uninstall", async (HttpRequest r) =>
            {
                string packageName = (string)(await Body(r))["packageName"];
                JsonObject installed = List("apps").FirstOrDefault(a => (string)a["packageName"] == packageName);
                if (installed != null)
                {
                    lock (Lock) { Records["apps"].RemoveAll(a => (string)a["packageName"] == packageName); }
                    File.Delete(Full(Uri.UnescapeDataString((string)installed["downloadUrl"])));
                }
                return Program.Json(new JsonObject { ["result"] = installed != null ? "OK" : "NotInstalled" });
            });
            // Answers with a QR image of the package name instead of an icon; on Android an app's
            // icon comes from its APK.
            app.MapGet("/applications/icon", (string id) => List("apps").Any(a => (string)a["packageName"] == id)
                ? Results.Bytes(new PngByteQRCode(new QRCodeGenerator().CreateQrCode(id, QRCodeGenerator.ECCLevel.L)).GetGraphic(2), "image/png")
                : Results.NotFound());
            // Opening the app's settings view is recorded; GET tells how often it was asked for.
            app.MapPost("/applications/permissions", () => { SettingViewCount++; return Program.Json(new JsonObject { ["available"] = true }); });
            app.MapGet("/applications/permissions", () => Program.Json(new JsonObject { ["settingViewOpened"] = SettingViewCount }));

            MapMedia(app, "audios", "audio", "Music", false);
            MapMedia(app, "videos", "video", "Movies", true);
            app.MapPost("/ringtones/getList", async (HttpRequest r) => Page(Files("Ringtones", "audio").Select(f => Ringtone(f)), await Body(r)));

            app.MapGet("/files/download", (string id) =>
            {
                string path = Full(id);
                if (!File.Exists(path)) path = Path.Combine(Storage, ".mms", Path.GetFileName(id));
                return File.Exists(path) ? Results.File(path, "application/octet-stream") : Results.NotFound();
            });
            app.MapPost("/files/getList", async (HttpRequest r) =>
            {
                JsonNode body = await Body(r);
                string folder = Full((string)body["parentId"] ?? "/");
                if (!Directory.Exists(folder)) return Results.NotFound();
                return Page(Visible(Directory.EnumerateFileSystemEntries(folder)).Select(Document), body);
            });
            app.MapPost("/files/search", async (HttpRequest r) =>
            {
                JsonNode body = await Body(r);
                string keyword = (string)body["keyword"] ?? "";
                string type = (string)body["type"];
                return Page(Files("", type == "all" ? null : type).Where(f => Path.GetFileName(f).Contains(keyword, StringComparison.OrdinalIgnoreCase)).Select(Document), body);
            });
            app.MapPost("/files/createFolder", async (HttpRequest r) =>
            {
                JsonNode body = await Body(r);
                string path = Path.Combine(Full((string)body["parentId"] ?? "/"), (string)body["fileName"]);
                Directory.CreateDirectory(path);
                return Program.Json(Document(path));
            });
            app.MapPost("/files/rename", async (HttpRequest r) =>
            {
                JsonNode body = await Body(r);
                string from = Full((string)body["oriPath"]);
                return Move(from, Path.Combine(Path.GetDirectoryName(from), (string)body["desPath"]));
            });
            app.MapPost("/files/move", async (HttpRequest r) =>
            {
                JsonNode body = await Body(r);
                string from = Full((string)body["oriPath"]);
                return Move(from, Path.Combine(Full((string)body["desPath"]), Path.GetFileName(from)));
            });
            app.MapPost("/files/delete", async (HttpRequest r) =>
                Program.Json(new JsonArray(Ids(await Body(r), "delFileData", "fileId").Where(id => DeletePath(Full(id))).Select(id => (JsonNode)id).ToArray())));
            app.MapPost("/files/postUploadFile", async (HttpRequest r) =>
            {
                string fileType = r.Headers["fileType"];
                string parent = fileType == "book" ? "Books" : fileType == "contactHeadImage" ? ".contactHeadImage" : Uri.UnescapeDataString(((string)r.Headers["parentId"] ?? "").Replace('+', ' '));
                return await Upload(r, parent);
            });
        }

        /// <summary>
        /// Insert, update, delete, list and erase of one kind of record kept in memory.
        /// </summary>
        static void MapRecords(WebApplication app, string kind, string insert, string update, string delete, string deleteList, string store = null)
        {
            store = store ?? kind;
            Records[store] = new List<JsonObject>();
            if (store == kind)
            {
                app.MapPost("/" + kind + "/getList", async (HttpRequest r) => Page(List(kind), await Body(r)));
            }
            app.MapPost("/" + kind + "/" + insert, async (HttpRequest r) =>
            {
                JsonObject record = Record(kind, (JsonObject)await Body(r));
                lock (Lock)
                {
                    record["id"] = (NextId++).ToString();
                    if (kind == "contacts") record["rowContactId"] = record["id"].ToString();
                    Records[store].Add(record);
                }
                return Program.Json(record.DeepClone());
            });
            if (update != null)
            {
                app.MapPost("/" + kind + "/" + update, async (HttpRequest r) =>
                {
                    JsonObject record = Record(kind, (JsonObject)await Body(r));
                    lock (Lock)
                    {
                        int index = Records[store].FindIndex(e => (string)e["id"] == (string)record["id"]);
                        if (index < 0) return Results.NotFound();
                        Records[store][index] = record;
                    }
                    return Program.Json(record.DeepClone());
                });
            }
            app.MapPost("/" + kind + "/" + delete, async (HttpRequest r) =>
            {
                List<string> ids = Ids(await Body(r), deleteList, "id");
                List<string> deleted = new List<string>();
                lock (Lock)
                {
                    foreach (string id in ids)
                    {
                        if (Records[store].RemoveAll(e => (string)e[kind == "contacts" ? "rowContactId" : "id"] == id) > 0) deleted.Add(id);
                    }
                }
                return Program.Json(new JsonArray(deleted.Select(d => (JsonNode)d).ToArray()));
            });
            app.MapMethods("/" + kind + "/eraseDevice", new[] { "DELETE", "POST" }, () => Erase(store));
        }

        /// <summary>
        /// What the phone keeps of an imported record: a call log entry is stored in its list shape.
        /// </summary>
        static JsonObject Record(string kind, JsonObject body)
        {
            if (kind == "contacts" && !string.IsNullOrEmpty((string)body["headImage"]?["value"]))
            {
                body["isImage"] = File.Exists(Path.Combine(Storage, ".contactHeadImage", (string)body["headImage"]["value"]));
            }
            if (kind != "calllogs" || body.ContainsKey("phoneNumber")) return body;
            return new JsonObject { ["id"] = body["id"]?.DeepClone(), ["date"] = body["date"]?.DeepClone(), ["phoneNumber"] = body["number"]?.DeepClone(), ["type"] = body["type"]?.DeepClone(), ["cachedName"] = null, ["duration"] = body["duration"]?.DeepClone() };
        }

        static IResult Photo(string id)
        {
            JsonObject contact = List("contacts").FirstOrDefault(c => (string)c["id"] == id);
            string name = (string)contact?["headImage"]?["value"];
            string path = name == null ? null : Path.Combine(Storage, ".contactHeadImage", Path.GetFileName(name));
            return path != null && File.Exists(path) ? Results.File(path, "image/jpeg") : Results.NotFound();
        }

        static IResult DeleteMessages(JsonNode body)
        {
            JsonObject result = new JsonObject { ["sms_ids"] = new JsonArray(), ["mms_ids"] = new JsonArray(), ["threads_ids"] = new JsonArray() };
            lock (Lock)
            {
                List<JsonObject> threads = Records["messages"];
                foreach (JsonNode id in (body["threads_ids"] as JsonArray) ?? new JsonArray())
                {
                    if (threads.RemoveAll(t => t["id"].ToString() == (string)id) > 0) ((JsonArray)result["threads_ids"]).Add((string)id);
                }
                foreach (string list in new[] { "sms_ids", "mms_ids" })
                {
                    foreach (JsonNode id in (body[list] as JsonArray) ?? new JsonArray())
                    {
                        foreach (JsonObject thread in threads)
                        {
                            JsonArray messages = thread["messageList"] as JsonArray;
                            JsonNode message = messages?.FirstOrDefault(m => m["_id"].ToString() == (string)id);
                            if (message != null && messages.Remove(message)) ((JsonArray)result[list]).Add((string)id);
                        }
                    }
                }
                threads.RemoveAll(t => (t["messageList"] as JsonArray)?.Count == 0);
            }
            return Program.Json(result);
        }

        /// <summary>
        /// Albums (folders holding that kind of file), lists, delete, erase and thumbnails of music
        /// or videos.
        /// </summary>
        static void MapMedia(WebApplication app, string kind, string type, string root, bool isVideo)
        {
            app.MapMethods("/" + kind + "/albums", new[] { "GET", "POST" }, () => Program.Json(new JsonArray(Files("", type).GroupBy(Path.GetDirectoryName).Select(g => (JsonNode)new JsonObject
            {
                ["albumId"] = Rel(g.Key),
                ["name"] = Path.GetFileName(g.Key),
                ["count"] = g.Count(),
                ["canDelete"] = true,
                ["canDeleteBucket"] = true,
                ["canImport"] = true,
                ["thumbnailUrl"] = Uri.EscapeDataString(Rel(g.First())),
            }).ToArray())));
            app.MapPost("/" + kind + "/getList", async (HttpRequest r) =>
            {
                JsonNode body = await Body(r);
                string albumId = (string)body["albumId"];
                IEnumerable<JsonNode> items = Files(albumId ?? "", type).Where(f => albumId == null || Path.GetDirectoryName(f) == Full(albumId)).Select(f => Media(f, isVideo));
                if (!isVideo) return Page(items, body);
                JsonObject page = (JsonObject)Paged(items, body);
                page.Remove("start");
                return Program.Json(page);
            });
            app.MapPost("/" + kind + "/delete", async (HttpRequest r) =>
                Program.Json(new JsonArray(Ids(await Body(r), isVideo ? "delVideoData" : "delAudioData", "id").Where(id => DeletePath(Full(id))).Select(id => (JsonNode)id).ToArray())));
            app.MapMethods("/" + kind + "/eraseDevice", new[] { "DELETE", "POST" }, () =>
            {
                foreach (string file in Files("", type)) File.Delete(file);
                return Program.Json(new JsonObject { ["result"] = "OK", ["type"] = kind });
            });
            app.MapPost("/" + kind + "/postUploadFile", async (HttpRequest r) =>
            {
                string albumId = r.Headers["albumId"];
                return await Upload(r, Directory.Exists(Full(albumId ?? "")) && !string.IsNullOrEmpty(albumId) ? albumId : Path.Combine(root, albumId ?? ""));
            });
            app.MapGet("/" + kind + "/thumbnail/{id}", (string id) => Thumbnail(Uri.UnescapeDataString(id)));
            app.MapGet("/" + kind + "/thumbnail", (string id) => Thumbnail(id));
        }

        /// <summary>
        /// A media file's picture: an image beside it with the same name, or the folder's cover.
        /// </summary>
        static IResult Thumbnail(string id)
        {
            string file = Full(id);
            string folder = Path.GetDirectoryName(file);
            string picture = new[] { ".jpg", ".png" }.SelectMany(e => new[] { Path.ChangeExtension(file, e), Path.Combine(folder, "cover" + e) }).FirstOrDefault(File.Exists);
            return picture != null ? Results.File(picture, "image/" + Path.GetExtension(picture).TrimStart('.')) : Results.NotFound();
        }

        static JsonNode Media(string file, bool isVideo)
        {
            FileInfo info = new FileInfo(file);
            string folder = Rel(info.DirectoryName);
            JsonObject media = new JsonObject
            {
                ["id"] = Rel(file),
                ["name"] = info.Name,
                ["albumId"] = folder,
                ["url"] = "/" + Rel(file),
                ["size"] = info.Length,
                ["thumbnailUrl"] = Uri.EscapeDataString(Rel(file)),
                ["downloadUrl"] = Uri.EscapeDataString(Rel(file)),
            };
            if (isVideo)
            {
                media["createTime"] = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeMilliseconds();
                media["duration"] = 0.0;
            }
            else
            {
                media["artist"] = "";
                media["album"] = info.Directory.Name;
                media["duration"] = 0;
                media["mimetype"] = "audio/" + info.Extension.TrimStart('.');
            }
            return media;
        }

        static JsonNode Ringtone(string file)
        {
            FileInfo info = new FileInfo(file);
            return new JsonObject
            {
                ["id"] = Rel(file),
                ["displayName"] = info.Name,
                ["title"] = Path.GetFileNameWithoutExtension(file),
                ["data"] = "/" + Rel(file),
                ["size"] = info.Length,
                ["mime_type"] = "audio/" + info.Extension.TrimStart('.'),
                ["downloadUrl"] = Uri.EscapeDataString(Rel(file)),
            };
        }

        static JsonObject Document(string path)
        {
            bool isFolder = Directory.Exists(path);
            FileSystemInfo info = isFolder ? new DirectoryInfo(path) : new FileInfo(path);
            return new JsonObject
            {
                ["fileName"] = info.Name,
                ["parentId"] = "/" + Rel(Path.GetDirectoryName(path)),
                ["fileId"] = "/" + Rel(path),
                ["size"] = isFolder ? 0 : ((FileInfo)info).Length,
                ["folder"] = isFolder,
                ["createTime"] = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeMilliseconds(),
                ["mimeType"] = isFolder ? "folder" : "application/" + info.Extension.TrimStart('.'),
                ["downloadUrl"] = Uri.EscapeDataString(Rel(path)),
            };
        }

        /// <summary>
        /// Saves the request body under the folder as the fileName header (URL-encoded) says, and
        /// answers with the saved file.
        /// </summary>
        static async Task<IResult> Upload(HttpRequest request, string folder)
        {
            string path = await Save(request, folder);
            return path == null ? Results.BadRequest() : Program.Json(Document(path));
        }

        static async Task<string> Save(HttpRequest request, string folder)
        {
            string name = Path.GetFileName(Uri.UnescapeDataString(((string)request.Headers["fileName"] ?? "").Replace('+', ' ')));
            if (string.IsNullOrEmpty(name)) return null;
            string path = Path.Combine(Full(folder), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            {
                await request.Body.CopyToAsync(file);
            }
            return path;
        }

        /// <summary>
        /// Installs an uploaded APK, replacing an app of the same package, and answers with the app.
        /// </summary>
        static IResult Install(string path)
        {
            // The stub makes the package name from the file name, so "My App.apk" gives
            // "com.standin.myapp", and reads nothing else from the file. Android takes the package
            // name and version from the APK's manifest, so here two files of one app with
            // different names become two apps.
            string appName = Path.GetFileNameWithoutExtension(path);
            JsonObject app = new JsonObject
            {
                ["flage"] = 0,
                ["name"] = appName,
                ["packageName"] = "com.standin." + new string(appName.ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray()),
                ["size"] = new FileInfo(path).Length,
                ["url"] = "/data/app/" + Path.GetFileName(path),
                ["versionCod"] = 1,
                ["versionName"] = "1.0",
                ["downloadUrl"] = Uri.EscapeDataString(Rel(path)),
            };
            app["thumbnailUrl"] = (string)app["packageName"];
            lock (Lock)
            {
                Records["apps"].RemoveAll(a => (string)a["packageName"] == (string)app["packageName"]);
                Records["apps"].Add(app);
            }
            return Program.Json(app.DeepClone());
        }

        static IResult Move(string from, string to)
        {
            if (Directory.Exists(from)) Directory.Move(from, to);
            else if (File.Exists(from)) File.Move(from, to);
            else return Results.NotFound();
            return Program.Json(Document(to));
        }

        static bool DeletePath(string path)
        {
            if (Directory.Exists(path)) Directory.Delete(path, true);
            else if (File.Exists(path)) File.Delete(path);
            else return false;
            return true;
        }

        static IResult Erase(string store)
        {
            lock (Lock) { Records[store].Clear(); }
            return Program.Json(new JsonObject { ["result"] = "OK", ["type"] = store });
        }

        static List<JsonObject> List(string store)
        {
            lock (Lock)
            {
                return Records[store].Select(r => (JsonObject)r.DeepClone()).ToList();
            }
        }

        static IResult Page(IEnumerable<JsonNode> items, JsonNode request)
        {
            return Program.Json(Paged(items, request));
        }

        static JsonNode Paged(IEnumerable<JsonNode> items, JsonNode request)
        {
            int start = (int?)request["start"] ?? 0;
            int count = (int?)request["count"] ?? 100;
            List<JsonNode> all = items.ToList();
            return new JsonObject
            {
                ["list"] = new JsonArray(all.Skip(start).Take(count).ToArray()),
                ["start"] = start + count < all.Count ? start + count : -1,
            };
        }

        static List<string> Ids(JsonNode body, string list, string key)
        {
            return ((body[list] as JsonArray) ?? new JsonArray()).Select(i => (string)i[key]).ToList();
        }

        static async Task<JsonNode> Body(HttpRequest request)
        {
            string text = await new StreamReader(request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text);
        }

        /// <summary>
        /// Files of a type (all types when null) under a folder of the storage, hidden folders left
        /// out, and ringtones out of the music.
        /// </summary>
        static IEnumerable<string> Files(string folder, string type)
        {
            string root = Full(folder);
            if (!Directory.Exists(root)) return Enumerable.Empty<string>();
            return Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
                .Where(f => !Rel(f).Split('/').Any(p => p.StartsWith(".")) && (type != "audio" || folder == "Ringtones" || !Rel(f).StartsWith("Ringtones/")))
                .Where(f => type == null || (Types.ContainsKey(type) && Types[type].Contains(Path.GetExtension(f).TrimStart('.').ToLowerInvariant())))
                .OrderBy(f => f, StringComparer.Ordinal);
        }

        static IEnumerable<string> Visible(IEnumerable<string> entries)
        {
            return entries.Where(e => !Path.GetFileName(e).StartsWith(".")).OrderBy(e => e, StringComparer.Ordinal);
        }

        static string Rel(string path)
        {
            string rel = Path.GetRelativePath(Storage, path).Replace('\\', '/');
            return rel == "." ? "" : rel;
        }

        /// <summary>
        /// A phone path ("/Music/a.mp3" or "Music/a.mp3") inside the storage folder.
        /// </summary>
        static string Full(string id)
        {
            string path = Path.GetFullPath(Path.Combine(Storage, (id ?? "").TrimStart('/')));
            if (!path.StartsWith(Storage)) throw new UnauthorizedAccessException(id);
            return path;
        }
    }
}
