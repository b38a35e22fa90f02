/*
 * Base class for talking to a device over HTTP. It stores the device address and a set of virtual
 * operations whose defaults return empty values, leaving Query as the one member every subclass
 * must implement. Export and import run a download or upload utility on a task and block the
 * caller until it finishes. The On* raisers are passed in as callbacks so subscribers receive
 * progress. Pause, resume and skip share one AutoResetEvent and the current TaskModel: worker code
 * calls CheckSuspendThread, PauseCommand makes that call block, and StartCommand or SkipCommand
 * release it. SkipCommand also cancels the running transfer.
 */
using AdHttpCommLibrary.Model;
using AdHttpCommLibrary.Model.RequestModel;
using CommonModelLibrary.Utility;
using HttpLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ToolHelper.Serializa;
using ToolsHelper.SysLog;

namespace AdHttpCommLibrary.Communicate
{
    public abstract class BaseHttpCommunicate
    {
     
        protected string _requestIP;
        protected string _serialNumber;
        private bool _isSkip = false;
        private bool _isSuspend = false;
        /// <summary>
        /// Set by ExportHttpData and ImportHttpData to the running transfer, and cleared by that
        /// transfer's cancellation callback; SkipCommand reads it to cancel the transfer.
        /// </summary>
        private TaskModel _taskWait = null;
        

        public string RequestIP
        {
            get { return _requestIP; }
            set { _requestIP = value; }
        }

        
        public delegate void TransferProgressHandler(double progress);
        public event TransferProgressHandler TransferProgressEvent;
        public delegate void SingleTransferItemHandler(string itemName);
        public event SingleTransferItemHandler SingleTransferItemEvent;
        public delegate void SingleTransferItemErrorHandler(string message, string errorCode);
        public event SingleTransferItemErrorHandler SingleTransferItemErrorEvent;
        public delegate void SingleTransferSuccessHandler(bool isSucess, int count, int totalCount);
        public event SingleTransferSuccessHandler SingleTransferSuccessEvent;

        public delegate void SingleDeleteADTrackHandler(string id);
        public event SingleDeleteADTrackHandler SingleDeleteADTrackEvent;
         public  delegate void DocumentDeleteItemPathHandler(string id);
        public  event DocumentDeleteItemPathHandler DocumentDeleteItemPathEvent;

        /// <summary>
        /// Starts unsignalled. Being auto-reset, each Set lets exactly one waiting thread through
        /// and then returns to unsignalled.
        /// </summary>
        public AutoResetEvent autoReset = new AutoResetEvent(false);

        public BaseHttpCommunicate(string requestIP)
        {
            _requestIP = requestIP;
        }


        /// <summary>
        /// These virtual defaults return default(T), an empty string or null, so a call to an
        /// operation a subclass has not overridden gives that value rather than throwing.
        /// </summary>
        public virtual T QueryList<T>(string listId, int start, int count)
        {
            return default(T);
        }
        public virtual T SearchFile<T>(string type, int start, int count, string keyword = null)
        {
            return default(T);
        }
        public virtual string Edit(object editObject)
        {
            return "";
        }
      
        public virtual string ImportDocument(object importObject, string importDirPath)
        {
            return "";
        }
        public virtual string ImportDocument(object importObject,string importDirPath,bool isImportDevice = false)
        {
            return "";
        }
        public virtual HttpDocumentModel  CreateFolder(string sourceFolder, string folderName)
        {
            return null;
        }
        public virtual string RenameFileOrFolder(string sourcePath, string name)
        {
            return "";
        }
        public virtual string MoveFileOrFolder(HttpDocumentModel sourcePath, string dirPath)
        {  
            return "";
        }

        public virtual string Hide(object deleteObject)
        {
            return "";
        }
        public virtual string Show(object deleteObject)
        {
            return "";
        }
        public virtual string DeleteHidePhoto(object deleteObject) { return ""; }
        public virtual void EraseBook(object eraseObject) { }
        public virtual byte[] GetThumbnailData(object thumbnail) { return null; }

        public abstract T Query<T>();

        public virtual string Export(string targetPath, object exportObject) { return ""; }

        public virtual string Import(object importObject) { return ""; }



        public virtual string Delete(object deleteObject) { return ""; }

        public virtual bool EraseDevice() { return false; }

        public virtual void StopQuery() { }

       
        /// <summary>
        /// Each On* raiser invokes its event only when it has subscribers. The transfer methods
        /// pass these raisers as callbacks to the download and upload utilities.
        /// </summary>
        public void OnTransferProgressEvent(double progress)
        {
            if (TransferProgressEvent != null)
            {
                TransferProgressEvent(progress);
            }
        }

        public void OnSingleTransferItemEvent(string itemName)
        {
            if (SingleTransferItemEvent != null)
            {
                SingleTransferItemEvent(itemName);
            }
        }
        public void OnSingleTransferSuccessEvent(bool isSuccess, int successCount, int totalCount)
        {
            if (SingleTransferSuccessEvent != null)
            {
                SingleTransferSuccessEvent(isSuccess, successCount, totalCount);
            }
        }

      

        public void OnSingleDeleteADTrackEvent(string adID)
        {
            if (SingleDeleteADTrackEvent != null)
            {
                SingleDeleteADTrackEvent(adID);
            }
        }

        public bool IsSkip
        {
            get { return this._isSkip; }
            set { this._isSkip = value; }
        }
        public bool IsSuspend
        {
            get { return this._isSuspend; }
            set { this._isSuspend = value; }
        }
        /// <summary>
        /// Signals the event, releasing one thread blocked in CheckSuspendThread.
        /// </summary>
        public void ResetThread()
        {
            if (this.autoReset != null)
            {
                this.autoReset.Set();
            }
        }

        /// <summary>
        /// Blocks only while IsSuspend is true; otherwise it returns at once, even if the event is
        /// unsignalled.
        /// </summary>
        public void CheckSuspendThread()
        {
            if (this.IsSuspend && this.autoReset != null)
            {
                this.autoReset.WaitOne();
            }
        }


        public void PauseCommand()
        {
            // Resetting first discards any signal left by an earlier Set, so the next
            // CheckSuspendThread really blocks instead of passing straight through.
            this.autoReset?.Reset();
            this.IsSuspend = true;
        }

        /// <summary>
        /// Clears the suspend flag and signals the event so a paused worker wakes up. It then
        /// copies the skip flag into the current TaskModel and cancels that model's token.
        /// </summary>
        public void SkipCommand()
        {
          
            this.IsSuspend = false;
            this.ResetThread();
            this.IsSkip = true;
            if(_taskWait != null)
            {
                _taskWait.IsSkip = IsSkip;
                // Cancel runs registered callbacks synchronously, so the Register callback clears
                // _taskWait before this call returns.
                _taskWait.cts.Cancel(); 
            }
        }

        public void StartCommand()
        {
            this.IsSuspend = false;
            this.ResetThread();
        }

        /// <summary>
        /// Clears both flags but does not signal the event, so a thread already waiting stays
        /// blocked.
        /// </summary>
        public void DisposeAndroidCommunicate()
        {
            this.IsSuspend = false;
            this.IsSkip = false;
        }


        public string RequestHttpData(string url, int timeOut, string requestMethod = "", string requestData = "", bool isRetry = true)
        {
            string result = "";
            HttpReqNetClientExtend httpReq = new HttpReqNetClientExtend();
            result = httpReq.RequestHttpData(url, timeOut, requestMethod, requestData);
            // Only the exact result "001", with isRetry true, causes one more attempt after 500
            // ms; any other result is returned as is.
            if (result == "001" && isRetry)
            {
                Thread.Sleep(500);
                result = httpReq.RequestHttpData(url, timeOut, requestMethod, requestData);
            }
            return result;
        }

        protected byte[] RequestHttpByteData(string url, int timeOut, string requestMethod = "", string requestData = "")
        {
            HttpReqNetClientExtend httpReq = new HttpReqNetClientExtend();
            return httpReq.RequestHttpByteData(url, timeOut, requestMethod, requestData);
        }

        /// <summary>
        /// The async lambda makes this a Task&lt;Task&lt;string&gt;&gt;. The outer task ends once
        /// the lambda returns its inner task, and the download itself is awaited through that inner
        /// task.
        /// </summary>
        protected string ExportHttpData(string targetPath, List<ExportRequestEntity> httpExports)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            DownloadUtil downloadUtil = new DownloadUtil();
            TaskModel task = new TaskModel();
            task.cts = cts;
            _taskWait = task;
            CancellationToken token = cts.Token;

            Task<Task<string>> t = new Task<Task<string>>(async () => { return await downloadUtil.DownLoadAllList(httpExports, targetPath, OnSingleTransferSuccessEvent, OnTransferProgressEvent, OnSingleTransferItemEvent, task); }, token);
            // This callback runs only when SkipCommand cancels the token. A transfer that finishes
            // normally leaves _taskWait pointing at its TaskModel.
            token.Register(() =>
            {
                _taskWait = null;
                LogMessager.WriteInfo("Clear Export _taskWait");
            });
            t.Start();

            t.Wait();
            // t.Wait covers only the outer task; t.Result.Result then blocks until DownLoadAllList
            // completes and returns its string.
            return t.Result.Result;
        }

        /// <summary>
        /// Follows the same pattern as ExportHttpData, but runs UploadFilelist.
        /// </summary>
        protected string ImportHttpData(List<ImportRequestEntity> importObject)
        {
            CancellationTokenSource cts = new CancellationTokenSource();
            UploadFileUtil uploadFile = new UploadFileUtil();
            TaskModel task = new TaskModel();
            task.cts = cts;
            CancellationToken token = cts.Token;
            this._taskWait = task;
            Task<Task<string>> t = new Task<Task<string>>(async () => { return await uploadFile.UploadFilelist(importObject, OnSingleTransferSuccessEvent, OnTransferProgressEvent, OnSingleTransferItemEvent, task); }, token);
            token.Register(() =>
            {
                this._taskWait = null;
                LogMessager.WriteInfo("Clear Import _taskWait");
            });
            t.Start();

            t.Wait();
            return t.Result.Result;

        }

        protected bool EraseDeviceData(string url)
        {
            bool result = false;
            try
            {
                // Sends a DELETE with a 50-second timeout and allows one retry.
                string requestResult = RequestHttpData(url, 1000 * 50, "DELETE", "", true);

                HttpEraseDeviceResultTrack eraseDeviceResult = SerializerHelper.DeserializeObject<HttpEraseDeviceResultTrack>(requestResult);
                // Success requires the deserialized result field to equal "OK" exactly. Any
                // exception during the request or parsing is logged with its stack trace and
                // leaves the result false.
                if (eraseDeviceResult.result == "OK")
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {

                LogMessager.Write(string.Format("EraseDevice exception:{0}", ex.StackTrace), LogMessager.LogMessageType.ERROR);

            }

            return result;
        }

        /// <summary>
        /// Returns null for null input. Otherwise it hashes the UTF-8 bytes and writes each byte as
        /// two lowercase hex digits, giving 32 characters; for example, "abc" gives
        /// 900150983cd24fb0d6963f7d28e17f72.
        /// </summary>
        protected static string GetMd5Hash(string input)
        {
            if (input == null)
            {
                return null;
            }


            var hashMd5 = MD5.Create();
            byte[] hash = hashMd5.ComputeHash(Encoding.UTF8.GetBytes(input));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();

        }


        /// <summary>
        /// A per-instance call counter that is never reset; it feeds both the seed and the shift
        /// amount below.
        /// </summary>
        int _seedOffset = 0;
        /// <summary>
        /// 手工生成sessionid
        /// </summary>
        /// <param name="codeCount">生成的字符串长度</param>
        /// <returns></returns>
        protected string GenerateSessionIdCode(int codeCount)
        {
            string strTemp = string.Empty;
            // _seedOffset is added so that calls within the same tick still get different seeds.
            long dt = DateTime.Now.Ticks + _seedOffset;
            _seedOffset++;
            // The seed ORs the low 32 bits of the tick count with the ticks shifted right by the
            // new counter value; on the first call the shift is 1. C# uses only the low six bits
            // of a long's shift count, so after 63 the shift wraps around to small values.
            Random rd = new Random((int)(dt & 0xffffffffL) | (int)(dt >> _seedOffset));

            for (int i = 0; i < codeCount; i++)
            {
                char str;
                int draw = rd.Next();

                // Even draws give a digit and odd draws a letter; because draw % 10 for an even draw
                // is always even, only the digits 0, 2, 4, 6 and 8 can appear.
                if (draw % 2 == 0)
                {
                    str = (char)('0' + draw % 10);

                }
                else
                {
                    // An odd draw maps into A–Z; for example, draw 27 gives 27 % 26 = 1, which is
                    // 'B'.
                    str = (char)('A' + draw % 26);
                }

                // Appends one character per pass, so the result is codeCount characters long, or
                // empty when codeCount is zero or negative.
                strTemp += str.ToString();
            }

            return strTemp;
        }
        /// <summary>
        /// sendhttp请求的url
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        protected string ClearURLErrorArg(string url)
        {
            if (url.Contains("?"))
            {
                url += "&";
            }
            else
            {
                url += "?";
            }
            return url;
        }
        /// <summary>
        /// 请求url的encode
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        protected string RequestUrlEncode(string url)
        {
            if (url == null)
            {
                return url;
            }
            // Encodes the whole string, turning ':', '/' and '?' into percent escapes and spaces
            // into '+'. It therefore fits a single query value, not a complete URL.
            return System.Web.HttpUtility.UrlEncode(url);
        }

        protected string CNUrlEncode(string url)
        {
            if (url == null)
            {
                return url;
            }
            string result = "";
            foreach (char item in url)
            {
                // Only characters from 0x4E00 to 0x9FCB, the CJK unified ideograph range, are
                // percent-encoded as UTF-8; spaces and reserved characters pass through unchanged.
                // For example, "a中" becomes "a%e4%b8%ad".
                if (item >= 0x4E00 && item <= 0x9FCB)
                {
                    result += System.Web.HttpUtility.UrlEncode(item.ToString());
                }
                else
                {
                    result += item.ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// 判断设备是否连接
        /// </summary>
        /// <returns></returns>
        protected bool DeviceIsDisconnected() {
            // The device counts as connected only when the device manager finds an entry for this
            // instance's request address.
            var device = CommonModelLibrary.Utility.DeviceManager.getInstence().FindDeviceByDeviceIPAddressPort(this._requestIP);
            if (device != null)
            {
                return false;
            }
            else {
                return true;
            }
        }
    }
}
