/*
 * Moves call-log records between this side and a device over HTTP, each operation POSTing a
 * serialized request to a URL template filled with the device IP held by the base class. Query
 * pages through the device's call log by calling QueryList repeatedly with the cursor each page
 * returns. Import sends records one at a time and reports each outcome through base class events
 * and ResultDataManager, Delete sends all ids in one request, and EraseDevice hands off to the
 * base EraseDeviceData. Failures are logged and become empty strings or default values rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;
using CommonModelLibrary.Utility;
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.Model.RequestModel;
using ToolsHelper.Tool;
using ToolsHelper.ResultData;
using HttpLib;

namespace AdHttpCommLibrary.Communicate.Calllog
{
    public class HttpCallLog :BaseHttpCommunicate
    {
        /// <summary>
        /// The IP is kept by the base class as _requestIP and substituted as {0} into every request
        /// URL template below.
        /// </summary>
        public HttpCallLog(string requestIP)
            : base(requestIP)
        {

        }

        public override string Delete(object deleteObject)
        {
            string response = "";
            try
            {
                // Null or any argument that is not a List<HttpCallLogModel> gives null here and
                // ends the call with an empty string; an empty list is still sent as an empty
                // delete request.
                List<HttpCallLogModel> calllogList = deleteObject as List<HttpCallLogModel>;
                if (calllogList == null)
                {
                    LogMessager.Write(string.Format("Delete HttpCallog is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }

                HttpRequestDelCallLogTrack deleteObj = new HttpRequestDelCallLogTrack();
                deleteObj.delCalllog = new List<HttpRequestDelCallLogItemTrack>();
                foreach (HttpCallLogModel calllog in calllogList)
                {
                    deleteObj.delCalllog.Add(new HttpRequestDelCallLogItemTrack()
                    { id = calllog.id });
                }
                string requestData =
                    SerializerHelper.SerializerObject(deleteObj);
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestCallogDelURL, _requestIP);
                LogMessager.WriteInfo("Start Delete HttpCallog");
                // All ids go in one POST; the reply is parsed as a list of strings, one per
                // deleted record, so its length becomes the success count against the number of
                // ids sent.
                response = RequestHttpData(requestURL, 50000, "POST", requestData);
                List<string> deleteList =
                    SerializerHelper.DeserializeObject<List<string>>(response);

                // For example, 5 ids sent and 3 strings returned reports 3 of 5; a reply that does
                // not parse counts as 0, yet the event still carries true.
                int success = deleteList == null ? 0 : deleteList.Count;
                int total = deleteObj.delCalllog.Count;
                OnSingleTransferSuccessEvent(true, success, total);
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged; response keeps whatever the device returned, or
                // stays empty if the POST itself failed.
                LogMessager.Write(string.Format("Delete HttpCallog Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return response;
        }

        public override bool EraseDevice()
        {
            string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestCallLogEraseURL, _requestIP);
            LogMessager.WriteInfo("Start EraseDevice HttpCallLog");
            bool isErase = EraseDeviceData(requestURL);
            if (!isErase)
            {
                LogMessager.Write("EraseDevice HttpCallLog Failed", LogMessager.LogMessageType.ERROR);
            }
            return isErase;
        }

        public override string Import(object importObject)
        {
            string response = "";
            try
            {
                List<HttpCallLogModel> calllogList = importObject as List<HttpCallLogModel>;
                // Unlike Delete, an empty list is rejected here as well as null.
                if (calllogList == null || calllogList.Count == 0)
                {
                    LogMessager.Write(string.Format("Import HttpCallog is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }
                foreach (HttpCallLogModel httpCallLogModel in calllogList)
                {
                    // The displayed name falls back to the number when the cached name is null or
                    // empty.
                    string fileName = httpCallLogModel.cachedname;                  
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = httpCallLogModel.number;
                    }
                    OnSingleTransferItemEvent(fileName); 
                    // Checked per item and followed by continue, so once skipping starts every
                    // remaining record goes to the skip collection instead of the loop stopping.
                    if (IsSkip || DeviceIsDisconnected())
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(httpCallLogModel.cachedname);
                        continue;
                    }
                      
                    HttpCalllogInsertTrack insertTrack = new HttpCalllogInsertTrack()
                    {
                        duration = httpCallLogModel.duration,
                        type = httpCallLogModel.type,
                        number = httpCallLogModel.number,
                        date = httpCallLogModel.Date
                    };

                    string requestData =
                        SerializerHelper.SerializerObject(insertTrack);

                    string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestCallogInsertURL, _requestIP);
                    LogMessager.WriteInfo("Start Delete HttpCallog");
                    // One POST per record; the reply must deserialize into an
                    // HttpCalllogInsertTrack for the record to count as inserted, and each outcome
                    // raises the success event with 1 or 0 out of the list size.
                    string insertResponse = RequestHttpData(requestURL, 10000, "POST", requestData);

                    var result = SerializerHelper.
                    DeserializeObject<HttpCalllogInsertTrack>
                    (insertResponse);
                    if (result != null)
                    {
                        OnSingleTransferSuccessEvent(true, 1, calllogList.Count);
                        continue;
                    }
                    ResultDataManager.getInstence().AddFailedToCollection(httpCallLogModel.cachedname);
                    OnSingleTransferSuccessEvent(false, 0, calllogList.Count);
                }
            }
            catch (Exception ex)
            {
                // An exception here leaves the remaining records unsent and unreported.
                LogMessager.Write(string.Format("HttpCallLog Import Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return response;
        }

        public override T Query<T>()
        {
            try
            {
                List<HttpCallLogModel> callLogList = new List<HttpCallLogModel>();
                // start begins at 0 and is replaced by the start value the device returns with
                // each page; the loop ends when that value is -1 or when a page comes back null or
                // without a list, asking for 200 records per call.
                int start = 0;
                int count = 200;

                HttpCallLogRoot callLogRoot = null;
                do
                {
                    callLogRoot = QueryList<HttpCallLogRoot>(null, start, count);
                    if (callLogRoot == null || callLogRoot.list == null)
                    {
                        break;
                    }
                    start = callLogRoot.start;
                    callLogRoot.list.ForEach(p =>
                    {
                        callLogList.Add(p);
                    });
                   
                } while (callLogRoot.start != -1);
                // Convert.ChangeType returns the list itself only when T is exactly
                // List<HttpCallLogModel>; any other T throws and the catch returns default(T), as
                // does a failure on any later page, discarding pages already gathered.
                return (T)Convert.ChangeType(callLogList, typeof(T));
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
                // Negative start or count is refused; zero passes through to the device.
                if (start < 0 || count < 0)
                {
                    LogMessager.Write(string.Format("HttpCallLog argument error start{0} == count{1}", start, count), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
               HttpPageRequestTrack startTrack = new HttpPageRequestTrack()
                {
                    start = start,
                    count = count
                };
               string requestData = SerializerHelper.SerializerObject(startTrack);
               
                if (string.IsNullOrEmpty(requestData))
                {
                    LogMessager.Write(string.Format("HttpCallLog requestData is NULL"), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
                LogMessager.Write(string.Format("Start HttpCallLog requestCallogListURL count:{0}", count), LogMessager.LogMessageType.ERROR);

                string requestUrl =
                    string.Format(AdHttpRequestURLManager.getInstence().requestCallogListURL, _requestIP);
               
                // The page is parsed as HttpCallLogRoot, so T must be that type for ChangeType to
                // succeed; a null parse result comes back as null.
                return (T)Convert.ChangeType(SerializerHelper.
                    DeserializeObject<HttpCallLogRoot>
                    (RequestHttpData(requestUrl, 50000, "POST", requestData)), typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpCallog requestCallogListURL Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
                return default(T);
            }
        }
    
    }
}
