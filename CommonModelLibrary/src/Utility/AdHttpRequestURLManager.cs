/*
 * Holds the phone app's endpoint templates in a single shared instance. Callers fill them with
 * string.Format, passing the phone's "ip:port" and, for templates with {1}, an item id. Only
 * requestWIFIURL can be changed; every other template is fixed when the instance is built.
 */
using System;

namespace CommonModelLibrary.Utility
{
    /// <summary>
    /// URL templates of the phone app's HTTP and WebSocket services; {0} is the phone's "ip:port"
    /// and {1}, where there is one, the id of the item asked for.
    /// </summary>
    public class AdHttpRequestURLManager
    {
        /// <summary>
        /// Built when the type is first used, which is also when PAIRING_SERVER_URL is read.
        /// </summary>
        private static readonly AdHttpRequestURLManager _instence = new AdHttpRequestURLManager();

        /// <summary>
        /// Every call returns the same instance, so a change to requestWIFIURL is seen by all
        /// callers.
        /// </summary>
        public static AdHttpRequestURLManager getInstence()
        {
            return _instence;
        }

        /// <summary>
        /// The pairing server; {0} is "qrcode?platform=win" or a token being polled. A setting:
        /// the PAIRING_SERVER_URL environment variable, or this property.
        /// </summary>
        public string requestWIFIURL { get; set; } = Environment.GetEnvironmentVariable("PAIRING_SERVER_URL") ?? "http://127.0.0.1:8099/pair/{0}";

        public string webSocketWSRequest { get; } = "ws://{0}/websocket";

        /// <summary>
        /// Templates with one placeholder ignore any extra argument given to string.Format, so
        /// passing an id to them does no harm.
        /// </summary>
        public string requestDeviceInfoURL { get; } = "http://{0}/device/info";
        public string requestDownloadURL { get; } = "http://{0}/files/download?id={1}";
        public string requestThumbnailURL { get; } = "http://{0}/applications/icon?id={1}";
        public string requestApkListURL { get; } = "http://{0}/applications/getList";
        /// <summary>
        /// The uninstall, upload and permission templates have no {1}, so the item they act on is
        /// not part of the URL.
        /// </summary>
        public string requestApkDelURL { get; } = "http://{0}/applications/uninstall";
        public string requestApkUploadURL { get; } = "http://{0}/applications/postUploadFile";
        public string requestPermissionSetURL { get; } = "http://{0}/applications/permissions";
        public string requestAudioListURL { get; } = "http://{0}/audios/getList";
        public string requestAudioAlbumURL { get; } = "http://{0}/audios/albums";
        public string requestAudioDeleteURL { get; } = "http://{0}/audios/delete";
        public string requestAudioEraseURL { get; } = "http://{0}/audios/eraseDevice";
        public string requestAudioUploadURL { get; } = "http://{0}/audios/postUploadFile";
        /// <summary>
        /// Here the id goes in a query string, as in the icon, photo and audio thumbnail templates;
        /// only the video thumbnail differs.
        /// </summary>
        public string requestAudioThumbnailURL { get; } = "http://{0}/audios/thumbnail?id={1}";
        public string requestCalendarListURL { get; } = "http://{0}/calendars/getList";
        public string requestCalendarEventURL { get; } = "http://{0}/calendars/events";
        public string requestCalendarEventInsertURL { get; } = "http://{0}/calendars/insertEvent";
        public string requestCalendarEventUpdateURL { get; } = "http://{0}/calendars/updateEvent";
        public string requestCalendarEventDelURL { get; } = "http://{0}/calendars/deleteEvent";
        public string requestCalendarEraseURL { get; } = "http://{0}/calendars/eraseDevice";
        public string requestCallogListURL { get; } = "http://{0}/calllogs/getList";
        public string requestCallogInsertURL { get; } = "http://{0}/calllogs/insert";
        public string requestCallogDelURL { get; } = "http://{0}/calllogs/delete";
        public string requestCallLogEraseURL { get; } = "http://{0}/calllogs/eraseDevice";
        /// <summary>
        /// Contacts, messages and call logs each have getList, insert, delete and eraseDevice
        /// templates; only contacts add update.
        /// </summary>
        public string requestContactListURL { get; } = "http://{0}/contacts/getList";
        public string requestContactInsertURL { get; } = "http://{0}/contacts/insert";
        public string requestContactUpateURL { get; } = "http://{0}/contacts/update";
        public string requestContactDelURL { get; } = "http://{0}/contacts/delete";
        public string requestContactEraseURL { get; } = "http://{0}/contacts/eraseDevice";
        public string requestContactHeadImgURL { get; } = "http://{0}/contacts/photo?id={1}";
        /// <summary>
        /// No file template takes an id except requestDownloadURL above.
        /// </summary>
        public string requestFilelistURL { get; } = "http://{0}/files/getList";
        public string requestFileSearchURL { get; } = "http://{0}/files/search";
        public string requestFileCreatefolderURL { get; } = "http://{0}/files/createFolder";
        public string requestFileReNameURL { get; } = "http://{0}/files/rename";
        public string requestFileMoveURL { get; } = "http://{0}/files/move";
        public string requestFileDelURL { get; } = "http://{0}/files/delete";
        public string requestFileUploadURL { get; } = "http://{0}/files/postUploadFile";
        public string requestRingtoneListURL { get; } = "http://{0}/ringtones/getList";
        public string requestSMSListURL { get; } = "http://{0}/messages/getList";
        public string requestSMSInsertURL { get; } = "http://{0}/messages/insert";
        public string requestSMSDelURL { get; } = "http://{0}/messages/delete";
        public string requestSMSEraseURL { get; } = "http://{0}/messages/eraseDevice";
        public string requestSMSUploadURL { get; } = "http://{0}/messages/postUploadFile";
        public string requestSMSIsDefAppURL { get; } = "http://{0}/messages/isDefaultApp";
        public string requestSMSSetDefAppURL { get; } = "http://{0}/messages/setDefaultApp";
        public string requestSMSReDefAppURL { get; } = "http://{0}/messages/resetDefaultApp";
        public string requestVideoAlbumURL { get; } = "http://{0}/videos/albums";
        public string requestVideoListURL { get; } = "http://{0}/videos/getList";
        public string requestVideoUploadURL { get; } = "http://{0}/videos/postUploadFile";
        public string requestVideoDelURL { get; } = "http://{0}/videos/delete";
        public string requestVideoThumbnailURL { get; } = "http://{0}/videos/thumbnail/{1}";
        /// <summary>
        /// eraseDevice exists for audio, calendars, call logs, contacts, messages and video, but
        /// not for files.
        /// </summary>
        public string requestVideoEraseURL { get; } = "http://{0}/videos/eraseDevice";
    }
}
