/*
 * Sends calendar data to a device over HTTP and reads it back. Each call fills a URL template from
 * AdHttpRequestURLManager with the device address and posts JSON built by SerializerHelper. Import
 * posts events one at a time and raises per-item success, failure and progress events. Delete
 * batches the ids into one request, and Edit updates a single event. Query walks calendar pages
 * through QueryList, which fills each calendar's events through the paged GetHttpCalendarEvent
 * loop. Exceptions are logged and not rethrown, except a wrong T in Query.
 */
using AdHttpCommLibrary.Model;
using CommonModelLibrary.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolHelper.Serializa;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
namespace AdHttpCommLibrary.Communicate.Calendar
{
    public class HttpCalendar : BaseHttpCommunicate
    {
        /// <summary>
        /// The address goes to the base class as _requestIP and is substituted into each URL
        /// template below.
        /// </summary>
        public HttpCalendar(string requestIP) : base(requestIP) { }
        public override string Delete(object deleteObject)
        {
            var res = "";
            try
            {
                var calendarList = deleteObject as List<HttpCalendarEventModel>;
                // Only a null or wrongly typed argument returns early; an empty list still posts a
                // request with no ids.
                if (calendarList == null){LogMessager.Write(string.Format("Delete HttpCalendar is NULL"),LogMessager.LogMessageType.ERROR);return res;}
                HttpRequestDelCalendar requestData = new HttpRequestDelCalendar();
                requestData.delCalendar = new List<HttpRequestDelCalendarItem>();
                calendarList.ForEach(calendar =>
                {
                    requestData.delCalendar.Add(new HttpRequestDelCalendarItem()
                    {
                        id = calendar.id,
                    });
                });
                var requestDataJson = SerializerHelper.SerializerObject(requestData);
                var url = string.Format(AdHttpRequestURLManager.getInstence().requestCalendarEventDelURL, _requestIP);
                LogMessager.WriteInfo("Start Delete HttpCalendar");
                res = RequestHttpData(url, 50000, "POST", requestDataJson);
                // The reply is read as a list of strings and its length is taken as the deleted
                // count. For example, 3 ids sent and 2 strings back report 2 of 3, and a null
                // result counts as 0.
                var responseList = SerializerHelper.DeserializeObject<List<string>>(res);
                int succdCount = responseList == null ? 0 : responseList.Count;
                int totalCalendarListCount = requestData.delCalendar.Count;
                // The first argument is true even when fewer items are counted than were sent.
                OnSingleTransferSuccessEvent(true, succdCount, totalCalendarListCount);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Delete HttpCalendar Exception:{0}", ex.StackTrace),
                    LogMessager.LogMessageType.ERROR);
            }
            // Returns the raw reply, or an empty string after an early exit or an exception.
            return res;
        }
        public override bool EraseDevice()
        {
            var url = string.Format(AdHttpRequestURLManager.getInstence().requestCalendarEraseURL, _requestIP);
            LogMessager.WriteInfo("Start EraseDevice HttpCalendar");
            // The inherited EraseDeviceData result is passed straight back, and only a failure is
            // logged.
            var res = EraseDeviceData(url);
            if (!res) LogMessager.Write("EraseDevice HttpCalendar Failed", LogMessager.LogMessageType.ERROR);
            return res;
        }
        public override string Import(object importObject)
        {
            string res = "";
            try
            {
                var calendarList = importObject as List<HttpCalendarEventModel>;
                // Unlike Delete, an empty list is rejected here as well.
                if (calendarList == null || calendarList.Count == 0){LogMessager.Write(string.Format("Import HttpCalendar is NULL"), LogMessager.LogMessageType.ERROR);return res;}
                int index = 0;
                int succCalendarCount = 0;
                int total = calendarList.Count;
                calendarList.ForEach(calendar =>
                {
                    index++;
                    OnSingleTransferItemEvent(calendar.title);
                    // A skip request or a lost connection marks the item failed without sending
                    // it. No progress event is raised for that item, so the reported progress can
                    // stop short of 100.
                    if (IsSkip || DeviceIsDisconnected())
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(calendar.title);
                    }
                    else
                    {
                        var requestJson = SerializerHelper.SerializerObject(calendar);
                        var url = string.Format(AdHttpRequestURLManager.getInstence().requestCalendarEventInsertURL, _requestIP);
                        LogMessager.WriteInfo("Start Import HttpCalendar");
                        // res is overwritten for each item, so when nothing succeeds the method
                        // returns the last item's raw reply, or an empty string if every item was
                        // skipped.
                        res = RequestHttpData(url, 10000, "POST", requestJson);
                        // A reply that parses as an event counts as stored. Each outcome raises a
                        // single-item event against the full list count.
                        if (SerializerHelper.DeserializeObject<HttpCalendarEventModel>(res) != null)
                        {
                            succCalendarCount++;
                            OnSingleTransferSuccessEvent(true, 1, calendarList.Count);
                        }
                        else
                        {
                            OnSingleTransferSuccessEvent(false, 0, calendarList.Count);
                            ResultDataManager.getInstence().AddFailedToCollection(calendar.title);
                        }
                        // index also counts skipped items, so the third of four items gives 3 / 4
                        // * 100 = 75 even if earlier items were skipped.
                        double progress = ((double)index / total) * 100;
                        OnTransferProgressEvent(progress);
                    }
                });
                // One success is enough to report "0000" for the whole batch.
                if (succCalendarCount > 0) res = "0000";
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Import HttpCalendar Exception:{0}", ex.StackTrace),
                    LogMessager.LogMessageType.ERROR);
            }
            return res;
        }
        public override T Query<T>()
        {
            List<HttpCalendarDataModel> calendarList = new List<HttpCalendarDataModel>();
            int startIndex = 0;
            // Asks for 200 calendars per page from offset 0. Each reply's start field becomes the
            // next offset, and -1 ends the loop.
            int count = 200;
            do
            {
                var page = QueryList<HttpCalendarRoot>(null, startIndex, count);
                // A failed page stops paging and returns whatever was collected so far, which may
                // be empty.
                if (page == null || page.list == null)
                {
                    break;
                }
                startIndex = page.start;
                page.list.ForEach(p =>
                {
                    calendarList.Add(p);
                });
            } while (startIndex != -1);
            // Convert.ChangeType hands the list back unchanged only when T is exactly
            // List<HttpCalendarDataModel>. Any other T throws InvalidCastException, which nothing
            // here catches.
            return (T)Convert.ChangeType(calendarList, typeof(T));
        }
        public override T QueryList<T>(string listId, int start, int count)
        {
            try
            {
                // Negative arguments return default(T), which is null for reference types, and
                // Query treats that as the end of paging.
                if (start < 0 || count < 0)
                {
                    LogMessager.Write(string.Format("HttpCalendar argument error start{0} == count{1}", start, count), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
                var requestTrack = new Model.RequestModel.HttpPageRequestTrack()
                {
                    start = start,
                    count = count,
                };
                var requestData = SerializerHelper.SerializerObject(requestTrack);
                if (string.IsNullOrEmpty(requestData)){LogMessager.Write(string.Format("HttpCalendar requestData is NULL"),LogMessager.LogMessageType.ERROR);return default(T);}
                LogMessager.Write(string.Format("Start HttpCalendar requestCalendarListURL count:{0}", count), LogMessager.LogMessageType.ERROR);
                var url = string.Format(AdHttpRequestURLManager.getInstence().requestCalendarListURL, _requestIP);
                HttpCalendarRoot respData = SerializerHelper.DeserializeObject<HttpCalendarRoot>(RequestHttpData(url, 10000, "POST", requestData));
                if (respData != null && respData.list != null)
                {
                    // Each calendar on the page costs a further paged request for its events. Its
                    // event list is null if the id is empty or the fetch fails.
                    foreach (var item in respData.list)
                    {
                        item.calendarEventList = GetHttpCalendarEvent(item.id);
                    }
                }
                // The same exact-type rule applies as in Query, but here a wrong T is caught and
                // yields default(T). A null respData converts to null.
                return (T)Convert.ChangeType(respData, typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpCalendar requestCalendarListURL Exception:{0}", ex.StackTrace),
                    LogMessager.LogMessageType.ERROR);
                return default(T);
            }
        }
        public override string Edit(object editObject)
        {
            var res = "";
            try
            {
                var calendar = editObject as HttpCalendarEventModel;
                if (calendar == null){LogMessager.Write(string.Format("Edit HttpCalendar is NULL"), LogMessager.LogMessageType.ERROR);return res;}
                var requestData = SerializerHelper.SerializerObject(calendar);
                var url = string.Format(AdHttpRequestURLManager.getInstence().requestCalendarEventUpdateURL, _requestIP);
                LogMessager.WriteInfo("Start Edit HttpCalendar");
                // Success is judged only by the reply parsing as an event; otherwise res stays
                // empty.
                if (SerializerHelper.DeserializeObject<HttpCalendarEventModel>(RequestHttpData(url, 10000, "POST", requestData)) != null)
                {
                    res = "0000";
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Edit HttpCalendar Exception:{0}", ex.StackTrace),
                    LogMessager.LogMessageType.ERROR);
            }
            return res;
        }
        /// <summary>
        /// 根据日历id 获取 日历事件
        /// </summary>
        /// <param name="id">日历id</param>
        /// <returns></returns>
        private List<HttpCalendarEventModel> GetHttpCalendarEvent(string id)
        {
            // Starts as null so that both the empty-id return and the catch hand back null.
            // Callers can then tell a failure apart from a calendar with no events, which yields
            // an empty list.
            List<HttpCalendarEventModel> calendarEventList = null;
            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    return calendarEventList;
                }
                // Pages through the calendar's events 1000 at a time; the reply's start field gives
                // the next offset and -1 ends the loop.
                var requestTrack = new HttpRequestCalendarEventTrack()
                {
                    calendarId = id, start = 0, count = 1000
                };
                var url = string.Format(AdHttpRequestURLManager.getInstence().requestCalendarEventURL, _requestIP);
                LogMessager.WriteInfo(string.Format("Start GetHttpCalendarEvent id:{0}", id));
                var events = new List<HttpCalendarEventModel>();
                do
                {
                    // An unparseable reply makes Deserialize return null, and reading it then
                    // throws; the catch returns null.
                    var page = SerializerHelper.DeserializeObject<HttpCalendarEventRoot>(RequestHttpData(url, 10000, "POST", SerializerHelper.SerializerObject(requestTrack)));
                    events.AddRange(page.list);
                    requestTrack.start = page.start;
                } while (requestTrack.start != -1);
                // Assigned only after the last page, so a failure partway through discards the
                // pages already read.
                calendarEventList = events;

            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpCalendar GetHttpCalendarEvent Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR); return calendarEventList;
            }
            return calendarEventList;
        }
    }
}
