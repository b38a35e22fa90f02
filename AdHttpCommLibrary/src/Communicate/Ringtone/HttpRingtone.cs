/*
 * Reads the phone's ringtone list over HTTP and downloads chosen ringtones to a local folder,
 * using the request helpers it inherits from BaseHttpCommunicate. Query pages through the whole
 * list by calling QueryList repeatedly. Each of those calls posts a start/count page request to
 * the ringtone-list URL, which is built from the stored device IP. Export turns each
 * HttpRingtoneModel into a download request against the device's download URL and hands the whole
 * batch to ExportHttpData in one call.
 */
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.Model.RequestModel;
using CommonModelLibrary.Utility;
using HttpLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;

namespace AdHttpCommLibrary.Communicate.Ringtone
{
    public class HttpRingtone : BaseHttpCommunicate
    {
        public HttpRingtone(string requestIP): base(requestIP)
        {

        }

        public override string Export(string targetPath, object exportObject)
        {
            try
            {
                // Only a List<HttpRingtoneModel> is accepted. Any other object type becomes null
                // through the as-cast and is rejected with an empty string, the same value
                // returned after an exception.
                List<HttpRingtoneModel> files = exportObject as List<HttpRingtoneModel>;
                if (files == null || files.Count == 0)
                {
                    LogMessager.Write(string.Format("Export HttpRingtone Failed:importFiles is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }
                List<ExportRequestEntity> exportList = new List<ExportRequestEntity>();
                foreach (HttpRingtoneModel model in files)
                {
                    ExportRequestEntity downloadFile = new ExportRequestEntity();

                    downloadFile.fileName = model.displayName;
                    downloadFile.fileSize = model.size;
                    // The download template takes the device IP as its first argument and the
                    // model's device-side downloadUrl as its second, so each file is fetched from
                    // the phone this instance was created for.
                    string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestDownloadURL, _requestIP, model.downloadUrl);
                    downloadFile.requestUrl = requestUrl;
                    downloadFile.ip = _requestIP;
                    downloadFile.exportUrl = targetPath;

                    exportList.Add(downloadFile);
                }
                LogMessager.Write(string.Format("Export HttpRingtone Start"), LogMessager.LogMessageType.INFO);
                // 调用http工具
                return ExportHttpData(targetPath, exportList);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Export HttpRingtone Exception:{0} ", ex.StackTrace), LogMessager.LogMessageType.ERROR);
                return "";
            }
        }

        public override T Query<T>()
        {
            try
            {
                List<HttpRingtoneModel> ringtoneList = new List<HttpRingtoneModel>();

                // 查询信息列表
                int start = 0;
                int count = 100;

                do
                {
                    // The reply's start field is where the next page begins, and -1 ends the loop.
                    // A null reply also stops it, keeping the rows gathered so far; QueryList
                    // returns null for a negative start.
                    HttpRingtoneRoot record = QueryList<HttpRingtoneRoot>(null, start, count);
                    if (record == null || record.list == null)
                    {
                        break;
                    }
                    start = record.start;

                    record.list.ForEach(p => ringtoneList.Add(p));

                }
                while (start != -1);

                // Convert.ChangeType hands back the list itself only when T is the list type. For
                // another T it throws, and the catch turns that into default(T).
                return (T)Convert.ChangeType(ringtoneList, typeof(T));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public override T QueryList<T>(string listId, int start, int count)
        {
            try
            {
                if (start < 0 || count < 0)
                {
                    LogMessager.Write(string.Format("argument error start{0} == count{1}", start, count), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
                // Only start and count go into the posted body. The reply is deserialized as an
                // HttpRingtoneRoot, whose start and list fields drive Query's loop.
                string requestData = SerializerHelper.SerializerObject(new HttpPageRequestTrack { start = start, count = count });
                if (string.IsNullOrEmpty(requestData))
                {
                    LogMessager.Write(string.Format("requestData is NULL", count), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
                LogMessager.Write(string.Format("Start requestContactListURL count:{0}", count), LogMessager.LogMessageType.ERROR);
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestRingtoneListURL, _requestIP);
                string queryData = RequestHttpData(requestUrl, 30000, "POST", requestData, true);
                return (T)Convert.ChangeType(SerializerHelper.DeserializeObject<HttpRingtoneRoot>(queryData), typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpCallog requestContactListURL Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
                return default(T);
            }
        }
    }
}
