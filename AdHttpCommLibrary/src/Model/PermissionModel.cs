using System.Collections.Generic;

namespace AdHttpCommLibrary.Model
{
    /// <summary>
    /// http返回权限结果实体类
    /// </summary>
    public class HttpRequestPermissionResultTrack
    {
        /// <summary>
        /// 是否有授权
        /// </summary>
        public bool available { get; set; }
    }

    /// <summary>
    /// 权限实体类
    /// </summary>
    public class HttpRequestPermissionItemTrack
    {
        /// <summary>
        /// 权限id
        /// </summary>
        public string id { get; set; }
    }
    /// <summary>
    /// http请求权限实体类
    /// </summary>
    public class HttpRequestPermissionTrack
    {
        /// <summary>
        /// The property name is used as the request key.
        /// </summary>
        public List<HttpRequestPermissionItemTrack> permissions { get; set; }
    }
}
