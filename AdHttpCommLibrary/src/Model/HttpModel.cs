/*
 * Defines the serializable shapes exchanged over HTTP for contacts, files, photos, ringtones, SMS
 * threads and videos. On types marked [DataContract], only members tagged [DataMember] are written
 * or read, under the Name given. Untagged properties, such as image bytes, child lists and derived
 * extension values, therefore stay local to the client. Listing responses share a root holding a
 * list and a start value, and listing requests send start and count. Several wire names differ
 * from the C# names, so renaming a property leaves the payload unchanged but changing a Name
 * alters it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AdHttpCommLibrary.Model
{
    #region Contact

    /// <summary>
    /// Request-side contact shape that sends display name, note and company fields as plain
    /// strings. To callers it exposes displayname and note as HttpStringValues wrappers built on
    /// those strings.
    /// </summary>
    [DataContract]
    public class HttpReqContactModel1
    {
        [DataMember(Name = "id")]
        public string id { get; set; }
        [DataMember(Name = "rowContactId")]
        public string rowContactId { get; set; }
        /// <summary>
        /// Cached wrapper returned by the displayname getter; the same instance is reused on every
        /// read.
        /// </summary>
        private HttpStringValues _displayname = new HttpStringValues();
        /// <summary>
        /// The wire key "displayname" carries this flat string, not the wrapper object, which is
        /// why the wrapper property below has no DataMember.
        /// </summary>
        [DataMember(Name = "displayname")]
        public string httpdisplayname { get; set; }
        public HttpStringValues displayname
        {
            // Each read overwrites the cached wrapper with dataid 0, isdelete true and the current
            // string, so any dataid or isdelete a caller set earlier is lost. For example,
            // assigning {value "A", dataid 5, isdelete false} and reading back yields that same
            // object holding "A", 0 and true.
            get
            {
                _displayname.dataid = 0;
                _displayname.isdelete = true;
                _displayname.value = httpdisplayname;
                return _displayname;
            }
            // Keeps the given instance and copies its value into the serialized string; assigning
            // null throws NullReferenceException when .value is read.
            set
            {
                _displayname = value;
                httpdisplayname = _displayname.value;
            }
        }
        /// <summary>
        /// Backing wrapper for note, rebuilt on each read exactly like _displayname.
        /// </summary>
        private HttpStringValues _note = new HttpStringValues();
        [DataMember(Name = "note")]
        public string httpnote{ get; set; }
        /// <summary>
        /// Same wrapper scheme as displayname: reads force dataid 0 and isdelete true around
        /// httpnote, and writes copy the value into httpnote.
        /// </summary>
        public HttpStringValues note
        {
            get
            {
                _note.dataid = 0;
                _note.isdelete = true;
                _note.value = httpnote;
                return _note;
            }
            set
            {
                _note = value;
                httpnote = _note.value;
            }
        }
        [DataMember(Name = "phoneData")]
        public List<HttpLableValues> phoneData { get; set; }

        [DataMember(Name = "emailData")]
        public List<HttpLableValues> emailData { get; set; }

        /// <summary>
        /// Websites travel as bare strings in this shape, unlike the HttpStringValues list used by
        /// HttpContactModel.
        /// </summary>
        [DataMember(Name = "websiteData")]
        public List<string> websiteData { get; set; }

        /// <summary>
        /// Without a DataMember this list is not serialized in this shape, and the same holds for
        /// relationData, nickname, contactPhoto and headImage.
        /// </summary>
        public List<HttpLableValues> imData { get; set; }

        [DataMember(Name = "addressData")]
        public List<HttpLableValues> addressData { get; set; }

        [DataMember(Name = "eventData")]
        public List<HttpLableValues> eventData { get; set; }

        public List<HttpLableValues> relationData { get; set; }

        public HttpStringValues nickname { get; set; }
        [DataMember(Name ="isImage")]
        public bool isImage { get; set; }
        public byte[] contactPhoto { get; set; }
        public HttpStringValues headImage { get; set; }//头像
        /// <summary>
        /// Company job and name are flat strings here, whereas HttpContactModel carries them as
        /// HttpStringValues.
        /// </summary>
        [DataMember(Name = "companyJob")]
        public string companyJob { get; set; }
        [DataMember(Name = "companyName")]
        public string companyName { get; set; }

    }

    /// <summary>
    /// Contact shape in which every single-valued text item is an HttpStringValues object and every
    /// multi-valued item is a list of HttpLableValues, so each entry carries its own dataid and
    /// isdelete flag.
    /// </summary>
    [DataContract]
    public class HttpContactModel
    {
        [DataMember(Name = "id")]
        public string id { get; set; }

        [DataMember(Name = "rowContactId")]
        public string rowContactId { get; set; }

        [DataMember(Name = "displayname")]
        public HttpStringValues displayname { get; set; }
        /// <summary>
        /// companyJob, companyName and headImage are public fields rather than properties;
        /// DataMember serializes fields the same way.
        /// </summary>
        [DataMember(Name = "companyJob")]
        public HttpStringValues companyJob;
        [DataMember(Name = "companyName")]
        public HttpStringValues companyName;
        [DataMember(Name = "note")]
        public HttpStringValues note { get; set; }
        [DataMember(Name = "headImage")]
        public HttpStringValues headImage;

        [DataMember(Name = "phoneData")]
        public List<HttpLableValues> phoneData { get; set; }

        [DataMember(Name = "emailData")]
        public List<HttpLableValues> emailData { get; set; }

        [DataMember(Name = "websiteData")]
        public List<HttpStringValues> websiteData { get; set; }

        [DataMember(Name = "imData")]
        public List<HttpLableValues> imData { get; set; }

        [DataMember(Name = "addressData")]
        public List<HttpLableValues> addressData { get; set; }

        [DataMember(Name = "eventData")]
        public List<HttpLableValues> eventData { get; set; }

        [DataMember(Name ="relationData")]
        public List<HttpLableValues> relationData { get; set; }

        [DataMember(Name ="nickname")]
        public HttpStringValues nickname { get; set; }
        [DataMember(Name ="isImage")]
        public bool isImage { get; set; }
        /// <summary>
        /// Untagged, so photo bytes never travel in this contact payload; of the image members only
        /// isImage is serialized.
        /// </summary>
        public byte[] contactPhoto { get; set; }
        
    }

    /// <summary>
    /// One editable value plus the dataid and isdelete fields, which HttpReqContactModel1 forces to
    /// 0 and true for its name and note.
    /// </summary>
    [DataContract]
    public class HttpStringValues
    {
        [DataMember(Name = "value")]
        public string value { get; set; }

        [DataMember(Name = "isdelete")]
        public bool isdelete { get; set; }

        [DataMember(Name = "dataid")]
        public int dataid { get; set; }
    }

    /// <summary>
    /// Labelled value used for phone, email, address, event, IM and relation entries; the "lable"
    /// spelling is part of the wire key and must stay.
    /// </summary>
    [DataContract]
    public class HttpLableValues
    {
        [DataMember(Name = "lable")]
        public string lable { get; set; }

        [DataMember(Name = "value")]
        public string value { get; set; }

        [DataMember(Name = "isdelete")]
        public bool isdelete { get; set; }

        [DataMember(Name = "dataid")]
        public int dataid { get; set; }

        /// <summary>
        /// The "0" default comes from the initializer, which runs only on normal construction. A
        /// serializer that skips constructors, as DataContractSerializer does, leaves this null
        /// when the key is missing.
        /// </summary>
        [DataMember(Name = "labletype")]
        public string labletype { get; set; } = "0";
    }
    /// <summary>
    /// One page of contacts returned with a start value, pairing with the start and count sent in
    /// HttpRequestContactListTrack.
    /// </summary>
    [DataContract]
    public class HttpContactRoot
    {
        [DataMember(Name ="list")]
        public List<HttpContactModel> list { get; set; }
        [DataMember(Name ="start")]
        public int start { get; set; }
    }

    /// <summary>
    /// Page request for contacts: the start position and the number of entries wanted.
    /// </summary>
    public class HttpRequestContactListTrack
    {
        public int start { get; set; }
        public int count { get; set; }
    }


    public class HttpRequestDelContactItemTrack
    {
        public string id { get; set; }
    }

    /// <summary>
    /// Contacts to delete, each wrapped as an object holding only its id.
    /// </summary>
    public class HttpRequestDelContactTrack
    {
        
        public List<HttpRequestDelContactItemTrack> delContact { get; set; }
    }

    #endregion

    #region HttpFile
    /// <summary>
    /// File or folder entry; the same type nests child entries in fileList.
    /// </summary>
    [DataContract]
    public class HttpDocumentModel
    {
        /// <summary>
        /// Ensures fileList is an empty list rather than null after normal construction, so callers
        /// can add children directly. This does not run under serializers that bypass constructors.
        /// </summary>
        public HttpDocumentModel()
        {
            if (fileList == null)
            {
                fileList = new List<HttpDocumentModel>();
            }
        }

        /// <summary>
        /// The wire key fileName feeds displayName, parentId feeds parentName and fileId feeds
        /// filePath, so the C# names do not match the payload names.
        /// </summary>
        [DataMember(Name ="fileName")]
        public string displayName { get; set; }
        [DataMember(Name = "parentId")]
        public string parentName
        {
            get;
            set;
        }
        [DataMember(Name = "fileId")]
        public string filePath
        {
            get;
            set;
        }
        [DataMember(Name = "size")]
        public long fileSize
        {
            get;
            set;
        }
        [DataMember(Name = "folder")]
        public bool folder
        {
            get;
            set;
        }
        /// <summary>
        /// Not serialized; it is the inverse view of folder, so setting isFile true sets folder
        /// false and reading it returns !folder.
        /// </summary>
        public bool isFile
        {
            get
            {
                return !folder;
            }
            set
            {
                folder = !value;
            }
        }
        /// <summary>
        /// createTime is received as a long and stored under the name time.
        /// </summary>
        [DataMember(Name = "createTime")]
        public long time
        {
            get;
            set;
        }
        [DataMember(Name = "mimeType")]
        public string mimeType
        {
            get;
            set;
        }
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl
        {
            get;
            set;
        }
        /// <summary>
        /// Recomputed from filePath on every read through HttpTools.GetExtension; nothing is
        /// stored.
        /// </summary>
        public string extension => HttpTools.GetExtension(filePath);
        /// <summary>
        /// Child entries kept on the client only; with no DataMember they are not part of the
        /// payload.
        /// </summary>
        public List<HttpDocumentModel> fileList { get; set; }
    }
    /// <summary>
    /// One page of file entries with its start value.
    /// </summary>
    public class HttpDocumentRoot
    {
        public List<HttpDocumentModel> list { get; set; }
        public int start { get; set; }
    }
    /// <summary>
    /// Deletes by a plain string list under delFileData, while HttpDeleteFileTrack uses the same
    /// key with fileId objects.
    /// </summary>
    public class HttpDocumentDelTrack
    {
        public List<string> delFileData { get; set; }
    }
    /// <summary>
    /// Folder creation: parentId names where to create it and fileName gives the new folder's name.
    /// </summary>
    public class HttpCreateFolderTrack
    {
        public string parentId { get; set; }
        public string fileName { get; set; }
    }
    /// <summary>
    /// Lists the children of parentId one page at a time using start and count.
    /// </summary>
    public class HttpDocumentTrack
    {
        public string parentId { get; set; }
        public int start { get; set; }
        public int count { get; set; }
    }
    /// <summary>
    /// File search by type and keyword, paged with start and count.
    /// </summary>
    public class HttpSearchFileTrak
    {
        public string type { get; set; }
        public string keyword { get; set; }
        public int start { get; set; }
        public int count { get; set; }
    }
    public class HttpDeleteFileItemTrack
    {
        public string fileId { get; set; }
    }
    public class HttpDeleteFileTrack
    {
        public List<HttpDeleteFileItemTrack> delFileData { get; set; }
    }
    /// <summary>
    /// Rename request giving the old path in oriPath and the new one in desPath.
    /// </summary>
    [DataContract]
    public class HttpFileRenameTrack
    {
        [DataMember(Name = "oriPath")]
        public string oriPath { get; set; }
        [DataMember(Name = "desPath")]
        public string desPath { get; set; }
    }
    #endregion
    #region Http Photo
    /// <summary>
    /// Photo album entry; canDelete, canDeleteBucket and canImport are strings here, while
    /// HttpVideoAlbumModel carries the same names as bools.
    /// </summary>
    public class HttpPhotoAlbumModel
    {
        public string albumId { get; set; }
        public string album { get; set; }
        public string canDelete { get; set; }
        public string canDeleteBucket { get; set; }
        public string canImport { get; set; }
        public int count { get; set; }
        public string name { get; set; }
        public string thumbnailUrl { get; set; }
    }
    /// <summary>
    /// Photo entry; parentNode has no DataMember and stays on the client.
    /// </summary>
    [DataContract]
    public class HttpPhotoModel
    {
        [DataMember(Name = "id")]
        public string id { get; set; }
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "size")]
        public long size { get; set; }
        [DataMember(Name = "url")]
        public string url { get; set; }
        [DataMember(Name = "albumId")]
        public string albumId { get; set; }
        [DataMember(Name = "createTime")]
        public long createTime { get; set; }
        [DataMember(Name = "thumbnailId")]
        public string thumbnailId { get; set; }
        [DataMember(Name = "thumbnailUrl")]
        public string thumbnailUrl { get; set; }
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl { get; set; }
        public string parentNode { get; set; }
    }

    public class HttpPhotoRoot
    {
        public List<HttpPhotoModel> list { get; set; }
        public int start { get; set; }
    }

    /// <summary>
    /// Pairs an album (bucketData) with a photo (photoData) in one request.
    /// </summary>
    public class HttpCreatePhotoGroupTrack
    {
        public HttpPhotoAlbumModel bucketData { get; set; }
        public HttpPhotoModel photoData { get; set; }
    }

    /// <summary>
    /// A photo to delete, identified by its id together with its thumbnailId and albumId.
    /// </summary>
    public class PhotoDeleteTrack
    {
        public string id { get; set; }
        public string thumbnailId { get; set; }
        public string albumId { get; set; }
    }

    public class PhotoDeleteTrackList
    {
        public List<PhotoDeleteTrack> delPhotoData { get; set; }
    }

    /// <summary>
    /// List of strings under packPhotoData naming the photos to bundle for download.
    /// </summary>
    public class PhotoPackDownloadTrack
    {
       public List<string> packPhotoData { get; set; }
    }

    public class CreatePhotoAlbumTrack
    {
        public string albumName { get; set; }
    }
    #endregion

    #region HttpAudio

    /// <summary>
    /// Ringtone entry; size is an int here, while photos, videos and files use long.
    /// </summary>
    public class HttpRingtoneModel
    {
        public string album { get; set; }//album name
        public string artist { get; set; }//artist name
        public string data { get; set; }//path
        public string displayName { get; set; }//file name
        public int duration { get; set; }//duration
        public string id { get; set; }
        public string mime_type { get; set; }//MIME Type
        public int size { get; set; }//size
        public string title { get; set; }//song name
        public string downloadUrl { get; set; }
    }

    /// <summary>
    /// One page of ringtone entries with its start value.
    /// </summary>
    public class HttpRingtoneRoot
    {
        public List<HttpRingtoneModel> list { get; set; }
        public int start { get; set; }
    }
    #endregion

    #region HttpSMS
    /// <summary>
    /// Conversation thread with its messages; the smsList field is sent under the key messageList.
    /// </summary>
    [DataContract]
    public class HttpThreadsEntity
    {
        [DataMember(Name = "type")]
        public int type { get; set; }
        [DataMember(Name = "id")]
        public int id { get; set; }
        [DataMember(Name = "contactId")]
        public long contactId { get; set; }
        [DataMember(Name = "messageList")]
        public List<HttpSMSModel> smsList;
        [DataMember(Name = "isHeadImage")]
        public bool isHeadImage { get; set; }
        [DataMember(Name = "date")]
        public long date { get; set; }
        [DataMember(Name = "message_count")]
        public int message_count { get; set; }
        [DataMember(Name = "snippet")]
        public string snippet { get; set; }
        [DataMember(Name = "threadsname")]
        public string threadsname { get; set; }
        /// <summary>
        /// Header image bytes kept on the client only; isHeadImage is what travels.
        /// </summary>
        public byte[] headerImage { get; set; }
        [DataMember(Name = "recipients")]
        public List<string> recipients { get; set; }
    }
    /// <summary>
    /// One message record; besides text fields such as address and body, it carries addrList and
    /// partList, which hold HttpAddressModel and HttpPartModel entries.
    /// </summary>
    [DataContract]
    public class HttpSMSModel
    {
        [DataMember(Name = "smsType")]
        public int smsType { get; set; }
        [DataMember(Name = "_id")]
        public int _id { get; set; }
        [DataMember(Name = "thread_id")]
        public int thread_id { get; set; }
        /// <summary>
        /// date is a double here but a long in HttpThreadsEntity, so moving a value between them
        /// needs a cast.
        /// </summary>
        [DataMember(Name = "date")]
        public double date { get; set; }
        [DataMember(Name = "address")]
        public string address { get; set; }
        [DataMember(Name = "read")]
        public int read { get; set; }
        [DataMember(Name = "status")]
        public int status { get; set; }
        [DataMember(Name = "type")]
        public int type { get; set; }
        [DataMember(Name = "body")]
        public string body { get; set; }
        [DataMember(Name = "m_id")]
        public string m_id { get; set; }
        [DataMember(Name = "sub")]
        public string sub { get; set; }
        [DataMember(Name = "sub_cs")]
        public int sub_cs { get; set; }
        [DataMember(Name = "ct_t")]
        public string ct_t { get; set; }
        [DataMember(Name = "m_cls")]
        public string m_cls { get; set; }
        [DataMember(Name = "v")]
        public int v { get; set; }
        [DataMember(Name = "pri")]
        public int pri { get; set; }
        [DataMember(Name = "m_size")]
        public long m_size { get; set; }
        [DataMember(Name = "tr_id")]
        public string tr_id { get; set; }
        [DataMember(Name = "addrList")]
        public List<HttpAddressModel> addrList { get; set; }
        [DataMember(Name = "partList")]
        public List<HttpPartModel> partList { get; set; }

    }
    /// <summary>
    /// One part of a message; _data carries raw bytes, and PartImagePath has no DataMember, so it
    /// stays on the client.
    /// </summary>
    [DataContract]
    public class HttpPartModel
    {
        [DataMember(Name = "id")]
        public string id{ get; set; }
        [DataMember(Name = "seq")]
        public int seq{ get; set; }
        [DataMember(Name = "ct")]
        public string ct{ get; set; }
        [DataMember(Name = "partname")]
        public string partname{ get; set; }
        [DataMember(Name = "chset")]
        public int chset{ get; set; }
        [DataMember(Name = "cid")]
        public string cid{ get; set; }
        [DataMember(Name = "cl")]
        public string cl { get; set; }
        [DataMember(Name = "text")]
        public string text { get; set; }
        [DataMember(Name = "_data")]
        public byte[] _data { get; set; }
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "attachmentUrl")]
        public string attachmentUrl { get; set; }
        public string PartImagePath { get; set; }
    }
    /// <summary>
    /// Address entry whose public fields are serialized under their own names.
    /// </summary>
    [DataContract]
    public class HttpAddressModel
    {
        [DataMember(Name = "address")]
        public string address;
        [DataMember(Name = "type")]
        public int type;
        [DataMember(Name = "charset")]
        public int charset;
    }
    /// <summary>
    /// One page of threads with its start value.
    /// </summary>
    public class HttpThreadsRoot
    {
        public List<HttpThreadsEntity> list { get; set; }
        public int start { get; set; }
    }

    /// <summary>
    /// Default SMS app state; the key surpportSMS is matched literally, so its spelling must stay.
    /// </summary>
    [DataContract]
    public class HttpDefaultSMSAppTrack
    {
        [DataMember(Name ="isDefaultSMSApp")]
        public bool isDefaultSMSApp { get; set; }
        [DataMember(Name = "needResetSMSApp")]
        public bool needResetSMSApp { get; set; }
        [DataMember(Name = "surpportSMS")]
        public bool surpportSMS { get; set; }
    }
    [DataContract]
    public class HttpSetDefaultSMSAppTrack
    {
        [DataMember(Name = "setDefaultSMSApp")]
        public bool setDefaultSMSApp { get; set; } 
    }
    [DataContract]
    public class HttpResetDefaultSMSAppTrack
    {
        [DataMember(Name = "resetDefaultSMSApp")]
        public bool resetDefaultSMSApp { get; set; }
    }
    /// <summary>
    /// Deletes by three separate string id lists under sms_ids, mms_ids and threads_ids.
    /// </summary>
    [DataContract]
    public class HttpDeleteSMSTrack
    {
        [DataMember(Name = "sms_ids")]
        public List<string> sms_ids { get; set; }
        [DataMember(Name = "mms_ids")]
        public List<string> mms_ids { get; set; }
        [DataMember(Name = "threads_ids")]
        public List<string> threads_ids { get; set; }
    }
    [DataContract]
    public class HttpInsertSMSResultTrack
    {
        [DataMember(Name = "result")]
        public bool result { get; set; }
    }
    #endregion

    #region HttpVideo
    /// <summary>
    /// Wraps the video entries under the key list.
    /// </summary>
    public class HttpVideoModelList
    {
        [DataMember(Name = "list")]
        public List<HttpVideoModel> list { get; set; }
    }
    public class HttpVideoModel
    {
        [DataMember(Name = "albumId")]
        public string albumId { get; set; }
        /// <summary>
        /// Unlike the other members here, albumName has no DataMember.
        /// </summary>
        public string albumName { get; set; }
        [DataMember(Name = "createTime")]
        public long createTime { get; set; }
        [DataMember(Name = "duration")]
        public double duration { get; set; }
        [DataMember(Name = "id")]
        public string id { get; set; }
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "size")]
        public long size { get; set; }
        [DataMember(Name = "thumbnailUrl")]
        public string thumbnailUrl { get; set; }
        [DataMember(Name = "url")]
        public string url { get; set; }
        /// <summary>
        /// Recomputed from url on every read through HttpTools.GetExtension.
        /// </summary>
        public string extension => HttpTools.GetExtension(url);
        [DataMember(Name = "downloadUrl")]
        public string downloadUrl { get; set; }
    }

    /// <summary>
    /// Video album entry with its permission flags as bools.
    /// </summary>
    [DataContract]
    public class HttpVideoAlbumModel
    {
        [DataMember(Name = "albumId")]
        public string albumId { get; set; }
        [DataMember(Name = "canDelete")]
        public bool canDelete { get; set; }
        [DataMember(Name = "canDeleteBucket")]
        public bool canDeleteBucket { get; set; }
        [DataMember(Name = "canImport")]
        public bool canImport { get; set; }
        [DataMember(Name = "count")]
        public int count { get; set; }
        [DataMember(Name = "name")]
        public string name { get; set; }
        [DataMember(Name = "thumbnailUrl")]
        public string thumbnailUrl { get; set; }
    }

    /// <summary>
    /// Videos to delete, each wrapped as an object holding its id.
    /// </summary>
    public class HttpDeleteVideoList
    {
        [DataMember(Name = "delVideoData")]
        public List<HttpDeleteVideoModel> delVideoData { get; set; }
    }

    public class HttpDeleteVideoModel
    {
        [DataMember(Name = "id")]
        public string id { get; set; }
    }
    /// <summary>
    /// Upload request naming the session, the target album and the file name.
    /// </summary>
    public class HttpUploadVideoRequest
    {
        [DataMember(Name = "sessionId")]
        public string sessionId { get; set; }

        [DataMember(Name = "albumId")]
        public string albumId { get; set; }
        [DataMember(Name = "fileName")]
        public string fileName { get; set; }

    }
    #endregion

}
