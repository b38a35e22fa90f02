/*
 * Manages audio tracks on a device over HTTP. It can delete tracks, erase all audio, export tracks
 * to a local folder, upload local files, page through the track list and fetch albums and
 * thumbnails. Each operation builds its URL from the shared URL manager singleton and
 * `_requestIP`, then hands the request to a base-class helper: `RequestHttpData`,
 * `ExportHttpData`, `ImportHttpData` or `EraseDeviceData`. `Query` gathers the full list by
 * calling `QueryList` again and again, using the `start` field of each reply as the next offset.
 * `Delete` reports progress through the base-class events: one per confirmed track id, then one
 * summary event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;
using AdHttpCommLibrary.Model;
using CommonModelLibrary.Utility;
using HttpLib;
using ToolsHelper.ResultData;
using System.IO;
namespace AdHttpCommLibrary.Communicate.Audio
{
    /// <summary>
    /// http协议bind设备对歌曲的操作类
    /// </summary>
    public class HttpAudio : BaseHttpCommunicate
    {
        #region 接口实现
        /// <summary>
        /// The IP goes to the base constructor, and every URL in this class is formatted with
        /// `_requestIP`.
        /// </summary>
        public HttpAudio(string requestIP) : base(requestIP) { }
        /// <summary>
        /// 删除歌曲列表
        /// </summary>
        /// <param name="deleteObject">删除歌曲列表 List<HttpAudioModel></param>
        /// <returns>最后一次删除请求的返回数据</returns>
        public override string Delete(object deleteObject)
        {
            List<HttpAudioModel> audioModelList = null;
            // The `is` test is false for null as well as for any other type, so both cases return
            // an empty string without sending a request or firing an event.
            if (!(deleteObject is List<HttpAudioModel>))
            {
                LogMessager.Write(string.Format("delete audiolist deleteObject is NULL"), LogMessager.LogMessageType.ERROR);
                return "";
            }
            string jsonStr = "";
            audioModelList = deleteObject as List<HttpAudioModel>;
            try
            {
                // Only the id of each model is sent, so the device identifies tracks purely by id.
                List<HttpAudioDeleteItemTrack> audioDeleteItemList = new List<HttpAudioDeleteItemTrack>();
                foreach (HttpAudioModel audioModel in audioModelList)
                {
                    var requestAudioItem = new HttpAudioDeleteItemTrack();
                    requestAudioItem.id = audioModel.id;
                    audioDeleteItemList.Add(requestAudioItem);
                }
               //一次请求最大支持请求100 首歌曲删除  
                var deletedCount = 0;
                int requestStep = 100;
                // Splits the ids into ceil(n/100) batches; for example 250 ids give 2 full batches
                // plus 1 of 50, making 3 requests.
                int requestCountMax=audioDeleteItemList.Count/requestStep;
                int remainder = audioDeleteItemList.Count % requestStep;
                if (remainder > 0)
                { requestCountMax++; }
                // An empty list gives `requestCountMax` 0, so the loop never runs and the method
                // goes straight to the summary event with counts 0 and 0, returning an empty
                // string.
                for (int i=0;i< requestCountMax;i++)
                {
                    // A fresh root per batch, so each request carries only that batch's ids.
                    HttpAudioDeleteTrack trackRoot =new HttpAudioDeleteTrack();
                    List<HttpAudioDeleteItemTrack> batchItems;
                    // Only the last batch uses the remainder size; when n is an exact multiple of
                    // 100 every batch takes 100.
                    if (i == (requestCountMax - 1) && remainder > 0)
                    {
                        // Batch i starts at index 100*i; with 250 ids the third batch is
                        // `GetRange(200, 50)`.
                        batchItems = audioDeleteItemList.GetRange(requestStep * i, remainder);
                    }
                    else {
                        batchItems = audioDeleteItemList.GetRange(requestStep * i, requestStep);
                    }
                    trackRoot.delAudioData = batchItems;
                    string requestData = SerializerHelper.SerializerObject(trackRoot);
                    // An empty serialization aborts the remaining batches without the final
                    // success event, although earlier batches are already deleted.
                    if (string.IsNullOrEmpty(requestData)) { LogMessager.Write(string.Format("delete audiolist requestData is NULL"), LogMessager.LogMessageType.ERROR); return ""; }
                    string url = string.Format(AdHttpRequestURLManager.getInstence().requestAudioDeleteURL, _requestIP);
                    LogMessager.Write(string.Format("Start Delete audiolist"), LogMessager.LogMessageType.INFO);
                    // Each batch is a separate POST with a 50000 timeout, and `jsonStr` is
                    // overwritten by every reply.
                    jsonStr = RequestHttpData(url, 50000, "POST", requestData);
                    // The reply is expected to be the list of ids the device actually deleted.
                    List<string> delAudioResult = SerializerHelper.DeserializeObject<List<string>>(jsonStr);
                    // Every id the device confirms fires a per-track event as soon as its batch
                    // returns, so the caller can follow progress across batches.
                    if (delAudioResult!=null)
                    {
                        //对已经处理的也 进行回调 统计进度
                        foreach (var audioId in delAudioResult)
                        {
                            OnSingleDeleteADTrackEvent(audioId);
                        }
                    }
                    // A batch whose reply does not parse adds nothing to the success count, and
                    // the loop continues with the next batch.
                    deletedCount += (delAudioResult == null ? 0 : delAudioResult.Count);
                }
                // This fires with true whatever the per-batch outcomes were; 250 requested and 240
                // confirmed gives (true, 240, 250).
                OnSingleTransferSuccessEvent(true, deletedCount, audioDeleteItemList.Count);
            }
            catch (Exception ex)
            {
                // An exception skips the summary event. The method then returns the reply of the
                // last batch that completed, or an empty string if none did.
                LogMessager.WriteInfo("Delete http audiolist exception:" + ex.Message);
            }
            // Only the last batch's reply is returned, not the combined replies.
            return jsonStr;
        }
        /// <summary>
        /// Returns the result of `EraseDeviceData` unchanged and only adds an error log when it is
        /// false.
        /// </summary>
        public override bool EraseDevice()
        {
            var url = string.Format(AdHttpRequestURLManager.getInstence().requestAudioEraseURL, _requestIP);
            LogMessager.WriteInfo("Start EraseDevice HttpAudio");
            var res = EraseDeviceData(url);
            if (!res) LogMessager.Write("EraseDevice HttpAudio Failed", LogMessager.LogMessageType.ERROR);
            return res;
        }
        /// <summary>
        /// 导出歌曲到指定目录
        /// </summary>
        /// <param name="targetPath">导出的目标路径</param>
        /// <param name="exportObject">导出的歌曲文件列表List<HttpAudioModel> </param>
        /// <returns>导出结果</returns>
        public override string Export(string targetPath, object exportObject)
        {
            try
            {
                // `as` yields null for a wrong-typed argument, which the next check treats like an
                // empty list.
                List<HttpAudioModel> audioModelList = exportObject as List<HttpAudioModel>;
                // Wrong-typed, null or empty input returns an empty string without starting a
                // transfer.
                if (audioModelList == null || audioModelList.Count == 0 )
                {
                    LogMessager.Write(string.Format("Export HttpAudio Failed:importFiles is NULL"),LogMessager.LogMessageType.ERROR);
                    return "";
                }
                List<ExportRequestEntity> entityList = new List<ExportRequestEntity>();
                foreach (HttpAudioModel audio in audioModelList)
                {
                    ExportRequestEntity expEntity = new ExportRequestEntity();
                    // The device's display name becomes the local file name, and the track's size
                    // is passed along with it.
                    expEntity.fileName = audio.displayName;
                    expEntity.fileSize = audio.size;
                    // Each entity gets its own download URL built from the IP and the track's
                    // `downloadUrl`, while all entities share the same `targetPath`.
                    string url = string.Format(AdHttpRequestURLManager.getInstence().requestDownloadURL, _requestIP, audio.downloadUrl);
                    expEntity.requestUrl = url;
                    expEntity.ip = _requestIP;
                    expEntity.exportUrl = targetPath;
                    entityList.Add(expEntity);
                }
                LogMessager.Write(string.Format("HttpAudio Start Export"), LogMessager.LogMessageType.INFO);
                // Whatever `ExportHttpData` returns is passed back unchanged.
                return ExportHttpData(targetPath, entityList);
            }
            catch (Exception ex)
            {
                // Any exception while building the entities or exporting returns an empty string.
                LogMessager.Write(string.Format("Export Audio Exception:{0} ",ex.StackTrace),LogMessager.LogMessageType.ERROR);
                return "";
            }
        }
        /// <summary>
        /// 导入指定歌曲到该设备
        /// </summary>
        /// <param name="importObject">导入的歌曲文件路径列表List<String> </param>
        /// <returns>导入结果</returns>
        public override string Import(object importObject)
        {
            try
            {
                List<string> importList = importObject as List<string>;
                if (importList == null || importList.Count == 0)
                {
                    LogMessager.Write(string.Format("Import HttpAudio importList is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }
                List<ImportRequestEntity> entityList = new List<ImportRequestEntity>();
                // The upload URL is the same for every file, so it is built once outside the loop.
                string url = string.Format(AdHttpRequestURLManager.getInstence().requestAudioUploadURL, _requestIP);
                
                foreach (string sourceUrl in importList)
                {
                    ImportRequestEntity importEntity = new ImportRequestEntity();
                    importEntity.requestUrl = url;
                    importEntity.ip = _requestIP;
                    importEntity.sourceUrl = sourceUrl;
                    // `FileInfo.Length` throws `FileNotFoundException` for a missing path. The
                    // catch below then abandons the whole import before any upload starts.
                    FileInfo fileInfo = new FileInfo(sourceUrl);
                    string fileName = fileInfo.Name;
                    string size = fileInfo.Length.ToString();

                    // Every file gets its own generated session id and is uploaded into the same
                    // fixed album id.
                    importEntity.attributes.Add("sessionId", GenerateSessionIdCode(7));
                    importEntity.attributes.Add("albumId", "phonetransfer_audio_albumId");
                    // The file name is URL-encoded because it is sent as a request attribute; the
                    // size is the byte length in decimal.
                    importEntity.attributes.Add("fileName", RequestUrlEncode(fileName));
                    importEntity.attributes.Add("size", size);

                    entityList.Add(importEntity);
                }
                LogMessager.Write(string.Format("HttpAudio Start Import"),LogMessager.LogMessageType.INFO);
                // All entities are collected first and uploaded in one call, so no file is sent
                // until every path has been read.
                return ImportHttpData(entityList);
            }
            catch (Exception ex)
            {
                // On an exception only the stack trace is logged, and the method falls through to
                // return an empty string.
                LogMessager.Write(string.Format("Import HttpAudio Exception:{0} ", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return "";
        }
        /// <summary>
        ///  查询所有歌曲
        /// </summary>
        /// <returns>歌曲列表List<HttpAudioModel></returns>
        public override T Query<T>()
        {
            try
            {
                List<HttpAudioModel> audioList = new List<HttpAudioModel>();
                int startIndex = 0;
                // Pages of 100 tracks. The first request starts at 0, and each later start comes
                // from the previous reply.
                int count = 100;
                do
                {
                    // A null album id asks `QueryList` for tracks across all albums.
                    var page = QueryList<HttpAudioRoot>(null, startIndex, count);
                    // A failed request or a page without a list stops paging, and the tracks
                    // gathered so far are still returned.
                    if (page == null || page.list == null) { break; }
                    startIndex = page.start;
                    page.list.ForEach(p => { audioList.Add(p); });
                } while (startIndex != -1);
                // `Convert.ChangeType` returns a non-`IConvertible` object only when T is exactly
                // its type. Here T must be `List<HttpAudioModel>`, and any other T throws
                // `InvalidCastException`.
                return (T)Convert.ChangeType(audioList, typeof(T));
            }
            catch (Exception)
            {
                // Every exception, including that cast failure, returns default and discards the
                // tracks already collected.
                return default(T);
            }
        }
        /// <summary>
        /// 查询专辑歌曲列表
        /// </summary>
        /// <param name="albumId">专辑Id  albumId为null返回所有专辑下的歌曲</param>
        /// <returns>歌曲分页数据HttpAudioRoot</returns>
        public override T QueryList<T>(string albumId, int start, int count)
        {
            try
            {
                // Negative values return default without a request; a count of 0 is still sent.
                if (start < 0 || count < 0)
                {
                    LogMessager.Write(string.Format("argument error albumId:{0} == start{1} == count{2}", albumId, start, count), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
                var requestModel = new Model.RequestModel.AlbumRequestTrack();
                requestModel.albumId = albumId;
                requestModel.start = start;
                requestModel.count = count;
                var requestData = SerializerHelper.SerializerObject(requestModel);
                if (string.IsNullOrEmpty(requestData)) { LogMessager.Write(string.Format("requestData is NULL"), LogMessager.LogMessageType.ERROR);return default(T); }
                LogMessager.Write(string.Format("Start requestAudioAlbumURL albumId:{0} == count:{1}", albumId,count), LogMessager.LogMessageType.ERROR);
                var url = string.Format(AdHttpRequestURLManager.getInstence().requestAudioListURL, _requestIP);
                // A reply that does not deserialize gives null, which `ChangeType` passes through
                // as null for a reference-type T.
                HttpAudioRoot retAudioList = SerializerHelper.DeserializeObject<HttpAudioRoot>(RequestHttpData(url, 50000, "POST", requestData));
                // T must be `HttpAudioRoot` exactly, as `Query` requests; otherwise the cast
                // throws and the catch returns default.
                return (T)Convert.ChangeType(retAudioList, typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpAudio requestAudioAlbumURL Exception:{0}", ex.StackTrace),
                LogMessager.LogMessageType.ERROR);
                return default(T);
            }
        }
        public override void StopQuery()
        {

        }
        /// <summary>
        /// Plain GET with an empty body; a reply that does not parse returns null.
        /// </summary>
        public T RequestAudioAlbumList<T>()
        {
            try
            {
                var url = string.Format(AdHttpRequestURLManager.getInstence().requestAudioAlbumURL, _requestIP);
                LogMessager.Write(string.Format("Start requestAudioAlbumURL"), LogMessager.LogMessageType.ERROR);
                // Uses a 10000 timeout, shorter than the 50000 used by the list and delete
                // requests.
                var queryAudioAlbumResult = SerializerHelper.DeserializeObject<List<HttpAudioAlbumModel>>(RequestHttpData(url, 10000, "GET", ""));
                // T must be exactly `List<HttpAudioAlbumModel>`, or `ChangeType` throws and
                // default is returned.
                return (T)Convert.ChangeType(queryAudioAlbumResult, typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("requestAudioAlbumURL Exception:{0}", ex.StackTrace),
                LogMessager.LogMessageType.ERROR);
                return default(T);
            }
        }
        /// <summary>
        /// 查询歌曲缩略图
        /// </summary>
        /// <param name="audio">歌曲，带thumbnailUrl</param>
        /// <returns>缩略图</returns>
        public byte[] QueryAudioArtWork(HttpAudioModel audio)
        {
            byte[] audioArtWork = null;
            try
            {
                // The thumbnail URL combines the IP with the track's `thumbnailUrl`. A null
                // `audio` throws here and is caught, so the result stays null.
                var url = string.Format(AdHttpRequestURLManager.getInstence().requestAudioThumbnailURL, _requestIP, audio.thumbnailUrl);
                audioArtWork = RequestHttpByteData(url, 10000, "Get", "");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query http videoArtWork exception:" + ex.Message);
            }
            // Null means the request failed or threw; otherwise the caller gets the raw image
            // bytes.
            return audioArtWork;
        }
        #endregion
    }
}
