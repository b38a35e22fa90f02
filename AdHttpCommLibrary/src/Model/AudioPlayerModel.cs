/*
 * Describes the audio data exchanged with the device: album and track records mapped from JSON
 * keys through data-contract names, a page wrapper holding a track list with its start offset, and
 * a delete shape that lists track ids. A track's display name reads and writes its title, and its
 * extension is worked out on every read from the url property by the string helpers at the end.
 * The helpers swallow every exception and fall back to an empty string or to the input, so callers
 * never see an error from a malformed name.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using HttpLib;
using System.IO;
using System;

namespace AdHttpCommLibrary.Model
{
    /// <summary>
    /// 对应音频专辑实体类
    /// </summary>
    [DataContract]
    public class HttpAudioAlbumModel
    {
        /// <summary>
        ///专辑id
        /// </summary>
        [DataMember(Name = "albumId")]
        public string albumId { get; set; }

        /// <summary>
        /// These three flags are read as booleans from the device's JSON; a key missing from the
        /// payload leaves its flag false.
        /// </summary>
        [DataMember(Name = "canDelete")]
        public bool canDelete { get; set; }

        [DataMember(Name = "canDeleteBucket")]
        public bool canDeleteBucket { get; set; }

        [DataMember(Name = "canImport")]
        public bool canImport { get; set; }
        /// <summary>
        /// 专辑下歌曲数量
        /// </summary>
        [DataMember(Name = "count")]
        public int count { get; set; }
        /// <summary>
        /// 专辑名称
        /// </summary>
        [DataMember(Name = "name")]

        public string name { get; set; }
        /// <summary>
        /// 显示图片地址
        /// </summary>
        [DataMember(Name = "thumbnailUrl")]

        public string thumbnailUrl { get; set; }
    }
    /// <summary>
    /// 对应音频实体类
    /// </summary>
    [DataContract]
    public class HttpAudioModel
    {
        /// <summary>
        /// 音频id
        [DataMember(Name = "id")]
        public string id { get; set; }
        /// <summary>
        /// 音频标题
        /// </summary>
        [DataMember(Name = "name")]
        public string title { get; set; }
        /// <summary>
        /// 歌手
        /// </summary>
        [DataMember(Name = "artist")]
        public string singer { get; set; }
        /// <summary>
        /// 专辑名
        /// </summary>
        [DataMember(Name = "album")]
        public string album { get; set; }
        /// <summary>
        /// 专辑Id
        [DataMember(Name = "albumId")]
        public string albumId { get; set; }

        /// <summary>
        /// 下载地址
        /// </summary>
        [DataMember(Name = "url")]
        public string url { get; set; }

        /// <summary>
        /// 音频大小
        /// </summary>
        [DataMember(Name = "size")]
        public int size { get; set; }
        /// <summary>
        /// 歌曲时间长度(单位：秒)
        /// </summary>
        [DataMember(Name = "duration")]
        public int time { get; set; }

        /// <summary>
        /// 展示的名称
        /// </summary>
        public string displayName { get { return title; } set { title = value; } }
        /// <summary>
        /// 后缀名
        /// </summary>
        public string extension { get { return HttpTools.GetExtension(url); } }

        /// <summary>
        /// MIME类型
        /// </summary>
        [DataMember(Name = "mimetype")]
        public string mimetype { get; set; }
        /// <summary>
        /// 缩略图下载地址
        /// </summary>
        [DataMember(Name = "thumbnailUrl")]

        public string thumbnailUrl { get; set; }
        /// <summary>
        /// 下载算专辑图片
        /// </summary>
        [DataMember(Name = "downloadUrl")]

        public string downloadUrl { get; set; }
        /// <summary>
        /// 音频图片数据
        /// </summary>
        public byte[] artWorkPhoto { get; set; }
    }
    /// <summary>
    /// 获取专辑的信息列表
    /// </summary>
    public class HttpAudioRoot
    {

        /// <summary>
        ///专辑list
        /// </summary>
        public List<HttpAudioModel> list { get; set; }

        /// <summary>
        /// 起始位置
        /// </summary>
        public int start { get; set; }
    }
    /// <summary>
    /// 删除实体类
    /// </summary>
    public class HttpAudioDeleteItemTrack
    {
        /// <summary>
        /// 音频文件ID
        /// </summary>
        public string id { get; set; }
    }
    /// <summary>
    /// 删除实体类
    /// </summary>
    public class HttpAudioDeleteTrack
    {
        /// <summary>
        /// 删除条目集合
        /// </summary>
        public List<HttpAudioDeleteItemTrack> delAudioData { get; set; }
    }

    /// <summary>
    /// String helpers used by the models; neither method throws, and each falls back to a default
    /// on any exception.
    /// </summary>
    public class HttpTools
    {
        public static string GetExtension(string url)
        {

            string ex = "";
            try
            {
                // Takes everything after the last dot anywhere in the string: for "dir/song.mp3"
                // the length is 12 and the last dot is at 8, so start 9 and length 12-8-1=3 give
                // "mp3". With no dot, LastIndexOf is -1, so start 0 and length Length return the
                // whole string.
                ex = url.Substring(url.LastIndexOf(".") + 1, url.Length - url.LastIndexOf(".") - 1);
            }
            catch 
            {
                // Reached for a null url, which becomes an empty extension.
                ex = "";
            }
            return ex;

        }
        /// <summary>
        /// 清除文件类型结尾的附属信息
        /// </summary>
        public static string ClearExistExtensionName(string fileName)
        {
            string t= fileName;

            try
            {
                // Strips the directory and only the last extension: "music/song.mp3" gives "song"
                // and "a.b.c" gives "a.b". For null the framework returns null without throwing.
                t = Path.GetFileNameWithoutExtension(fileName);
            }
            catch 
            {
                // If Path throws on the name, the input comes back unchanged.
                t = fileName;
            }
            return t;
        }
    }
}
