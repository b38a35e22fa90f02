using System.Runtime.Serialization;
using System.Collections.Generic;

namespace AdHttpCommLibrary.Model
{
    /// <summary>
    /// 请求日历数据实体类
    /// </summary>
    [DataContract]
    public class HttpCalendarDataModel
    {
        /// <summary>
        ///账户名
        /// </summary>
        [DataMember(Name = "accountName")]

        public string accountName { get; set; }
        /// <summary>
        /// 账户描述
        /// </summary>
        [DataMember(Name = "displayName")]

        public string displayName { get; set; }
        /// <summary>
        /// 账户ID
        /// </summary>
        [DataMember(Name = "id")]

        public string id { get; set; }

        /// <summary>
        /// 日历账户集合
        /// </summary>
        public List<HttpCalendarEventModel> calendarEventList { get; set; }
    }
    /// <summary>
    /// 日历数据实体类
    /// </summary>
    [DataContract]
    public class HttpCalendarEventModel
    {
        /// <summary>
        /// 事件ID
        /// </summary>
        [DataMember(Name = "id")]
        public string id { get; set; }
        /// <summary>
        /// 日历账户ID
        /// </summary>
        [DataMember(Name = "calendarId")]
        public string calendarId { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [DataMember(Name = "dtend")]
        public long dtend { get; set; }
        /// <summary>
        /// 开始时间
        /// </summary>
        [DataMember(Name = "dtstart")]
        public long dtstart { get; set; }

        /// <summary>
        /// 时程标题
        /// </summary>
        [DataMember(Name = "title")]

        public string title { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        [DataMember(Name = "description")]

        public string description { get; set; }

        /// <summary>
        /// 位置
        /// </summary>
        [DataMember(Name = "location")]
        public string location { get; set; }
    }
    /// <summary>
    /// Http日历请求数据集合
    /// </summary>
    public class HttpCalendarRoot
    {
        /// <summary>
        /// 数据集合
        /// </summary>
        public List<HttpCalendarDataModel> list { get; set; }

        /// <summary>
        /// 起始位置
        /// </summary>
        public int start { get; set; }
    }
    /// <summary>
    /// Http请求日历事件集合
    /// </summary>
    public class HttpCalendarEventRoot
    {
        /// <summary>
        /// 数据集合
        /// </summary>
        public List<HttpCalendarEventModel> list { get; set; }

        /// <summary>
        /// 起始位置
        /// </summary>
        public int start { get; set; }
    }
    /// <summary>
    /// 请求日历事件实体类
    /// </summary>
    public class HttpRequestCalendarEventTrack
    {
        /// <summary>
        /// 日历账户ID
        /// </summary>
        public string calendarId { get; set; }
        /// <summary>
        /// 起始位置
        /// </summary>
        public int start { get; set; }
        /// <summary>
        /// 请求数量
        /// </summary>
        public int count { get; set; }
    }
    /// <summary>
    /// 删除实体类
    /// </summary>
    public class HttpRequestDelCalendarItem
    {
        /// <summary>
        /// Event id from HttpCalendarEventModel.id.
        /// </summary>
        public string id { get; set; }
    }
    /// <summary>
    /// 删除实体类
    /// </summary>
    public class HttpRequestDelCalendar
    {
        /// <summary>
        /// The property name itself is the request key, since this class has no DataContract.
        /// </summary>
        public List<HttpRequestDelCalendarItem> delCalendar { get; set; }
    }
}
