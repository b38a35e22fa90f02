/*
 * Wraps a device's HTTP file API: listing, searching, creating, renaming, moving and deleting
 * remote files and folders, and copying whole trees between the local disk and the device. Export
 * walks remote folders page by page through QueryList and collects one download entry per file in
 * the shared _downloadList, then hands the list to the base class's ExportHttpData. Import goes
 * the other way: local folders are recreated remotely with CreateFolder before their files are
 * queued for upload through ImportHttpData. Every request URL is built by formatting the address
 * passed to the constructor into a template from AdHttpRequestURLManager.
 */
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.Model.RequestModel;
using CommonModelLibrary.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;
using HttpLib;
using System.Web;
using ToolsHelper.Tool;

namespace AdHttpCommLibrary.Communicate.Document
{
   /// <summary>
   /// Each instance talks to one device address; the base class performs the HTTP calls and the
   /// transfers.
   /// </summary>
   public  class HttpDocument:BaseHttpCommunicate
    {
        public delegate void DocumentChangedHandler(HttpDocumentModel documentModel);
        public event DocumentChangedHandler DocumentChangedEvent;

        /// <summary>
        /// Filled by CreateDownloadList and read by ExportHttpData; Export is the only method that
        /// clears it, once before filling it and again after the download.
        /// </summary>
        List<ExportRequestEntity> _downloadList = new List<ExportRequestEntity>();
        
        /// <summary>
        /// The address goes to the base class and is read back as _requestIP whenever a URL
        /// template is formatted.
        /// </summary>
        public HttpDocument(string ip) : base(ip)
        {
           
        }

        /// <summary>
        /// Only a List&lt;HttpDocumentModel&gt; is accepted, and each item is identified to the
        /// server by its filePath; for any other argument, or an empty list, an error is logged and
        /// "" is returned without a request.
        /// </summary>
        public override string Delete(object deleteObject)
        {
            var delList = deleteObject as List<HttpDocumentModel>;
            if (delList == null)
            {
                LogMessager.Write(string.Format("HttpDocument Delete deleteData is NULL"), LogMessager.LogMessageType.Error);
                return "";
            }
            // Each item's filePath becomes the fileId of one entry, so the JSON body holds one
            // delete entry per model, in list order.
            HttpDeleteFileTrack deleteFile = new HttpDeleteFileTrack();
            deleteFile.delFileData = new List<HttpDeleteFileItemTrack>();
            foreach (var item in delList)
            {
                var track = new HttpDeleteFileItemTrack();
                track.fileId = item.filePath;
                deleteFile.delFileData.Add(track);
            }
            if (delList != null&& delList.Count>0)
            {
                var jsonContent = SerializerHelper.SerializerObject(deleteFile);
                LogMessager.Write(string.Format("HttpDocument Delete:{0}", delList.Count), LogMessager.LogMessageType.Normal);
                string requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestFileDelURL, _requestIP);
                // The raw response text is returned to the caller as it comes back from
                // RequestHttpData.
                return RequestHttpData(requestUrl, 10000, "POST", jsonContent);
            }
            else
            {
                
                if (delList !=  null)
                {
                    LogMessager.Write(string.Format("HttpDocument Delete is:{0}", delList.Count), LogMessager.LogMessageType.Error);
                }
                else
                {
                    LogMessager.Write(string.Format("HttpDocument Delete is NULL"), LogMessager.LogMessageType.Error);
                }
                return "";
            }
        }

        /// <summary>
        /// Accepts either a single HttpDocumentModel or a List&lt;HttpDocumentModel&gt;; any other
        /// argument leaves exportList null and logs an error. The returned string is "" on every
        /// path, so progress and outcome have to be observed some other way.
        /// </summary>
        public override string Export(string targetPath, object exportObject)
        {
            string result = "";
            try
            {
                List<HttpDocumentModel> exportList = null;
                if (exportObject is HttpDocumentModel)
                {
                    HttpDocumentModel info = exportObject as HttpDocumentModel;
                     exportList = new List<HttpDocumentModel>();
                    exportList.Add(info);

                }else if(exportObject is List<HttpDocumentModel>)
                {
                    exportList = exportObject as List<HttpDocumentModel>;
                }
                 if (exportList == null || exportList.Count == 0)
                {
                    LogMessager.Write(string.Format("Export HttpDocument Failed:importFiles is NULL" ), LogMessager.LogMessageType.Error);
                    return result;
                }
                // Clearing first means entries from an earlier export that failed partway through
                // are not downloaded a second time.
                _downloadList.Clear();
                CreateDownloadList(exportList, targetPath);
                LogMessager.Write(string.Format("HttpDocument Export Start" ), LogMessager.LogMessageType.Normal);
                
                // Every collected entry is passed in one call, after the whole remote tree has
                // been walked.
                ExportHttpData(targetPath,_downloadList);
                _downloadList.Clear();
                return result;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Export HttpDocument Exception:{0} " ,ex.StackTrace), LogMessager.LogMessageType.Error);
                return result;
            }
        }


        /// <summary>
        /// Recursive: a file adds a download entry aimed at targetPath, while a folder lists its
        /// children and recurses with targetPath extended by the folder's name, so the local layout
        /// mirrors the remote tree.
        /// </summary>
        private void CreateDownloadList(List<HttpDocumentModel> exportList, string targetPath)
        {
            foreach (var data in exportList)
            {
                if (data.isFile)
                {
                    ExportRequestEntity entity = new ExportRequestEntity();
                    // The display name is passed through CorrectFileName before use, because it
                    // becomes a local file or folder name.
                    entity.fileName = ToolsHelper.Tool.Tools.CorrectFileName(data.displayName);
                    entity.fileSize = data.fileSize;
                    // The download URL template takes the device address and the item's
                    // downloadUrl.
                    entity.requestUrl = string.Format(AdHttpRequestURLManager.getInstence().requestDownloadURL,_requestIP,data.downloadUrl);
                    entity.ip = _requestIP;
                    entity.exportUrl = targetPath;
                    _downloadList.Add(entity);
                }
                else
                {
                    // All pages of the folder are gathered into children before any recursion, so
                    // a folder's entire content is listed first.
                    List<HttpDocumentModel> children= new List<HttpDocumentModel>();
                    int start = 0;
                    int count = 100;
                    HttpDocumentRoot  document;
                    // Pages of 100 items: requests go out with start 0, 100, 200, … until the
                    // server answers with start == -1 or a request returns null. The local start
                    // advances by count and does not use the start value the server returns.
                    do
                    {
                        
                        document = QueryList<HttpDocumentRoot>(data.filePath, start, count);
                        start += count;
                        if (document == null)
                        {
                            break;
                        }
                        if (document.list!=null && document.list.Count>0)
                        {
                            document.list.ForEach(p =>
                            {
                                children.Add(p);
                            });
                        }
                       
                    } while (document.start != -1);
                    string pathName = ToolsHelper.Tool.Tools.CorrectFileName(data.displayName);
                      string exportPath = System.IO.Path.Combine(targetPath,pathName);
                    // A folder with no children yields no download entries, so it is created
                    // locally here; otherwise it would not appear in the export at all.
                    if (children.Count > 0)
                    {
                        CreateDownloadList(children, exportPath);
                    }
                    else
                    {
                        if (!System.IO.Directory.Exists(exportPath))
                        {
                            System.IO.Directory.CreateDirectory(exportPath);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Plain import is not supported by this class and always returns ""; uploads go through
        /// ImportDocument.
        /// </summary>
        public override string Import(object importObject)
        {
            return "";
        }

        /// <summary>
        /// importObject is a local path, and importDirPath is the remote parent it is placed under;
        /// the method returns "" whatever happens, and exceptions are only logged.
        /// </summary>
        public override string ImportDocument(object importObject, string importDirPath)
        {
            try
            {
                var importPath = importObject as string;
                if (string.IsNullOrEmpty(importPath))
                {
                    LogMessager.Write(string.Format("Import HttpDocument importList is NULL"), LogMessager.LogMessageType.Error);
                    return "";
                }
                // A directory is checked before a file, so a path that exists as a folder is
                // always imported as a whole tree.
                if (Directory.Exists(importPath))
                {
                    LogMessager.Write(string.Format("HttpDocument Import Start Folder:"), LogMessager.LogMessageType.Normal);
                    ImportFolder(importPath, importDirPath);
                }
                else if (File.Exists(importPath))
                {
                    LogMessager.Write(string.Format("HttpDocument Import Start File:"), LogMessager.LogMessageType.Normal);
                    List<string> importList = new List<string>();
                    importList.Add(importPath);
                    ImportFile(importList, importDirPath);
                }
                else
                {
                    LogMessager.Write(string.Format("Import HttpDocument File or Folder Not Exist "), LogMessager.LogMessageType.Error);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("Import HttpDocument Exception:{0} ", ex.StackTrace), LogMessager.LogMessageType.Error);
            }
            return "";
        }

        /// <summary>
        /// Lists the top level by sending a null albumId in pages of 100 and concatenating each
        /// page's list. T must be exactly List&lt;HttpDocumentModel&gt;, because Convert.ChangeType
        /// returns a non-IConvertible value only when it already has the target type; any other T
        /// throws, which is caught and returned as default(T).
        /// </summary>
        public override T Query<T>()
        {
            try
            {
                var result = new List<HttpDocumentModel>();
                int start = 0;
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestFilelistURL,_requestIP);
                while (true)
                {
                    var requestTrack = new AlbumRequestTrack();
                    requestTrack.albumId = null;
                    requestTrack.start = start;
                    requestTrack.count = 100;
                    var requestDataJson = SerializerHelper.SerializerObject(requestTrack);
                    var document = RequestDocumentList(requestDataJson, requestURL, "POST");
                    // For example, after pages with start 0 and 100 the next request asks for 200;
                    // the loop stops only on a null response or a returned start of -1.
                    start += requestTrack.count;
                    if (document == null)
                    {
                        LogMessager.Write(string.Format("HttpDocument Get ERROR HttpDocumentRoot is NULL&result:{0}", result.Count) , LogMessager.LogMessageType.Error);
                        break;
                    }
                    if (document.list != null)
                        document.list.ForEach(p => { result.Add(p); });
                    // 如果返回为-1 标识循环结束了
                    if (document.start == -1)
                        break;
                }
                return (T)Convert.ChangeType(result, typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpDocument Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.Error);
                return default(T);
            }
        }

        /// <summary>
        /// Fetches a single page of the folder listId, beginning at start; callers such as
        /// CreateDownloadList do the paging themselves. T is meant to be HttpDocumentRoot, since
        /// the conversion succeeds only when the response already has type T.
        /// </summary>
        public override T QueryList<T>(string listId, int start, int count)
        {
            try
            {
                var track = new HttpDocumentTrack();
                track.parentId = listId;
                track.start = start;
                track.count = count;
                var requestDataJson = SerializerHelper.SerializerObject(track);
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestFilelistURL, _requestIP);
                var document = RequestDocumentList(requestDataJson, requestURL, "POST");
                if (document == null)
                {
                    return default(T);
                }
                return (T)Convert.ChangeType(document, typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpDocument Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.Error);
                return default(T);
            }
        }

        /// <summary>
        /// sourceFolder is the remote parent id and folderName is the new folder's name; an empty
        /// name returns null without sending a request.
        /// </summary>
        public override HttpDocumentModel CreateFolder(string sourceFolder, string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                LogMessager.Write(string.Format("CreateFolder folderName is NULL") , LogMessager.LogMessageType.Error);
                return null;
            }
            try
            {
                var createFolder = new HttpCreateFolderTrack();
                createFolder.fileName = folderName;
                createFolder.parentId = sourceFolder;
                var requestDataJson = SerializerHelper.SerializerObject(createFolder);
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestFileCreatefolderURL, _requestIP);
                var requestResult = RequestHttpData(requestURL, 10000, "POST", requestDataJson);
                // The response is deserialized as the new folder's model, and CreateChildFolder
                // treats a null result as failure and skips that branch.
                var document = SerializerHelper.DeserializeObject<HttpDocumentModel>(requestResult);
                return document;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("CreateFolder Exception:{0}" , ex.StackTrace) , LogMessager.LogMessageType.Error);
                return null;
            }
        }

        /// <summary>
        /// keyword is optional, and start/count select one page of the results; the response is
        /// returned as it arrives, so paging is left to the caller, as in HttpiBook.Query.
        /// </summary>
        public override T SearchFile<T>(string type, int start, int count, string keyword = null)
        {
            try
            {
                // Only these eight type strings are sent to the server; any other value logs an
                // error and returns default(T).
                if (!(type == "image" 
                    || type == "audio" 
                    || type == "video" 
                    || type == "document" 
                    || type == "all"
                    || type == "zip"
                    || type == "apk"
                     || type == "book"
                    ))
                {
                    LogMessager.Write(string.Format("SearchFile type noExist:{0}", type), LogMessager.LogMessageType.Error);
                    return default(T);
                }
                var track = new HttpSearchFileTrak();
                track.type = type;
                track.keyword = keyword;
                track.start = start;
                track.count = count;
                var requestDataJson = SerializerHelper.SerializerObject(track);
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestFileSearchURL, _requestIP);
                var document = RequestDocumentList(requestDataJson, requestURL, "POST");
                if (document == null)
                {
                    return default(T);
                }
                return (T)Convert.ChangeType(document, typeof(T));
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("SearchFile Exception:{0}", ex.StackTrace), LogMessager.LogMessageType.Error);
                return default(T);
            }
        }

        /// <summary>
        /// Returns "0000" when the response deserializes to a non-null HttpDocumentModel, and ""
        /// otherwise, including when an exception is caught.
        /// </summary>
        public override string RenameFileOrFolder(string sourcePath, string name)
        {
            string result = "";
            try
            {
                var renameFile = new HttpFileRenameTrack();
                renameFile.desPath = name;
                renameFile.oriPath = sourcePath;
                var requestDataJson = SerializerHelper.SerializerObject(renameFile);
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestFileReNameURL, _requestIP);
                var requestResult = RequestHttpData(requestURL, 10000, "POST", requestDataJson);
                var document = SerializerHelper.DeserializeObject<HttpDocumentModel>(requestResult);
                if (document != null)
                {
                    result = "0000";
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpDocument RenameFileOrFolder Exception:{0}" , ex.StackTrace) , LogMessager.LogMessageType.Error);
            }
            return result;
            
        }

        /// <summary>
        /// Sends the same request body as a rename, with oriPath taken from the model's filePath
        /// and desPath the remote target folder, but posts it to the move URL; the result follows
        /// the same "0000"/"" rule.
        /// </summary>
        public override string MoveFileOrFolder(HttpDocumentModel sourcePath, string dirPath)
        {
            string result = "";
            try
            {
                var moveFile = new HttpFileRenameTrack();
                moveFile.desPath = dirPath;
                moveFile.oriPath =sourcePath.filePath;
                var requestDataJson = SerializerHelper.SerializerObject(moveFile);
                string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestFileMoveURL, _requestIP);

                var requestResult = RequestHttpData(requestURL, 10000, "POST", requestDataJson);
                var document = SerializerHelper.DeserializeObject<HttpDocumentModel>(requestResult);
                if (document != null)
                {
                    result = "0000";
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("HttpDocument MoveFileOrFolder Exception:{0}" , ex.StackTrace) , LogMessager.LogMessageType.Error);
            }

            return result;
        }

        /// <summary>
        /// Shared by every listing and search call; it uses a 30000 timeout, longer than the 10000
        /// used by single-item operations, and deserializes the text as HttpDocumentRoot.
        /// </summary>
        private HttpDocumentRoot RequestDocumentList(string requestData, string url, string requestMethod)
        {
            string requestResult = RequestHttpData(url, 30000, requestMethod, requestData);
          
            var document = SerializerHelper.DeserializeObject<HttpDocumentRoot>(requestResult);
            return document;
           
        }

        /// <summary>
        /// Remote folder creation starts from the local folder's own name, so importing C:\a\Photos
        /// under parent "root" creates "Photos" inside "root".
        /// </summary>
        private void ImportFolder(string folderPath, string importDirPath)
        {
            
            if (!System.IO.Directory.Exists(folderPath))
            {
                LogMessager.Write(string.Format("Import HttpDocument ImportFolder is NULL " ), LogMessager.LogMessageType.Error);
                return;
            }
            DirectoryInfo parent = new DirectoryInfo(folderPath);
            if (parent == null)
            {
                return;
            }
            CreateChildFolder(importDirPath, parent.Name, parent);
        }

        /// <summary>
        /// Creates the remote folder first and descends only when CreateFolder returns a model, so
        /// a failed creation skips that folder's entire subtree.
        /// </summary>
        public void CreateChildFolder(string importDirPath, string folderName,DirectoryInfo parentInfo)
        {
            var newDocument = CreateFolder(importDirPath, folderName);
            if (newDocument!=null)
            {
               
                DirectoryInfo[] children = parentInfo.GetDirectories();
                // 子文件夹
                string desPath = importDirPath + "/" + folderName;
                foreach (var item in children)
                {

                    CreateChildFolder(desPath, item.Name,item);
                }
              // 文件
              var files  = parentInfo.GetFiles();
                // Each file is sent through its own ImportFile call with a one-item list, rather
                // than as a single batch for the folder.
                foreach (var item in files)
                {
                    List<string> importList = new List<string>();
                    importList.Add(item.FullName);
                    ImportFile(importList, desPath);
                }
            }
        }

        /// <summary>
        /// Builds one upload entry per local path and returns whatever ImportHttpData returns for
        /// the batch.
        /// </summary>
        private string ImportFile(List<string> importList, string importDirPath)
        {
            if (importList== null && importList.Count== 0)
            {
                LogMessager.Write(string.Format("Import HttpDocument ImportFile is NULL " ), LogMessager.LogMessageType.Error);
                return "";
            }
            List<ImportRequestEntity> requestEntityLst =new List<ImportRequestEntity>();
            string requestURL = string.Format(AdHttpRequestURLManager.getInstence().requestFileUploadURL,_requestIP);
            foreach (var item in importList)
            {
                ImportRequestEntity requestEntity = new ImportRequestEntity();
                requestEntity.requestUrl = requestURL;
                requestEntity.ip = _requestIP;
                requestEntity.sourceUrl = item;
                FileInfo info =new FileInfo(item) ;
                var fileName = info.Name;
                var fileSize = info.Length.ToString();
                // parentId and fileName are URL-encoded; size is the file's length in bytes,
                // written as a decimal string.
                requestEntity.attributes.Add("parentId",RequestUrlEncode(importDirPath));
                requestEntity.attributes.Add("fileName", RequestUrlEncode(fileName));
                // Each file gets its own sessionId, generated with an argument of 7.
                requestEntity.attributes.Add("sessionId", GenerateSessionIdCode(7));
                requestEntity.attributes.Add("size", fileSize);
                requestEntityLst.Add(requestEntity);
            }
            return ImportHttpData(requestEntityLst);
        }
    }
}
