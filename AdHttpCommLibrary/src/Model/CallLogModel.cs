using System.Runtime.Serialization;
using System.Collections.Generic;

namespace AdHttpCommLibrary.Model
{
    /// <summary>
    /// 对应通话记录实体类
    /// </summary>
    [DataContract]
    public class HttpCallLogModel
    {
        /// id
        [DataMember(Name = "id")]
        public string id { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        [DataMember(Name = "date")]
        public string Date { get; set; }
        /// <summary>
        /// 通话号码
        /// </summary>
        [DataMember(Name = "phoneNumber")]
        public string number { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        [DataMember(Name = "type")]
        public string type { get; set; }
        /// <summary>
        /// 通话记录名
        /// </summary>
        [DataMember(Name = "cachedName")]
        public string cachedname { get; set; }
        /// <summary>
        /// 时长
        /// </summary>
        [DataMember(Name = "duration")]
        public string duration { get; set; }
    }
    /// <summary>
    /// 获取通话记录实体类
    /// </summary>
    public class HttpCallLogRoot
    {
        /// <summary>
        ///通话记录
        public List<HttpCallLogModel> list { get; set; }

        /// <summary>
        /// 起始位置
        /// </summary>
        public int start { get; set; }
    }
    /// <summary>
    /// 删除实体类
    /// </summary>
    public class HttpRequestDelCallLogItemTrack
    {
        /// <summary>
        /// Id of a HttpCallLogModel to delete.
        /// </summary>
        public string id { get; set; }
    }

    /// <summary>
    /// 删除实体类
    /// </summary>
    public class HttpRequestDelCallLogTrack
    {
        /// <summary>
        /// 删除条目集合
        /// </summary>
        public List<HttpRequestDelCallLogItemTrack> delCalllog { get; set; }
    }
    /// <summary>
    /// 修改通话记录实体类
    /// </summary>
    [DataContract]
    public class HttpCalllogInsertTrack
    {
        /// <summary>
        /// 时程长度
        /// </summary>
        [DataMember(Name = "duration")]
        public string duration { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        [DataMember(Name = "type")]
        public string type { get; set; }
        /// <summary>
        /// 号码
        /// </summary>
        [DataMember(Name = "number")]

        public string number { get; set; }
        /// <summary>
        /// 时间
        /// </summary>
        [DataMember(Name = "date")]

        public string date { get; set; }
    }
}
