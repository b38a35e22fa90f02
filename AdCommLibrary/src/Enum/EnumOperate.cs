namespace AdCommLibrary.Enum
{
    /// <summary>
    /// 操作类型
    /// </summary>
    public enum EnumOperate
    {
        /// <summary>
        /// 导入
        /// </summary>
        IMPORT,

        /// <summary>
        /// 导出
        /// </summary>
        EXPORT,

        /// <summary>
        /// 查询
        /// </summary>
        QUERY,

        /// <summary>
        /// 删除
        /// </summary>
        DELETE,

        /// <summary>
        /// 备份还原
        /// </summary>
        SYNC,

        /// <summary>
        /// 操作缩略图
        /// </summary>
        THUMBNAIL,

        /// <summary>
        /// 存储信息
        /// </summary>
        STORAGE,

        /// <summary>
        /// 握手(屏幕投射)
        /// </summary>
        SHAKEHAND,

        /// <summary>
        /// 设置短信应用
        /// </summary>
        SETSMSAPP,

        /// <summary>
        /// 检查是否为默认短信应用
        /// </summary>
        CHECKSMSDEFAPP,

        /// <summary>
        /// 附件类型
        /// </summary>
        ATTACHMENT,

        /// <summary>
        /// Root状态
        /// </summary>
        ROOTSTATE,

        /// <summary>
        /// 导出文件Bytes[]
        /// </summary>
        ExportFileBytes,

        /// <summary>
        /// 转换功能
        /// </summary>
        SWITCH,

        /// <summary>
        /// 创建相册文件夹
        /// </summary>
        CREATEFOLDER,

        /// <summary>
        /// 文件的重命名
        /// </summary>
        RENAME,

        /// <summary>
        /// 图片 文件夹的移动
        /// </summary>
        MOVE,

        /// <summary>
        /// Document 查询数据
        /// </summary>
        DOUCMENTQUERY,

        /// <summary>
        /// App 安装、更新、卸载相关
        /// </summary>
        UPDATE,

        /// <summary>
        /// 隐藏照片功能
        /// </summary>
        HIDEIMAGE,

        /// <summary>
        /// 显示照片功能
        /// </summary>
        SHOWIMAGE,

        /// <summary>
        /// 上传 headimage功能
        /// </summary>
        UPLOADHEADIMAGE,

        /// <summary>
        /// 智能清理
        /// </summary>
        ERASE,

        /// <summary>
        /// Values are implicit and follow declaration order, so entries are only ever added at the
        /// end. Inserting one in the middle would renumber the values after it.
        /// </summary>
        RENAMEALBUM,

        /// <summary>
        /// Keep this as the last entry. Adding new operations after it keeps every existing ordinal
        /// unchanged.
        /// </summary>
        DELETEALBUM,
    }
}
