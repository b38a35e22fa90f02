namespace AdCommLibrary.Enum
{
    /// <summary>
    /// 通讯类别
    /// </summary>
    public enum CommunicateCategory
    {
        /// <summary>
        /// 音频
        /// </summary>
        AUDIO = 0,

        /// <summary>
        /// 设备
        /// </summary>
        DEVICE,

        /// <summary>
        /// 视频
        /// </summary>
        VIDEO,

        /// <summary>
        /// 图片
        /// </summary>
        IMAGE,

        /// <summary>
        /// 日历
        /// </summary>
        CALENDAR,

        /// <summary>
        /// 通话记录
        /// </summary>
        CALLLOG,

        /// <summary>
        /// 联系人
        /// </summary>
        CONTACT,

        /// <summary>
        /// 短信
        /// </summary>
        SMS,

        /// <summary>
        /// 请求权限
        /// </summary>
        RequestPermission,

        /// <summary>
        /// 设置APK权限
        /// </summary>
        SETAPKPERMISSION,

        /// <summary>
        /// 文档
        /// </summary>
        DOUCMENT,

        /// <summary>
        /// 书签
        /// </summary>
        BOOKMARK,

        /// <summary>
        /// 导出line
        /// </summary>
        LINE,

        /// <summary>
        /// 导出WhatsApp
        /// </summary>
        WhatsApp,

        /// <summary>
        /// 插拔APK
        /// </summary>
        APK,

        /// <summary>
        /// 铃声
        /// </summary>
        RINGTONE,

        /// <summary>
        /// 应用管理
        /// </summary>
        APP,
    }
}
