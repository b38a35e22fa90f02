namespace AdCommLibrary.Enum
{
    /// <summary>
    /// Document MIEM type.
    /// </summary>
    public enum DocumentMIME
    {
        /// <summary>
        /// Movies 类型
        /// </summary>
        Movies = 0,

        /// <summary>
        /// Music 类型
        /// </summary>
        Music = 1,

        /// <summary>
        /// 图片 类型
        /// </summary>
        PhotoLibrary = 2,

        /// <summary>
        /// 书籍 类型
        /// </summary>
        iBooks = 3,

        /// <summary>
        /// 文档 类型
        /// </summary>
        Document = 4,

        /// <summary>
        /// 压缩文件 类型
        /// </summary>
        Compressed = 5,
    }
}
