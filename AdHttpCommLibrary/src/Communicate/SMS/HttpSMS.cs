/*
 * Manages text and multimedia messages on a connected phone through HTTP requests to URL templates
 * filled in with the device IP held by the base class. Query collects every conversation thread by
 * paging through QueryList. Import sends threads back one at a time, reporting per-message
 * progress and recording skipped or failed threads in the shared ResultDataManager collections.
 * Delete posts thread, SMS and MMS ids in one request and counts how many of them the phone
 * confirms. The remaining methods fetch or upload message attachments, erase all messages, and
 * query, set or reset the phone's default messaging app.
 */
using HttpLib;
using System;
using ToolHelper.Serializa;
using System.Diagnostics;
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.Model.RequestModel;
using CommonModelLibrary.Utility;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ToolsHelper.ResultData;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;

namespace AdHttpCommLibrary.Communicate.SMS
{
    public class HttpSMS : BaseHttpCommunicate
    {
        public HttpSMS(string requestIP)
            : base(requestIP)
        {
        }

        public override string Delete(object deleteObject)
        {
            string result = "";
            try
            {
                // Each key is an id followed by a colon and a type suffix, such as "12:SMS". Each
                // value is the number of items that key stands for, and it feeds the progress
                // counts.
                Dictionary<string, int> deleteList = deleteObject as Dictionary<string, int>;
                if (deleteList == null || deleteList.Count == 0)
                {
                    LogMessager.Write(string.Format("Delete {0} is NULL", typeof(HttpSMS).Name), LogMessager.LogMessageType.ERROR);
                    return result;
                }
                HttpDeleteSMSTrack track = new HttpDeleteSMSTrack();
                track.mms_ids = new List<string>();
                track.sms_ids = new List<string>();
                track.threads_ids = new List<string>();
                int deleteCount = 0;
                // A key with any other suffix, or with more than one colon, is silently dropped.
                foreach(var item in deleteList)
                {
                    // The total is summed before the key is checked, so values of dropped keys
                    // still count toward deleteCount and the reported total.
                    deleteCount += item.Value;
                    string[] dicStr = item.Key.Split(':');
                    if(item.Key.EndsWith(":THREAD"))
                    {
                        if (dicStr.Length == 2)
                        {
                            track.threads_ids.Add(dicStr[0]);
                        }
                    }
                    else if (item.Key.EndsWith(":SMS"))
                    {
                        if (dicStr.Length == 2)
                        {
                             track.sms_ids.Add(dicStr[0]);
                        }
                        
                    }
                    else if (item.Key.EndsWith(":MMS"))
                    {
                        if (dicStr.Length == 2)
                        {
                            track.mms_ids.Add(dicStr[0]);
                        }
                    }
                }
                // All ids go out in one POST. The phone's reply is read back as the same track
                // type, and its id lists are taken as the ids that were removed.
                string requestData = SerializerHelper.SerializerObject(track);
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestSMSDelURL, _requestIP);
                LogMessager.WriteInfo("Start Delete HttpSMS");
                result = RequestHttpData(requestUrl, 50000, "POST", requestData, true);
                HttpDeleteSMSTrack resultTrack = SerializerHelper.DeserializeObject<HttpDeleteSMSTrack>(result);
                int deleteResultCount = 0;
                // Worked example: with {"12:SMS": 1, "7:THREAD": 5}, deleteCount is 6. If the
                // reply lists thread 7 but not SMS 12, deleteResultCount is 5 and the event
                // reports 5 of 6.
                foreach (var item in deleteList)
                {
                    string[] dicStr = item.Key.Split(':');
                    if (item.Key.EndsWith(":THREAD"))
                    {
                        if (dicStr.Length == 2)
                        {
                            // Find returns the matching id or null, so a non-empty result means
                            // the phone echoed this id back. A null reply or null id list throws
                            // here, which skips the success event while the raw reply text is
                            // still returned.
                            if (!string.IsNullOrEmpty(resultTrack.threads_ids.Find(p => p == dicStr[0])))
                            {
                                deleteResultCount += item.Value;
                            }
                        }
                    }
                    else if (item.Key.EndsWith(":SMS"))
                    {
                        if (dicStr.Length == 2)
                        {
                            if (!string.IsNullOrEmpty(resultTrack.sms_ids.Find(p => p == dicStr[0])))
                            {
                                deleteResultCount += item.Value;
                            }
                        }
                    }
                    else if (item.Key.EndsWith(":MMS"))
                    {
                        if (dicStr.Length == 2)
                        {
                            if (!string.IsNullOrEmpty(resultTrack.mms_ids.Find(p => p == dicStr[0])))
                            {
                                deleteResultCount += item.Value;
                            }
                        }
                    }
                }
                OnSingleTransferSuccessEvent(true, deleteResultCount, deleteCount);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Delete {0} Exception:{1}", typeof(HttpSMS).Name, ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return result;
        }

        /// <summary>
        /// This method has no try/catch of its own. The outcome comes from EraseDeviceData, and a
        /// false result is logged before being returned.
        /// </summary>
        public override bool EraseDevice()
        {
            string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestSMSEraseURL, _requestIP);
            LogMessager.WriteInfo("Start EraseDevice HttpSMS");
            bool result = EraseDeviceData(requestUrl);
            if (!result)
            {
                LogMessager.Write("EraseDevice HttpSMS Failed", LogMessager.LogMessageType.ERROR);
            }
            return result;
        }

        public override string Import(object importObject)
        {
            string result = "";
            try
            {
                // The expected element type is HttpThreadsEntity, the same type that Query
                // returns.
                List<HttpThreadsEntity> importList = importObject as List<HttpThreadsEntity>;
                if(importList == null || importList.Count == 0)
                {
                    LogMessager.Write(string.Format("Import {0} is NULL", typeof(HttpSMS).Name), LogMessager.LogMessageType.ERROR);
                    return result;
                }
                foreach (HttpThreadsEntity thread in importList)
                {
                    // The skip flag and connection state are checked before every thread, so while
                    // either holds, each remaining thread is recorded as skipped rather than sent.
                    if (IsSkip || DeviceIsDisconnected())
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(thread.threadsname);
                        continue;
                    }
                    OnSingleTransferItemEvent(thread.threadsname);
                    string requestData = SerializerHelper.SerializerObject(thread);
                    string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestSMSInsertURL, _requestIP);
                    LogMessager.WriteInfo("Start Import HttpSMS");
                    // Each thread is a separate POST, and result keeps only the latest value. The
                    // method returns "0000" when the last thread sent succeeded, the raw reply
                    // when it failed, and "" if every thread was skipped.
                    result = RequestHttpData(requestUrl, 10000, "POST", requestData, true);
                    HttpInsertSMSResultTrack resultTrack = SerializerHelper.DeserializeObject<HttpInsertSMSResultTrack>(result);
                    // A thread that the phone rejects raises a failure event and is added to the
                    // failed collection.
                    if (resultTrack != null && resultTrack.result == true)
                    {
                        result = "0000";
                        if (thread.smsList != null)
                        {
                            // Success is reported once per message, each call carrying a step of 1
                            // and the thread's message count. A thread of 3 messages raises three
                            // events of (true, 1, 3), and a thread with no message list raises
                            // none.
                            for (int i = 0; i < thread.smsList.Count; i++)
                            {
                                OnSingleTransferSuccessEvent(true, 1, thread.smsList.Count);
                            }
                        }
                    }
                    else
                    {
                        OnSingleTransferSuccessEvent(false, 0, 0);
                        // The raw reply text, not the "0000" code, is stored as the failure
                        // detail.
                        ResultDataManager.getInstence().AddFailedToCollection(thread.threadsname, result);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Import {0} Exception:{1}", typeof(HttpSMS).Name, ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return result;
        }

        public override T Query<T>()
        {
            try
            {
                List<HttpThreadsEntity> httpthreadList = new List<HttpThreadsEntity>();
                // 查询信息列表
                int start = 0;
                // Threads are requested in pages of 1000. The loop follows the next start returned
                // by the phone until it is -1, and stops early with the threads gathered so far if
                // a page comes back null.
                int count = 1000;
                do
                {
                    HttpThreadsRoot record = QueryList<HttpThreadsRoot>(null, start, count);
                    if(record == null || record.list  == null)
                    {
                        break;
                    }
                    start = record.start;
                    record.list.ForEach(p => httpthreadList.Add(p));
                }
                while (start != -1);
                // The list is converted to List<HttpThreadsEntity> and then cast to T, so the call
                // succeeds only when T is that list type or one it can be cast to. Otherwise the
                // cast throws and default(T) is returned.
                return (T)Convert.ChangeType(httpthreadList, typeof(List<HttpThreadsEntity>));
            }
            catch(Exception)
            {
                return default(T);
            }
        }

        public override T QueryList<T>(string listId, int start, int count)
        {
            try
            {
                if(start < 0 || count < 0)
                {
                    LogMessager.Write(string.Format("requestSMSListURL argument error start{0} == count{1}", start, count), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
                // The body holds only start and count. The reply is deserialized as an
                // HttpThreadsRoot, whose start field tells Query where the next page begins.
                string requestData = SerializerHelper.SerializerObject(new HttpPageRequestTrack { start = start, count = count });
                if (string.IsNullOrEmpty(requestData))
                {
                    LogMessager.Write(string.Format("requestSMSListURL is NULL", count), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
                LogMessager.Write(string.Format("Start QueryList requestSMSListURL count:{0}", count), LogMessager.LogMessageType.ERROR);
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestSMSListURL, _requestIP);
                string queryData = RequestHttpData(requestUrl, 50000, "POST", requestData, true);
                return (T)Convert.ChangeType(SerializerHelper.DeserializeObject<HttpThreadsRoot>(queryData), typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("requestSMSListURL Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
                return default(T);
            }
        }

        // 获取短信附件
        public byte[] GetMsgAttachment(string partId)
        {
            byte[] result = null;
            try
            {
                // The part id fills the second slot of the shared download template, the same one
                // the ringtone export uses for file URLs. The bytes come back through a GET with
                // an empty body, and null is returned if the request throws.
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestDownloadURL, _requestIP, partId);
                LogMessager.WriteInfo("Start GetMsgAttachment HttpSMS");
                result = RequestHttpByteData(requestUrl, 60000, "GET", "");
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpSMS GetMsgAttachment Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return result;
        }


        public string UploadSMSAtta(object importSMSImg, out string fileName)
        {
            fileName = "";
            string result = "";
            try
            {
                HttpPartModel model = importSMSImg as HttpPartModel;
                // The attachment must have either in-memory bytes in _data or an existing file
                // path in name. A model with neither is rejected with an empty result.
                if (model == null || (model._data == null && !File.Exists(model.name)))
                {
                    LogMessager.Write(string.Format("UploadSMSAtta is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }
                List<ImportRequestEntity> importList = new List<ImportRequestEntity>();
                string mmsUrl = string.Format(AdHttpRequestURLManager.getInstence().requestSMSUploadURL, _requestIP);
                string sessionId = "";
                if (string.IsNullOrEmpty(model.id))
                {
                    // A code from GenerateSessionIdCode is generated only when the model has no
                    // id. It is written back to the model, so the caller keeps the same id for
                    // this attachment.
                    sessionId = GenerateSessionIdCode(7);
                    // 返回Id
                    model.id = sessionId;
                }
                else
                {
                    sessionId = model.id;
                }
                string extString = HttpTools.GetExtension(model.cl);
                string fileUrl = model.name;
                long size = 0;
                if(!string.IsNullOrEmpty(extString))
                {
                    extString = "." + extString;
                }
                // An existing file is uploaded in place, with its length as the size. Otherwise
                // the bytes are written to the temp folder under the session id plus the
                // extension; for example, session id "ab12cd3" with extension "jpg" gives
                // <temp>/ab12cd3.jpg.
                if (File.Exists(model.name))
                {
                    fileUrl = model.name;
                    FileInfo fileInfo = new FileInfo(fileUrl);
                    size = fileInfo.Length;
                }
                else
                {
                    fileUrl = Tools.GetTempPath() + "/" + sessionId + extString;
                    size = model._data.Length;
                    using (FileStream fileStream = new FileStream(fileUrl, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        fileStream.Write(model._data, 0, (int)size);
                    }
                }
                ImportRequestEntity importReq = new ImportRequestEntity();
                importReq.requestUrl = mmsUrl;
                importReq.ip = _requestIP;
                importReq.sourceUrl = fileUrl;
                // The out fileName is the session id, which is also sent as the URL-encoded
                // fileName attribute. The sessionId attribute gets a separately generated code.
                fileName = sessionId ;
                importReq.attributes.Add("fileType", "messageAttachMent");
                importReq.attributes.Add("sessionId", GenerateSessionIdCode(7));
                // fileName
                importReq.attributes.Add("fileName", RequestUrlEncode(sessionId));
                importReq.attributes.Add("size", size.ToString());
                importList.Add(importReq);
                // "0000" is returned only when the import reply deserializes to a non-null
                // HttpDocumentModel; any other outcome leaves the empty string.
                if (SerializerHelper.DeserializeObject<HttpDocumentModel>(ImportHttpData(importList)) != null)
                {
                    result = "0000";
                }
                return result;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("UploadSMSAtta Exception:{0} ", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return result;
        }

        // 获取是否为默认短信应用
        public HttpDefaultSMSAppTrack IsDefaultSMSApp()
        {
            // Posts an empty body with a timeout argument of 1000 and returns the deserialized
            // track, or null if the request or parsing throws.
            HttpDefaultSMSAppTrack result = null;
            try
            {
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestSMSIsDefAppURL, _requestIP);
                LogMessager.WriteInfo("Start Find IsDefaultSMSApp App");
                result = SerializerHelper.DeserializeObject<HttpDefaultSMSAppTrack>(
                    RequestHttpData(requestUrl, 1000, "POST", "", true));

            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Get IsDefaultSMSApp Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return result;
        }


        // 设置默认短信应用
        public HttpSetDefaultSMSAppTrack SetDefaultSMSApp()
        {
            HttpSetDefaultSMSAppTrack result = null;
            try
            {
                // Follows the same pattern as IsDefaultSMSApp: an empty POST, a timeout argument
                // of 1000, and null on exception.
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestSMSSetDefAppURL, _requestIP);
                LogMessager.WriteInfo("Start SetDefaultSMSApp App");
                result = SerializerHelper.DeserializeObject<HttpSetDefaultSMSAppTrack>(
                    RequestHttpData(requestUrl, 1000, "POST", "", true));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Get SetDefaultSMSApp Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return result;
        }


        // 重设默认短信应用
        public HttpResetDefaultSMSAppTrack ResetDefaultSMSApp()
        {
            HttpResetDefaultSMSAppTrack result = null;
            try
            {
                // Uses a timeout argument of 2000, twice that of the query and set calls, and
                // returns null if anything throws.
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestSMSReDefAppURL, _requestIP);
                LogMessager.WriteInfo("Start ResetDefaultSMSApp App");
                result = SerializerHelper.DeserializeObject<HttpResetDefaultSMSAppTrack>(
                    RequestHttpData(requestUrl, 2000, "POST", "", true));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Get ResetDefaultSMSApp Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return result;
        }
    }

}
