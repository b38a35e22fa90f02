/*
 * Manages APK apps on a remote device over HTTP: it lists installed apps page by page, uninstalls
 * them by package name, uploads local APK files and downloads APKs and their thumbnails. Each
 * operation fills an endpoint format string from the shared URL manager with the device address,
 * then hands the request to base-class helpers (RequestHttpData, ImportHttpData, ExportHttpData,
 * RequestHttpByteData). Query calls QueryList repeatedly, following the offset the device returns.
 * Most failures are logged and turned into empty, null or "-1" results.
 */
using AdHttpCommLibrary.Model;
using CommonModelLibrary.Utility;
using HttpLib;
using System;
using System.Collections.Generic;
using System.IO;

namespace AdHttpCommLibrary.Communicate.Apk
{
    public class HttpApp : BaseHttpCommunicate
    {
        /// <summary>
        /// The address goes to the base class; the _requestIP used below fills the first
        /// placeholder of every endpoint URL.
        /// </summary>
        public HttpApp(string requestIP) : base(requestIP)
        { }

        /// <summary>
        /// Expects a List&lt;string&gt; of package names; any other type becomes null through the
        /// as cast. Posts one uninstall request per package and returns how many the device
        /// confirmed, as a string.
        /// </summary>
        public override string Delete(object deleteObject)
        {
            List<string> deleteData = deleteObject as List<string>;
            // "-1" marks null or empty input, as distinct from a count such as "0".
            string result = "-1";
            int deleteSuccessCount = 0;
            try
            {
                if (deleteData == null || deleteData.Count == 0)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpApk Delete deleteData is NULL"), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    return result;
                }

                foreach (var packageName in deleteData)
                {
                    HttpDeleteApkTrack apkTrack = new HttpDeleteApkTrack();
                    apkTrack.packageName = packageName;
                    string requestData = ToolHelper.Serializa.SerializerHelper.SerializerObject(apkTrack);

                    ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpApk Delete:{0}", packageName), ToolsHelper.SysLog.LogMessager.LogMessageType.Normal);

                    string deleteApkURL = string.Format(AdHttpRequestURLManager.getInstence().requestApkDelURL, _requestIP);

                    string respString = RequestHttpData(deleteApkURL, 10000, "POST", requestData, true);

                    HttpDeleteApkResultTrack apkTracks = ToolHelper.Serializa.SerializerHelper.DeserializeObject<HttpDeleteApkResultTrack>
                        (respString);

                    // A failed request or a response that does not deserialize counts as a failed
                    // uninstall.
                    if (apkTracks != null)
                    {
                        result = apkTracks.result;
                    }
                    else
                    {
                        // An empty string lets the "ok" check below fail normally instead of
                        // dereferencing null.
                        result = "";
                    }

                    // ToLower makes the check case-insensitive, so "OK" also counts as success.
                    if (result.ToLower().Equals("ok"))
                    {
                        deleteSuccessCount += 1;

                        // On success the removed package is reported first, then progress for one
                        // item (true, 1, 1); a failure reports (false, 0, 1).
                        OnSingleDeleteADTrackEvent(apkTrack.packageName);

                        OnSingleTransferSuccessEvent(true, 1, 1);
                    }
                    else
                    {
                        OnSingleTransferSuccessEvent(false, 0, 1);
                    }
                }

                // With three packages of which two answered "ok", the result is "2".
                result = deleteSuccessCount.ToString();

                return result;
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpApk Delete Exception{0}", ex.StackTrace), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return result;
            }
        }

        /// <summary>
        /// Expects a List&lt;HttpAppModel&gt;. Builds one download entity per app and passes them
        /// all to ExportHttpData in a single call. Returns its result, or "" on empty input or an
        /// exception.
        /// </summary>
        public override string Export(string targetPath, object exportObject)
        {
            try
            {
                List<HttpAppModel> exportData = exportObject as List<HttpAppModel>;

                if (exportData == null || exportData.Count == 0)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("Export HttpApkModel Failed:importFiles is NULL"), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    return "";
                }

                List<ExportRequestEntity> entitys = new List<ExportRequestEntity>();

                foreach (var appModel in exportData)
                {
                    ExportRequestEntity exportEntity = new ExportRequestEntity();

                    // The file name comes only from appname, so two apps with the same appname get
                    // the same target file name.
                    exportEntity.fileName = appModel.appname + ".apk";

                    exportEntity.fileSize = appModel.size;
                    // The download format takes the device address and the app's downloadUrl.
                    string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestDownloadURL,
                        _requestIP, appModel.downloadUrl);
                    exportEntity.requestUrl = requestUrl;
                    exportEntity.ip = _requestIP;

                    exportEntity.exportUrl = targetPath;
                    entitys.Add(exportEntity);
                }

                return ExportHttpData(targetPath, entitys);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("Export HttpApkModel Exception:{0} ", ex.StackTrace), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return "";
            }
        }

        /// <summary>
        /// Expects a List&lt;string&gt; of local APK paths and uploads them in one ImportHttpData
        /// call. Returns "" on empty input or an exception.
        /// </summary>
        public override string Import(object importObject)
        {
            string result = "";

            try
            {
                List<string> importList = importObject as List<string>;
                if (importList == null || importList.Count == 0)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpApp importList Is NULL"), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    return result;
                }

                List<ImportRequestEntity> entitys = new List<ImportRequestEntity>();

                foreach (var filePath in importList)
                {
                    ImportRequestEntity importEntity = new ImportRequestEntity();

                    importEntity.sourceUrl = filePath;
                    FileInfo info = new FileInfo(filePath);
                    importEntity.requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestApkUploadURL, _requestIP);
                    importEntity.ip = _requestIP;

                    // FileInfo.Length throws for a missing file; the catch below then abandons the
                    // whole import and returns "".
                    importEntity.attributes.Add("size", info.Length.ToString());
                    importEntity.attributes.Add("fileName", RequestUrlEncode(info.Name));
                    // Each file gets its own 7-character session code, generated separately per
                    // entry.
                    importEntity.attributes.Add("sessionId", GenerateSessionIdCode(7));

                    entitys.Add(importEntity);
                }

                ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpApp Start Import"), ToolsHelper.SysLog.LogMessager.LogMessageType.Normal);

                return ImportHttpData(entitys);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpApp Import Exception{0}", ex.StackTrace), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return result;
            }
        }

        /// <summary>
        /// Collects every app by fetching pages of 200. The offset for each next request is the
        /// start value the device returned. The loop stops when that value is -1, or early when a
        /// page or its list is null; in that case only the apps gathered so far are returned. T has
        /// to match List&lt;HttpAppModel&gt; for the final conversion.
        /// </summary>
        public override T Query<T>()
        {
            List<HttpAppModel> appList = new List<HttpAppModel>();

            int start = 0;
            int count = 200;
            HttpAppRoot appRoot;

            do
            {
                appRoot = this.QueryList<HttpAppRoot>(null, start, count);
                if (appRoot == null || appRoot.list == null)
                {
                    break;
                }
                // Example: the first page returns start 200, so the next request asks from 200. If
                // that reply carries -1, its apps are still added and the loop ends after two
                // requests.
                start = appRoot.start;
                appRoot.list.ForEach(p =>
                {
                    appList.Add(p);
                });

            }
            while (appRoot.start != -1);

            return (T)Convert.ChangeType(appList, typeof(T));
        }

        /// <summary>
        /// listId is not used. Posts start and count with a 50-second timeout. Returns default(T)
        /// when there is no response, when the response does not deserialize, or on an exception.
        /// </summary>
        public override T QueryList<T>(string listId, int start, int count)
        {
            try
            {
                HttpRequestApkTrack requestTrack = new HttpRequestApkTrack();
                requestTrack.start = start;
                requestTrack.count = count;
                string requestData = ToolHelper.Serializa.SerializerHelper.SerializerObject(requestTrack);
                ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpApk requestData:{0}", requestData), ToolsHelper.SysLog.LogMessager.LogMessageType.Normal);

                string apkListURL = string.Format(AdHttpRequestURLManager.getInstence().requestApkListURL,
                _requestIP);

                string respString = RequestHttpData(apkListURL, 50000, "POST", requestData, true);
                if (respString == null) return default(T);
                HttpAppRoot responseRoot = ToolHelper.Serializa.SerializerHelper.DeserializeObject<HttpAppRoot>
                    (respString);
                return responseRoot == null ? default(T) : (T)Convert.ChangeType(responseRoot, typeof(T));
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpDocument requestData:{0}", ex.StackTrace), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return default(T);
            }
        }

        /// <summary>
        /// Returns null when thumb is not an HttpAppModel or when the request fails. Otherwise
        /// returns the bytes fetched by GET from the thumbnail format filled with the model's
        /// thumbnailUrl.
        /// </summary>
        public override byte[] GetThumbnailData(object thumb)
        {
            byte[] byteData = null;

            try
            {
                HttpAppModel model = thumb as HttpAppModel;

                if (model == null)
                {
                    return byteData;
                }

                string bitmapURL = string.Format(AdHttpRequestURLManager.getInstence().requestThumbnailURL,
                    _requestIP, model.thumbnailUrl);

                ToolsHelper.SysLog.LogMessager.Write(string.Format("Start GetThumbnailData APK"),
                    ToolsHelper.SysLog.LogMessager.LogMessageType.Normal);

                byteData = this.RequestHttpByteData(bitmapURL, 10000, "Get", "");
            }
            catch (Exception ex)
            {
                // Only the message is logged here, unlike the stack traces logged by the other
                // methods.
                ToolsHelper.SysLog.LogMessager.WriteInfo("GetThumbnailData APK exception:" + ex.Message);
            }

            return byteData;
        }

        /// <summary>
        /// Uploads a single local APK through the same upload endpoint and attributes as Import.
        /// Returns the ImportHttpData result, or "" when the file cannot be read or the request
        /// throws.
        /// </summary>
        public string InstallApk(string apkUrl)
        {
            try
            {
                ImportRequestEntity importEntity = new ImportRequestEntity();

                importEntity.sourceUrl = apkUrl;
                FileInfo info = new FileInfo(apkUrl);
                importEntity.requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestApkUploadURL, _requestIP);
                importEntity.ip = _requestIP;

                importEntity.attributes.Add("size", info.Length.ToString());
                importEntity.attributes.Add("fileName", RequestUrlEncode(info.Name));
                importEntity.attributes.Add("sessionId", GenerateSessionIdCode(7));

                List<ImportRequestEntity> entitys = new List<ImportRequestEntity>();

                entitys.Add(importEntity);

                ToolsHelper.SysLog.LogMessager.Write(string.Format("HttpApp Start InstallApk"), ToolsHelper.SysLog.LogMessager.LogMessageType.Normal);

                return ImportHttpData(entitys);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("InstallApk Exception{0}", ex.StackTrace), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return "";
            }
        }
    }
}
