/*
 * Downloads one HTTP resource to a file in a single blocking call, reporting percentage progress
 * and a final success flag through two events. The response is requested up to three times with
 * growing timeouts, the body stream is obtained with its own retries, and the body is copied in
 * large chunks. When a read fails partway, the stream is reopened with a Range request starting at
 * the bytes already written, up to three times in a row. The byte counters are instance fields
 * that DownloadFile does not reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace UpdateHelper.Tool.Download
{
    /// <summary>
    /// 下载帮助类
    /// </summary>
    internal class DownloadHelper
    {
        /// <summary>
        /// 下载进度，单位是百分比
        /// </summary>
        public event Action<double> DownloadProgress;

        /// <summary>
        /// 下载完成，参数是下载成功与否
        /// </summary>
        public event Action<bool> DownloadComplete;

        #region 变量
        /// <summary>
        /// 下载响应流
        /// </summary>
        private Stream responseStream = null;

        /// <summary>
        /// 下载的输出流
        /// </summary>
        private Stream fileStream = null;

        /// <summary>
        /// 总共的字节数
        /// </summary>
        private long totalByte = 0;

        /// <summary>
        /// 已经下载的字节数
        /// </summary>
        private long transferedByte = 0;

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url">下载连接</param>
        /// <param name="saveFullPath">保存路径(绝对路径)</param>
        public void DownloadFile(string url, string saveFullPath)
        {
            // An empty URL reports failure through DownloadComplete at once, without sending a
            // request.
            if (string.IsNullOrEmpty(url))
            {
                this.DownloadComplete?.Invoke(false);
                return;
            }
            // Besides returning the response, this sets totalByte, and the download starts only
            // when that length is positive.
            HttpWebResponse response = this.GetResponseObject(url);
            //创建下载内容流
            if (response != null && this.totalByte > 0)
            {
                //调用下载开始
                this.DownloadProgress?.Invoke(Math.Round((Convert.ToDouble(transferedByte) / Convert.ToDouble(totalByte)) * 100, 2));
                // The body stream is opened before the output file, so no file is created when the
                // stream cannot be obtained.
                responseStream = this.GetWebStream(response, url);
                if (responseStream != null)
                {
                    // FileMode.Create truncates any existing file at the path, and ReadWrite
                    // sharing lets others open the file while it is written.
                    fileStream = new FileStream(saveFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                }
                else
                {
                    Program.OutputMessage(OperationEnum.DwonloadError, "Get WebStream is null.");
                }
                if (fileStream != null)
                {
                    //缓存区
                    byte[] buffer = new byte[848576];
                    int getByteSize = 0;
                    // Counts read failures in a row and is reset after every successful read.
                    int failedReads = 0;
                    // The .NET Core response stream has no read timeout; its request timeout applies instead.
                    if (responseStream.CanTimeout)
                    {
                        // Where the stream supports timeouts, each Read waits at most 10 seconds.
                        responseStream.ReadTimeout = 10000;
                    }
                    try
                    {
                        while (true)
                        {
                            try
                            {
                                getByteSize = responseStream.Read(buffer, 0, buffer.Length);//读取的字节数
                            }
                            catch (Exception)
                            {

                                // -22 marks a read that threw, which keeps it distinct from 0 (end
                                // of stream) and from any positive byte count.
                                getByteSize = -22;
                            }
                            if (getByteSize == -22)
                            {
                                if (responseStream != null)
                                {
                                    responseStream.Close();
                                }

                                if (response != null)
                                {
                                    response.Close();
                                }

                                // Reconnects at the current byte offset. For example, failedReads
                                // goes 1, 2, 3 with a reconnect each time, then at the fourth
                                // failure 4 > 3 gives null and the loop breaks.
                                responseStream = ++failedReads > 3 ? null : this.TryGetResponseStream(url, response, transferedByte, totalByte);
                                if (responseStream != null)
                                {
                                    continue;
                                }
                                break;
                            }
                            //连接已结束
                            if (getByteSize == 0)
                            {
                                // Zero bytes means the server ended the stream. Whether the
                                // download was complete is decided afterwards by comparing the
                                // counters.
                                break;
                            }
                            failedReads = 0;
                            transferedByte += getByteSize;
                            // Progress is bytes so far over the total as a percentage rounded to
                            // two places; for example, 524288 of 2097152 bytes gives 25.
                            this.DownloadProgress?.Invoke(Math.Round((Convert.ToDouble(transferedByte) / Convert.ToDouble(totalByte)) * 100, 2));
                            fileStream.Write(buffer, 0, getByteSize);//写文件
                            //下载完毕
                            if (transferedByte >= totalByte)
                            {
                                // Stops once the expected length is reached, without waiting for
                                // the server to close the stream.
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures outside the read call, such as a failed file write, end the
                        // loop here, and the counters still decide the reported result.
                        Program.OutputMessage(OperationEnum.DwonloadError, "Download failed, message: " + ex.Message);
                    }
                    finally
                    {
                        // The file, stream and response are each closed if set, whatever happened
                        // in the loop.
                        if (fileStream != null)
                        {
                            fileStream.Close();
                        }

                        if (responseStream != null)
                        {
                            responseStream.Close();
                        }

                        if (response != null)
                        {
                            response.Close();
                        }
                    }
                }
                // Success means at least Content-Length bytes were counted. A stream that ended
                // early or ran out of retries reports false.
                this.DownloadComplete?.Invoke(this.transferedByte >= this.totalByte);
            }
            else
            {
                // No DownloadComplete is raised on this path, so subscribers see only the error
                // message.
                Program.OutputMessage(OperationEnum.DwonloadError, "Get Response is null.");
            }
        }


        /// <summary>
        ///  
        /// 功能说明：尝试三次创建获取内容的响应对象 
        /// 请求超时时间分别为20000,40000,80000 
        /// 有时响应会超时，Url 还必示保存证其有效性 

        /// </summary>

        /// <returns></returns>
        private HttpWebResponse GetResponseObject(string url)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            int requestTimes = 0;
            while (requestTimes < 3)
            {
                try
                {
                    request = (HttpWebRequest)WebRequest.Create(url);

                    // The timeout grows with each attempt: 20000 ms, then 40000, then 80000.
                    request.Timeout = requestTimes == 0 ? 20000 : 40000 * (requestTimes);
                    HttpWebResponse next = (HttpWebResponse)request.GetResponse();
                    // A response from an earlier non-OK attempt is closed before it is replaced.
                    response?.Close();
                    response = next;

                    // ContentLength is -1 when the server sends no length, which DownloadFile
                    // treats as unable to start.
                    this.totalByte = response.ContentLength;
                }
                catch
                {
                    // A failed attempt aborts its request and the loop moves on. After three
                    // attempts the last response, or null, is returned.
                    if (request != null)
                    {
                        request.Abort();
                    }
                }
                // Only status 200 ends the retries early.
                if (response != null && response.StatusCode == HttpStatusCode.OK)
                {
                    break;
                }
                requestTimes++;
            }
            return response;
        }

        /// <summary>
        /// 
        /// 功能说明：尝试三次获取内容的查询响应对象 GetResponse 
        /// 请使用 GetResponseObject() 确保正在生成的 Request 对象有效 
        /// </summary>
        /// <returns></returns>
        public Stream GetWebStream(HttpWebResponse response, string url)
        {
            // Returns null unless the given response has status 200 OK.
            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
                Stream st = null;
                int occurs = 0;
                while (occurs < 3)
                {
                    try
                    {
                        st = response.GetResponseStream();
                    }
                    catch
                    {

                    }
                    if (st != null)
                    {
                        break;
                    }

                    // If no stream was obtained, the response is closed and a fresh one requested,
                    // for up to three rounds. A null replacement stops the loop early and null is
                    // returned.
                    if (response != null)
                    {
                        response.Close();
                    }

                    response = this.GetResponseObject(url);
                    if (response == null)
                    {
                        break;
                    }
                    occurs++;
                }
                return st;
            }
            return null;
        }

        private Stream TryGetResponseStream(string url, HttpWebResponse currResponse, long fromRange, long toRange)
        {
            Stream result = null;
            HttpWebRequest request = null;
            try
            {
                if (currResponse != null)
                {
                    // The previous response is closed before reconnecting. The new response is not
                    // handed back, only its stream.
                    currResponse.Close();
                }

                request = (HttpWebRequest)WebRequest.Create(url);
                // ReadWriteTimeout limits each read on the new stream to 15 seconds, and Timeout
                // limits waiting for the response to 40 seconds.
                request.ReadWriteTimeout = 15000;
                request.Timeout = 40000;
                // Asks for bytes fromRange through toRange, so the server resends from the first
                // byte not yet written.
                request.AddRange(fromRange, toRange);

                currResponse = (HttpWebResponse)request.GetResponse();
                result = currResponse.GetResponseStream();
            }
            catch (Exception ex)
            {
                // On failure null is returned, which makes the caller leave the read loop.
                Program.OutputMessage(OperationEnum.DwonloadError, "Get stream again failed: " + ex.Message);
            }
            return result;
        }
        #endregion
    }
}
