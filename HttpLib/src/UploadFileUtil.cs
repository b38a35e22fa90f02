/*
 * Sends each local file as the streamed body of its own POST through the shared
 * HttpReqNetClient.Client. FileContent copies through TransferStream.CopyAsync, so the progress
 * for file i of n climbs from i*100/n to (i+1)*100/n. The task's token reaches both the send and
 * the copy, and IsStopped is checked before each file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ToolsHelper.SysLog;

namespace HttpLib
{
    /// <summary>
    /// Uploads files one by one: each file is the body of a POST and its attributes are the
    /// request's headers. Raises the same item, progress and success callbacks as DownloadUtil and
    /// stops when the task is skipped or cancelled. The result is the phone's last reply.
    /// </summary>
    public class UploadFileUtil
    {
        public async Task<string> UploadFilelist(List<ImportRequestEntity> importList, Action<bool, int, int> successAction, Action<double> progressAction, Action<string> itemAction, TaskModel task)
        {
            // Overwritten by every reply that is read, a failed status included, so the caller
            // gets the body of the last file whose reply arrived, or "" if none did.
            string result = "";
            int successCount = 0;
            int total = importList.Count;
            CancellationToken token = task.cts == null ? CancellationToken.None : task.cts.Token;
            // A stop during a file cancels its send through the token. The exception is logged as
            // a failed upload and successAction still fires; the loop then ends because IsStopped
            // is true.
            for (int i = 0; i < total && !task.IsStopped; i++)
            {
                ImportRequestEntity entity = importList[i];
                itemAction?.Invoke(Path.GetFileName(entity.sourceUrl));
                bool isSuccess = false;
                try
                {
                    // FileShare.ReadWrite lets the upload open a file that another program still
                    // has open for writing.
                    using (FileStream source = new FileStream(entity.sourceUrl, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, entity.requestUrl))
                    {
                        request.Content = new FileContent(source, i, total, progressAction);
                        // Announces the file's size at this moment as Content-Length, the same
                        // value that TryComputeLength reports.
                        request.Content.Headers.ContentLength = source.Length;
                        foreach (var attribute in entity.attributes)
                        {
                            // Attributes become request headers without validation;
                            // TryAddWithoutValidation returns false, and the attribute is dropped,
                            // for a name that belongs to content headers such as Content-Type.
                            request.Headers.TryAddWithoutValidation(attribute.Key, attribute.Value);
                        }
                        using (HttpResponseMessage response = await HttpReqNetClient.Client.SendAsync(request, token))
                        {
                            result = await response.Content.ReadAsStringAsync(token);
                            // Any non-success status counts as a failure, though its body has
                            // already become result.
                            isSuccess = response.IsSuccessStatusCode;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Unlike a failed download, nothing is deleted: the source file is left as it
                    // was.
                    LogMessager.Write(string.Format("Upload {0} failed:{1}", entity.sourceUrl, ex.Message), LogMessager.LogMessageType.Error);
                }
                if (isSuccess)
                {
                    successCount++;
                }
                // Fires once per attempted file. For example, with three files where the second
                // fails, the calls are (true,1,3), (false,1,3), (true,2,3).
                successAction?.Invoke(isSuccess, successCount, total);
            }
            return result;
        }

        /// <summary>
        /// A request body that streams the open file and reports progress as HttpClient reads it.
        /// It does not dispose the stream; the using block in UploadFilelist closes it after the
        /// reply.
        /// </summary>
        private class FileContent : HttpContent
        {
            private readonly Stream _source;
            private readonly int _index;
            private readonly int _total;
            private readonly Action<double> _progressAction;

            public FileContent(Stream source, int index, int total, Action<double> progressAction)
            {
                _source = source;
                _index = index;
                _total = total;
                _progressAction = progressAction;
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                return SerializeToStreamAsync(stream, context, CancellationToken.None);
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context, CancellationToken cancellationToken)
            {
                // Copies from the stream's current position, so the content can be sent once.
                // Progress is (index + share) * 100 / total; for example, index 1 of 4 with half
                // the file sent gives (1 + 0.5) * 100 / 4 = 37.5.
                return TransferStream.CopyAsync(_source, stream, _source.Length, _index, _total, _progressAction, cancellationToken);
            }

            protected override bool TryComputeLength(out long length)
            {
                // Returning true lets HttpClient send a fixed Content-Length instead of chunked
                // encoding.
                length = _source.Length;
                return true;
            }
        }
    }
}
