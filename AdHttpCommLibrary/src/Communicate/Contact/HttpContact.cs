/*
 * Exchanges contacts with a device over HTTP: QueryList fetches one page and then downloads head
 * images for contacts flagged isImage, and Query loops over pages of 100 using the cursor each
 * page returns. Import and Edit POST contacts one at a time, Delete sends all ids in one request,
 * and two UploadContatHeadImg overloads push a head image file, the byte-array one by writing a
 * temp file and delegating to the path one. Every request URL is a template from
 * AdHttpRequestURLManager filled with the device IP held by the base class. Progress and results
 * go out through base class events and ResultDataManager, and failures are logged and returned as
 * empty or default values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolHelper.Serializa;
using System.IO;
using ToolsHelper.SysLog;
using CommonModelLibrary.Utility;
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.Model.RequestModel;
using ToolsHelper.Tool;
using ToolsHelper.ResultData;
using HttpLib;

namespace AdHttpCommLibrary.Communicate.Contact
{
    public class HttpContact : BaseHttpCommunicate
    {
        /// <summary>
        /// The base class stores the IP as _requestIP, which every URL template in this class takes
        /// as {0}.
        /// </summary>
        public HttpContact(string requestIP)
            :base(requestIP)
        {
       
        }
   
        public override string Delete(object deleteObject)
        {
            string response = "";
            try
            {
                // Only a List<HttpContactModel> is accepted; null or any other type logs and
                // returns an empty string.
                List<HttpContactModel> contactList = deleteObject as List<HttpContactModel>;
                if (contactList == null)
                {
                    LogMessager.Write(string.Format("Delete HttpContact is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }
               
                HttpRequestDelContactTrack deleteObj = new HttpRequestDelContactTrack();
                deleteObj.delContact = new List<HttpRequestDelContactItemTrack>();
                foreach (HttpContactModel contact in contactList)
                {
                    // Contacts are deleted by rowContactId, whereas the head image lookup uses id.
                    deleteObj.delContact.Add(new HttpRequestDelContactItemTrack()
                    { id = contact.rowContactId });
                }
                string requestData =
                    SerializerHelper.SerializerObject(deleteObj);
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestContactDelURL, _requestIP);
                LogMessager.WriteInfo("Start Delete HttpContact");
                // The reply is parsed as a list of strings, and each string raises
                // OnSingleDeleteADTrackEvent before the overall count is reported.
                response = RequestHttpData(requestURL, 50000, "POST", requestData);

                List<string> deleteList =
                    SerializerHelper.DeserializeObject<List<string>>(response);
                if (deleteList != null)
                {
                    foreach (var track in deleteList)
                    {
                        OnSingleDeleteADTrackEvent(track);
                    }
                }
                
                // success and total can differ: sending 10 ids and getting 7 back reports 7 of 10.
                // An unparseable reply counts as 0 deleted, but the event is still raised with
                // true.
                int success = deleteList == null ? 0 : deleteList.Count;
                int total = deleteObj.delContact.Count;
                OnSingleTransferSuccessEvent(true, success, total);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Delete HttpContact Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return response;
        }

        public override bool EraseDevice()
        {
            string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestContactEraseURL, _requestIP);
            LogMessager.WriteInfo("Start EraseDevice HttpContact");
            bool isErase = EraseDeviceData(requestURL);
            if(!isErase)
            {
                LogMessager.Write("EraseDevice HttpContact Failed", LogMessager.LogMessageType.ERROR);
            }
            return isErase;
        }

        public override string Import(object importObject)
        {
            string response = "";
            try
            {
                List<HttpContactModel> contactList = importObject as List<HttpContactModel>;
                if (contactList == null)
                {
                    LogMessager.Write(string.Format("Import HttpContact is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }
                int success = 0;

                // index and total are doubles so the division yields a fraction: the 3rd of 4
                // contacts reports 3 / 4 * 100 = 75. Skipped contacts do not advance index.
                double index = 0;
                double total = contactList.Count;
                foreach (HttpContactModel httpContactModel in contactList)
                {
                    // The name used for progress and failure entries is the nickname, falling back
                    // to the display name, or empty when both are null.
                    string fileName = httpContactModel.nickname == null ? "" : httpContactModel.nickname.value;
                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = httpContactModel.displayname == null ? "" : httpContactModel.displayname.value;
                    }
                    // Checked before the item event is raised, so skipped contacts are never
                    // announced; the skip entry prefers the display name over the nickname.
                    if (IsSkip || DeviceIsDisconnected())
                    {
                        ResultDataManager.getInstence().AddSkipToCollection(httpContactModel.displayname == null ? fileName : httpContactModel.displayname.value);
                        continue;
                    }
                    OnSingleTransferItemEvent(fileName);

                    string requestData =
                        SerializerHelper.SerializerObject(httpContactModel);
                    string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestContactInsertURL, _requestIP);
                    LogMessager.WriteInfo("Start Import HttpContact");
                    // response is overwritten per contact, so the method returns the reply to the
                    // last contact sent, or empty if none was sent.
                    response = RequestHttpData(requestURL, 10000, "POST", requestData);
                    HttpContactModel result = null;
                    // A reply of exactly 001 is treated as failure without parsing; any other
                    // reply counts as success only if it deserializes into an HttpContactModel.
                    if (response != "001")
                    {
                        result = SerializerHelper.DeserializeObject<HttpContactModel>(response);
                    }
                    index++;
                    OnTransferProgressEvent(index / total * 100);
                    if (result != null)
                    {
                        OnSingleTransferSuccessEvent(true, 1, contactList.Count);
                        success++;
                        continue;
                    }                  
                    OnSingleTransferSuccessEvent(false, 0, contactList.Count);
                    // The raw reply is stored alongside the failed name.
                    ResultDataManager.getInstence().
                            AddFailedToCollection(fileName, response);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, leaving later contacts neither sent nor recorded.
                LogMessager.Write(string.Format("Import HttpContact Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return response;
        }

        public override T Query<T>()
        {
            try
            {
                List<HttpContactModel> contactList = new List<HttpContactModel>();
                int start = 0;
                // Pages of 100 are requested from 0, following the start value each page returns
                // until it is -1 or a page is missing; since QueryList fetches head images per
                // page, photos arrive with each page.
                int count = 100;

                HttpContactRoot contactRoot = null;
                do
                {
                    contactRoot = QueryList<HttpContactRoot>(null, start, count);
                    if(contactRoot == null || contactRoot.list == null)
                    {
                        break;
                    }
                    start = contactRoot.start;
                    contactRoot.list.ForEach(p => {
                        contactList.Add(p);
                    });
                    
                } while (contactRoot.start != -1);

                // ChangeType hands back the list only when T is exactly List<HttpContactModel>;
                // otherwise, or on any exception, default(T) is returned and gathered pages are
                // dropped.
                return (T)Convert.ChangeType(contactList, typeof(T));
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        public override T QueryList<T>(string listId, int start, int count)
        {
            try
            {
                // Negative start or count is refused; zero is sent as is.
                if (start < 0 || count < 0)
                {
                    LogMessager.Write(string.Format("HttpContact argument error start{0} == count{1}", start, count), LogMessager.LogMessageType.ERROR);
                    return default(T) ; 
                }
                HttpPageRequestTrack startTrack = new HttpPageRequestTrack()
                {
                    start = start,
                    count = count
                };
                string requestData = SerializerHelper.SerializerObject(startTrack);

                if (string.IsNullOrEmpty(requestData))
                {
                    LogMessager.Write(string.Format("HttpContact requestData is NULL"), LogMessager.LogMessageType.ERROR);
                    return default(T);
                }
                LogMessager.Write(string.Format("Start requestContactListURL count:{0}", count), LogMessager.LogMessageType.ERROR);

                string requestUrl =
                    string.Format(AdHttpRequestURLManager.getInstence().requestContactListURL, _requestIP);

                // The page is parsed before any image lookups, so a null page skips them and
                // returns null.
                HttpContactRoot httpContactRoot = SerializerHelper.
                    DeserializeObject<HttpContactRoot>
                    (RequestHttpData(requestUrl, 50000, "POST", requestData));
                if(httpContactRoot != null && httpContactRoot.list != null)
                {
                    // Contacts with isImage set get contactPhoto filled in place by one extra
                    // request each, so the returned page already carries the image bytes.
                    List<HttpContactModel> imageList = httpContactRoot.list.FindAll(c => {
                        return c.isImage;
                    });
                    if(imageList != null && imageList.Count > 0)
                        QueryContactHeadImage(imageList);
                }
              
                // T must be HttpContactRoot for ChangeType to return the page.
                return (T)Convert.ChangeType(httpContactRoot, typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpContact requestContactListURL Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
                return default(T);
            }
        }

        public override string Edit(object editObject)
        {
            string response = "";
            try
            {
                List<HttpContactModel> contactList = editObject as List<HttpContactModel>;
                if (contactList == null)
                {
                    LogMessager.Write(string.Format("Edit HttpContact is NULL"), LogMessager.LogMessageType.ERROR);
                    return "";
                }

                // Each contact is posted separately to the update URL; only the last reply is
                // returned and earlier replies are not checked.
                foreach (HttpContactModel httpContactModel in contactList)
                {

                    string requestData =
                        SerializerHelper.SerializerObject(httpContactModel);
                    string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestContactUpateURL, _requestIP);
                    LogMessager.WriteInfo("Start Edit HttpContact");
                    response = RequestHttpData(requestURL, 10000, "POST", requestData);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, with response holding the last reply received.
                LogMessager.Write(string.Format("Edit HttpContact Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return response;
        }

        public string UploadContatHeadImg(string path, out string contactImgName)
        {
            string response = "";
            try
            {
                // Set first so the out parameter has a value on every path; the catch clears it
                // again.
                contactImgName = "";
             
                List<ImportRequestEntity> importList
                    = new List<ImportRequestEntity>();
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestFileUploadURL, _requestIP);
                ImportRequestEntity importEntity = new ImportRequestEntity();
                importEntity.requestUrl = requestUrl;
                importEntity.ip = _requestIP;
                importEntity.sourceUrl = path;
                FileInfo fileInfo = new FileInfo(path);
                // The value from GenerateSessionIdCode(8) is both the uploaded fileName attribute
                // and the out value, so the caller can refer to the image by that name afterwards.
                string fileName = GenerateSessionIdCode(8);
                contactImgName = fileName;
                // FileInfo.Length throws if the file does not exist; that lands in the catch,
                // which clears the name and returns an empty string.
                string fileSize = fileInfo.Length.ToString();

                // These attributes describe the upload: file type, name, a separate session id
                // from GenerateSessionIdCode(7), and the byte size as a string.
                importEntity.attributes.Add("fileType", "contactHeadImage");
                importEntity.attributes.Add("fileName", fileName);
                importEntity.attributes.Add("sessionId", GenerateSessionIdCode(7));
                importEntity.attributes.Add("size", fileSize);

                importList.Add(importEntity);

                // Success is signalled only by the reply parsing into an HttpDocumentModel, which
                // returns the fixed code 0000; otherwise the result is empty while contactImgName
                // still holds the generated name.
                var entity = SerializerHelper.DeserializeObject<HttpDocumentModel>
                    (ImportHttpData(importList));
                if (entity != null)
                {
                    response = "0000";
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Import HttpContact Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
                contactImgName = "";
            }
            return response;
        }

        public string UploadContatHeadImg(byte[] headImg,out string contactImgName)
        {
            string response = "";
            contactImgName = "";
            try
            {
                // The bytes are written to a temp file under Tools.GetTempPath so the path-based
                // overload can upload them; the using block closes the file before the upload
                // starts.
                string tempPath = Tools.GetTempPath();
                tempPath = Path.Combine(tempPath, GenerateSessionIdCode(4));
                using (FileStream fs = new FileStream(tempPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    fs.Write(headImg, 0, headImg.Length);
                }
                // The path overload catches its own errors, so the temp file is removed after the
                // upload whatever its result; a null headImg throws inside this try, giving an
                // empty result and an empty name.
                response = UploadContatHeadImg(tempPath, out contactImgName);
                Tools.TryDeleteFile(tempPath);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("UploadContatHeadImg byte[] Failed : {0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
            return response;
        }

        private void QueryContactHeadImage(List<HttpContactModel> contactList)
        {
            try
            {
                foreach (HttpContactModel contact in contactList)
                {
                    // The template takes the device IP as {0} and the contact id as {1}; the POST
                    // has an empty body and its byte reply is stored as the photo.
                    string requestUrl =
                    string.Format(AdHttpRequestURLManager.getInstence().requestContactHeadImgURL, _requestIP,contact.id);
                    byte[] result = RequestHttpByteData(requestUrl, 10000, "POST","" );
                    contact.contactPhoto = result; 
                }
                
            }
            catch (Exception ex)
            {
                // A failure stops further downloads but keeps photos already set, and QueryList
                // still returns the page because the exception is caught here.
                LogMessager.Write(string.Format("QueryContactHeadImage Failed : {0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);
            }
        }
    

    }
}
