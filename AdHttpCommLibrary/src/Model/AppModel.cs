using System.Runtime.Serialization;
using System.Collections.Generic;
using HttpLib;

namespace AdHttpCommLibrary.Model
{
    /// <summary>
    /// 对应应用实体类
    /// </summary>
    [DataContract]
    public class HttpAppModel
    {
        /// <summary>
        /// 类型
        /// </summary>
        [DataMember(Name = "flage")]
        public int flage { get; set; }

        /// <summary>
        /// The attribute sits above the doc comment but still applies to the property; the wire key
        /// is "name".
        /// </summary>
        [DataMember(Name = "name")]
        /// <summary>
        /// 应用名称
        /// </summary>
        public string appname { get; set; }
        
        /// <summary>
        /// Wire key "packageName"; this is the value a HttpDeleteApkTrack expects.
        /// </summary>
        [DataMember(Name = "packageName")]
        /// <summary>
        /// 应用包名
        /// </summary>
        public string pname { get; set; }

        /// <summary>
        /// 应用大小
        /// </summary>
        [DataMember(Name = "size")]
        public int size { get; set; }
        /// <summary>
        /// 缩略图文件路径
        /// </summary>
        [DataMember(Name = "thumbnailUrl")]
        public string thumbnailUrl { get; set; }

        /// <summary>
        /// Maps the "url" key.
        /// </summary>
        [DataMember(Name = "url")]
        public string scrPath { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        [DataMember(Name = "versionCod")]
        public int versionCod { get; set; }
        /// <summary>
        /// 版本名称
        /// </summary>
        [DataMember(Name = "versionName")]
        public string versionName { get; set; }
        /// <summary>
        /// 下载url
        /// </summary>
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl { get; set; }
        /// <summary>
        /// 缩略图
        /// </summary>
        public byte[] bytes { get; set; }
    }

    /// <summary>
    /// Page of apps; start is the offset this page begins at.
    /// </summary>
    public class HttpAppRoot
    {
        /// <summary>
        ///数据集合
        /// </summary>
        public List<HttpAppModel> list { get; set; }
        /// <summary>
        /// Offset of the first item in list.
        /// </summary>
        public int start { get; set; }
    }
    /// <summary>
    /// 请求应用列表实体类
    /// </summary>
    public class HttpRequestApkTrack
    {
        /// <summary>
        ///起始位置
        /// </summary>
        public int start { get; set; }

        /// <summary>
        /// Number of apps asked for, counted from start.
        /// </summary>
        public int count { get; set; }

    }

    /// <summary>
    /// 删除应用实体类
    /// </summary>
    public class HttpDeleteApkTrack
    {
        /// <summary>
        ///应用包名
        /// </summary>
        public string packageName { get; set; }

    }
    /// <summary>
    /// 删除应用返回实体类
    /// </summary>
    public class HttpDeleteApkResultTrack
    {
        /// <summary>
        ///删除结果
        /// </summary>
        public string result { get; set; }

    }
}
