/*
 * Wraps the phone app's video endpoints: each method fills a format string from
 * AdHttpRequestURLManager with the device IP, sends the request through the base class helpers and
 * parses the reply with SerializerHelper. Queries return typed lists through Convert.ChangeType.
 * Export and Import turn video models or local paths into request entities and then block inside
 * ExportHttpData or ImportHttpData, which share the base pause and skip state, so a skip from
 * another thread can end them. Failures are logged rather than thrown, leaving null, empty strings
 * or false as the result.
 */
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.Model.RequestModel;
using CommonModelLibrary.Utility;
using HttpLib;
using System;
using System.Collections.Generic;
using System.IO;
using ToolHelper.FileNameTools;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;

namespace AdHttpCommLibrary.Communicate.Video
{
    /// <summary>
    /// Video client: lists albums and videos, copies videos to and from the computer, deletes them
    /// in batches, fetches thumbnails and erases video data on the phone.
    /// </summary>
    public class HttpVideo : BaseHttpCommunicate
    {
        public HttpVideo(string ip) : base(ip)
        {
        }


        /// <summary>
        /// T must be exactly List&lt;HttpVideoAlbumModel&gt;: Convert.ChangeType returns a
        /// non-IConvertible value only when its type matches, and otherwise throws
        /// InvalidCastException, which reaches the caller because the conversion sits outside the
        /// try.
        /// </summary>
        public override T Query<T>()
        {
            List<HttpVideoAlbumModel> resultVideoAlbumList = null;

            //http://TP_IP:8888/videos/albums
            string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestVideoAlbumURL, _requestIP);

            LogMessager.Write(string.Format("Start Query Video"), LogMessager.LogMessageType.ERROR);
            try
            {

                // The body is empty; a 10-second timeout applies, and the request is retried once
                // if the helper answers "001".
                string videoAlbumResult = RequestHttpData(requestURL, 1000 * 10, "POST", "", true);
                // An empty or malformed reply either throws into the catch or yields null, and
                // both leave the list null.
                resultVideoAlbumList = SerializerHelper.DeserializeObject<List<HttpVideoAlbumModel>>(videoAlbumResult);
                if (resultVideoAlbumList != null)
                {
                    LogMessager.WriteInfo("Query Video videoalbumlist:" + resultVideoAlbumList.Count);
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query http video exception:" + ex.Message);

            }

            // On any failure this goes through ChangeType with null, which gives null when T is a
            // reference type.
            return (T)Convert.ChangeType(resultVideoAlbumList, typeof(T));
        }


        /// <summary>
        /// albumId, start and count page through one album; the same exact-type rule as Query
        /// applies, here for List&lt;HttpVideoModel&gt;.
        /// </summary>
        public override T QueryList<T>(string albumId, int start, int count)
        {
            // Bad arguments are logged and yield default(T) without contacting the phone.
            if (string.IsNullOrEmpty(albumId) || start < 0 || count < 0)
            {
                LogMessager.Write(string.Format("videolist argument error albumId:{0} ==" +
                    " start{1} == count{2}", albumId, start, count), LogMessager.LogMessageType.ERROR);
                return default(T);
            }
            List<HttpVideoModel> resultVideoList = null;
            AlbumRequestTrack requestEntity = new AlbumRequestTrack();
            requestEntity.albumId = albumId;
            requestEntity.start = start;
            requestEntity.count = count;
            try
            {
                // An empty serialization returns default(T) from inside the try, before any
                // request is sent.
                string requestData = SerializerHelper.SerializerObject(requestEntity);
                if (string.IsNullOrEmpty(requestData))
                {
                    LogMessager.Write(string.Format("videolist requestData is NULL"), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }

                //http://TP_IP:8888/videos/getList


                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestVideoListURL, _requestIP);

                LogMessager.Write(string.Format("Start Query VideoList"), LogMessager.LogMessageType.ERROR);
                string videoListResult = RequestHttpData(requestURL, 1000 * 10, "POST", requestData, true);

                HttpVideoModelList result = SerializerHelper.DeserializeObject<HttpVideoModelList>(videoListResult);
                // A reply without a list leaves resultVideoList null, so the caller cannot tell an
                // empty album from a failed request.
                if (result != null && result.list != null)
                {
                    resultVideoList = result.list;
                    LogMessager.WriteInfo("Query Video VideoList:" + result.list.Count);

                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query http videolist exception:" + ex.Message);

            }

            return (T)Convert.ChangeType(resultVideoList, typeof(T));
        }

        /// <summary>
        /// Returns whatever ExportHttpData reports, or "" for a bad argument or an exception; the
        /// call blocks until every download finishes or a skip cancels it.
        /// </summary>
        public override string Export(string targetPath, object exportObject)
        {
            try
            {
                // A null argument or any type other than List<HttpVideoModel> becomes null here
                // and ends the call with "".
                List<HttpVideoModel> exportFiles = exportObject as List<HttpVideoModel>;
                if (exportFiles == null || exportFiles.Count == 0)
                {
                    LogMessager.Write(string.Format("Export HttpVideo Failed:importFiles is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }

                List<ExportRequestEntity> httpExports = new List<ExportRequestEntity>();
                foreach (HttpVideoModel item in exportFiles)
                {

                    ExportRequestEntity exportRequest = new ExportRequestEntity();
                    // The name and size reported by the phone go to the download helper unchanged.
                    exportRequest.fileName = item.name;
                    exportRequest.fileSize = item.size;

                    // The download URL is built from the device IP and each video's downloadUrl;
                    // every entry shares the same target folder.
                    string exportUrl = string.Format(AdHttpRequestURLManager.getInstence().requestDownloadURL, _requestIP, item.downloadUrl);
                    exportRequest.requestUrl = exportUrl;
                    exportRequest.ip = _requestIP;
                    // Both the entity and the ExportHttpData call receive the same target folder.
                    exportRequest.exportUrl = targetPath;
                    httpExports.Add(exportRequest);
                }

                return ExportHttpData(targetPath, httpExports);


            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Export HttpVideo Exception:{0} ", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return "";
        }

        /// <summary>
        /// Replaces only the file-name part with a valid name and keeps the folder; if the name is
        /// empty or anything throws, the input comes back unchanged.
        /// </summary>
        private string FilterFileName(string target)
        {
            // For example "C:\videos\a.mp4" splits into "C:\videos" and "a.mp4". A path ending in
            // a separator has an empty file name, so it is returned as is.
            string result = "";
            string folderName = "";
            string fileName = "";
            try
            {
                folderName = Path.GetDirectoryName(target);
                fileName = Path.GetFileName(target);

                if (!string.IsNullOrEmpty(fileName))
                {
                    fileName = FileNameTool.GetValidFileName(fileName);

                    // A bare name with no folder gives an empty folderName, and Path.Combine then
                    // returns the cleaned name alone.
                    result = Path.Combine(folderName, fileName);
                }
                else
                {
                    result = target;
                }
            }
            catch (Exception)
            {
                result = target;
            }

            return result;
        }

        /// <summary>
        /// importObject must be a List&lt;string&gt; of local file paths; it returns what
        /// ImportHttpData reports, or "" on a bad argument or any exception.
        /// </summary>
        public override string Import(object importObject)
        {


            try
            {
                //http://TP_IP:8888/videos/postUploadFile
                List<string> importList = importObject as List<string>;

                if (importList == null || importList.Count == 0)
                {
                    LogMessager.Write(string.Format("Import HttpDocument importList is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }
                List<ImportRequestEntity> httpImports = new List<ImportRequestEntity>();
                // One upload URL is shared by every file; the attributes added per entry are what
                // tell the files apart.
                string url = string.Format(AdHttpRequestURLManager.getInstence().requestVideoUploadURL, _requestIP);
                foreach (string item in importList)
                {

                    ImportRequestEntity importRequest = new ImportRequestEntity();
                    importRequest.requestUrl = url;
                    importRequest.ip = _requestIP;
                    // sourceUrl holds the local path the upload helper reads from, not a URL.
                    importRequest.sourceUrl = item;

                    // FileInfo.Length throws for a missing file, and the catch below then drops
                    // the whole batch, returning "".
                    FileInfo fileInfo = new FileInfo(item);
                    // Name has no directory part, so only the bare file name is sent to the phone.
                    string name = fileInfo.Name;
                    string size = fileInfo.Length.ToString();

                    // Every file gets its own random seven-character session id.
                    importRequest.attributes.Add("sessionId", GenerateSessionIdCode(7));
                    // All uploads go into this one fixed album id, whatever album the video came
                    // from.
                    importRequest.attributes.Add("albumId", "phonetransfer_video_albumId");
                    // HttpUtility.UrlEncode also turns spaces into "+" and escapes non-ASCII
                    // characters in the name.
                    importRequest.attributes.Add("fileName", RequestUrlEncode(name));
                    // Size is the file length in bytes as a decimal string.
                    importRequest.attributes.Add("size", size);

                    httpImports.Add(importRequest);

                }

                // Blocks until all uploads finish or SkipCommand cancels the transfer registered
                // in the base class.
                return ImportHttpData(httpImports);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Import HttpDocument Exception:{0} ", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }

            return "";
        }

        /// <summary>
        /// Returns the reply to the last batch only; a failure in an earlier batch is overwritten.
        /// Anything other than a List&lt;HttpVideoModel&gt; gives "" without any request.
        /// </summary>
        public override string Delete(object deleteObject)
        {
            List<HttpVideoModel> videoList = null;
            if (!(deleteObject is List<HttpVideoModel>))
            {
                return "";
            }
            string errorCode = "";
            videoList = deleteObject as List<HttpVideoModel>;
            try
            {
                // Only the id is copied; the delete request carries nothing else about each video.
                List<HttpDeleteVideoModel> deleteVideoList = new List<HttpDeleteVideoModel>();
                foreach (HttpVideoModel item in videoList)
                {
                    HttpDeleteVideoModel deleteItem = new HttpDeleteVideoModel();
                    deleteItem.id = item.id;
                    deleteVideoList.Add(deleteItem);
                }
                #region 删除分组
                // Ids are sent in groups of at most 100; for example 250 videos make three
                // requests of 100, 100 and 50.
                int dataGroupCount = 100;
                // Integer division counts the full groups: for 250 ids this gives 2, with
                // leftCount 50 adding a third. For exactly 200 ids leftCount is 0, so there are
                // two full groups. An empty list makes no request and returns "".
                int groupCount = deleteVideoList.Count / dataGroupCount;
                int leftCount = deleteVideoList.Count % dataGroupCount;
                if (leftCount > 0)
                {
                    groupCount++;
                }

                for (int i = 0; i < groupCount; i++)
                {
                    HttpDeleteVideoList deleteRequest = new HttpDeleteVideoList();
                    List<HttpDeleteVideoModel> batch;
                    // Only the last group can be short, and only when there is a remainder.
                    if (i == groupCount - 1 && leftCount > 0)
                    {
                        batch = deleteVideoList.GetRange(dataGroupCount * i, leftCount);
                    }
                    else
                    {
                        batch = deleteVideoList.GetRange(dataGroupCount * i, dataGroupCount);
                    }
                    deleteRequest.delVideoData = batch;
                    string requestData = SerializerHelper.SerializerObject(deleteRequest);
                    if (string.IsNullOrEmpty(requestData))
                    {
                        LogMessager.Write(string.Format("delete videolist requestData is NULL"), LogMessager.LogMessageType.ERROR);
                        // Stops at the first batch that cannot be serialized, so batches already
                        // sent stay deleted.
                        return "";
                    }
                    // The URL is the same on every pass; it is rebuilt inside the loop.
                    string url = string.Format(AdHttpRequestURLManager.getInstence().requestVideoDelURL, _requestIP);

                    LogMessager.Write(string.Format("Start Delete VideoList"), LogMessager.LogMessageType.ERROR);
                    // Uses a 50-second timeout and the default single retry. If a later batch
                    // throws, the catch keeps the reply of the last batch that completed.
                    errorCode = RequestHttpData(url, 1000 * 50, "POST", requestData);
                }
                #endregion
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Delete http videolist exception:" + ex.Message);

            }


            return errorCode;
        }


        /// <summary>
        /// Only CJK characters in thumbnailUrl are encoded, so its slashes keep their place in the
        /// path. A null video, or any other error, is logged and gives null.
        /// </summary>
        public byte[] QueryVideoArtWork(HttpVideoModel video)
        {

            byte[] result = null;
            try
            {
                //http://TP_IP:8888/videos/thumbnail/videothumbnailUrl

                string url = string.Format(AdHttpRequestURLManager.getInstence().requestVideoThumbnailURL, _requestIP, CNUrlEncode(video.thumbnailUrl));

                // RequestHttpByteData has no retry, so one failed attempt is final; 10-second
                // timeout.
                result = RequestHttpByteData(url, 1000 * 10, "Get", "");
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Query http videoArtWork exception:" + ex.Message);

            }

            return result;
        }


        /// <summary>
        /// EraseDeviceData sends DELETE to the video erase URL with a 50-second timeout and catches
        /// its own errors.
        /// </summary>
        public override bool EraseDevice()
        {
            //http://TP_IP:8888/videos/eraseDevice 

            string url = string.Format(AdHttpRequestURLManager.getInstence().requestVideoEraseURL, _requestIP);
            LogMessager.WriteInfo("Start EraseDevice HttpVideo");
            // Returns true only when the phone answers with result "OK".
            bool result = EraseDeviceData(url);
            if (!result)
            {
                LogMessager.Write("EraseDevice HttpVideo Failed", LogMessager.LogMessageType.ERROR);
            }
            return result;
        }

        /// <summary>
        /// Does nothing: a running query here cannot be interrupted through this call.
        /// </summary>
        public override void StopQuery()
        {
        }

    }
}
