/*
 * Handles book files on the same device HTTP API, reusing the file endpoints and HttpDocument.
 * Delete posts the selected items' paths to the file-delete URL, raises one event per id the
 * server returns, and then reports a summary count. Export hands the work to a new HttpDocument
 * and forwards that object's progress, item and success events through this class's own events.
 * Import uploads local files tagged with fileType "book", and Query collects every book by paging
 * through HttpDocument.SearchFile with the "book" type.
 */
using AdHttpCommLibrary.Model;
using CommonModelLibrary.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;
using HttpLib;
using AdHttpCommLibrary.Communicate.Document;

namespace AdHttpCommLibrary.Communicate.iBook
{
    public class HttpiBook : BaseHttpCommunicate
    {
        public HttpiBook(string requestIP) : base(requestIP)
        {
        }
        /// <summary>
        /// Uses a 50000 timeout and returns the raw response; when no exception occurs, the success
        /// event is raised even if the response cannot be parsed.
        /// </summary>
        public override  string Delete(object deleteObject)
        {
           string result = "";
           try
           {
                var deleteList = deleteObject as List<HttpDocumentModel>;
                if (deleteList == null)
                {
                    LogMessager.Write(string.Format("Delete HttpiBook is NULL"), LogMessager.LogMessageType.Error);
                    return result;
                }
                HttpDeleteFileTrack deleteFile = new HttpDeleteFileTrack();
                deleteFile.delFileData = new List<HttpDeleteFileItemTrack>();
                foreach (var item in deleteList)
                {
                    var track = new HttpDeleteFileItemTrack();
                    track.fileId = item.filePath;
                    deleteFile.delFileData.Add(track);
                }
                var jsonContent = SerializerHelper.SerializerObject(deleteFile);
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestFileDelURL, _requestIP);
                LogMessager.WriteInfo("Start Delete HttpiBook");
                result = RequestHttpData(requestUrl,50000,"POST",jsonContent);
                // The response is read as a list of ids. Each id raises
                // OnSingleDeleteADTrackEvent, and the summary compares the number returned with
                // the number requested; for example, 2 returned out of 3 sent gives (true, 2, 3).
                var delResult = SerializerHelper.DeserializeObject<List<string>>(result);
                if (delResult != null)
                    foreach (var item in delResult)
                    {
                        OnSingleDeleteADTrackEvent(item);
                    }
                int delCount = delResult == null ? 0 : delResult.Count;
                OnSingleTransferSuccessEvent(true, delCount, deleteFile.delFileData.Count);

            }
            catch (Exception ex)
           {
               LogMessager.Write(string.Format("Delete HttpiBook Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.Error);
           }
           return result;
        }

        /// <summary>
        /// A fresh HttpDocument is created for each call and subscribed to before Export starts, so
        /// its transfer events reach this object's listeners; the return value is
        /// HttpDocument.Export's result.
        /// </summary>
        public override string Export(string targetPath, object exportObject)
        {
            var doc = new HttpDocument(_requestIP);
            doc.SingleTransferItemEvent += HttpDocument_SingleTransferItemEvent;
            doc.TransferProgressEvent += HttpDocument_TransferProgressEvent;
            doc.SingleTransferSuccessEvent += HttpDocument_SingleTransferSuccessEvent;
            return doc.Export(targetPath, exportObject);
        }

        private void HttpDocument_SingleTransferSuccessEvent(bool isSucess, int count, int totalCount)
        {
            OnSingleTransferSuccessEvent(isSucess, count, totalCount);
        }

        private void HttpDocument_TransferProgressEvent(double progress)
        {
            OnTransferProgressEvent(progress);
        }

        private void HttpDocument_SingleTransferItemEvent(string itemName)
        {
            OnSingleTransferItemEvent(itemName);
        }

        /// <summary>
        /// Expects a List&lt;string&gt; of local file paths. Unlike HttpDocument.ImportFile, no
        /// parentId is sent; fileType "book" marks the upload instead.
        /// </summary>
        public override string Import(object importObject)
        {
            string result = "";
            try
            {
                var importList = importObject as List<string>;
                if (importList == null || importList.Count == 0)
                {
                    LogMessager.Write(string.Format("Import HttpiBook importList is NULL"), LogMessager.LogMessageType.Error);
                    return result;
                }
                LogMessager.Write(string.Format("HttpiBook Import Start File:"), LogMessager.LogMessageType.Normal);

                List<string> importLst = new List<string>();
                foreach (var item in importList)
                {
                    importLst.Add(item);
                }
                if (importLst == null && importLst.Count == 0)
                {
                    LogMessager.Write(string.Format("Import HttpiBook ImportFile is NULL "), LogMessager.LogMessageType.Error);
                    return "";
                }
                List<ImportRequestEntity> requestEntityLst = new List<ImportRequestEntity>();
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestFileUploadURL, _requestIP);
                foreach (var item in importLst)
                {
                    ImportRequestEntity requestEntity = new ImportRequestEntity();
                    requestEntity.requestUrl = requestURL;
                    requestEntity.ip = _requestIP;
                    requestEntity.sourceUrl = item;
                    FileInfo info = new FileInfo(item);
                    var fileName = info.Name;
                    var fileSize = info.Length.ToString();
                    requestEntity.attributes.Add("fileType", "book");
                    requestEntity.attributes.Add("fileName", RequestUrlEncode(fileName));
                    requestEntity.attributes.Add("sessionId", GenerateSessionIdCode(7));
                    requestEntity.attributes.Add("size", fileSize);
                    requestEntityLst.Add(requestEntity);
                }
                // All files go in one batch, and the batch result is returned.
                return ImportHttpData(requestEntityLst);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Import HttpiBook Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.Error);
                return result;
            }
        }

        /// <summary>
        /// Pages through SearchFile with the "book" type in pages of 100. Each next request starts
        /// at the start value the server returns, and -1 ends the loop. As in HttpDocument.Query, T
        /// must be List&lt;HttpDocumentModel&gt; for the conversion to succeed.
        /// </summary>
        public override T Query<T>()
        {
            try
            {
                var doc = new HttpDocument(_requestIP);
              List<HttpDocumentModel> result = new List<HttpDocumentModel>();
                int start =0;
                while (true)
                {
                    var root = doc.SearchFile<HttpDocumentRoot>("book", start, 100);
                    if (root == null)
                    {
                        break;
                    }
                    start = root.start;
                    if(root.list!=null)
                    root.list.ForEach(p=> {
                        result.Add(p);

                    });
                    if (root.start == -1)
                        break;
                }
                return (T)Convert.ChangeType(result, typeof(T));
            }
            catch (Exception ex)
            {
            LogMessager.Write(string.Format("Start Query HttpiBook Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.Error);
            return default(T);
            }
        }
    }
}
