using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ToolsHelper.SysLog;

namespace HttpLib
{
    /// <summary>
    /// Downloads files one by one. For each file it raises itemAction with its name, progressAction
    /// with the batch's percentage as bytes arrive, and successAction with the outcome, the files
    /// done so far and the total. It stops when the task is skipped or cancelled.
    /// </summary>
    public class DownloadUtil
    {
        public async Task<string> DownLoadAllList(List<ExportRequestEntity> exportList, string targetPath, Action<bool, int, int> successAction, Action<double> progressAction, Action<string> itemAction, TaskModel task)
        {
            int successCount = 0;
            int total = exportList.Count;
            CancellationToken token = task.cts == null ? CancellationToken.None : task.cts.Token;
            for (int i = 0; i < total && !task.IsStopped; i++)
            {
                ExportRequestEntity entity = exportList[i];
                itemAction?.Invoke(entity.fileName);
                string folder = string.IsNullOrEmpty(entity.exportUrl) ? targetPath : entity.exportUrl;
                string filePath = Path.Combine(folder, entity.fileName);
                bool isSuccess = false;
                try
                {
                    Directory.CreateDirectory(folder);
                    using (HttpResponseMessage response = await HttpReqNetClient.Client.GetAsync(entity.requestUrl, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        response.EnsureSuccessStatusCode();
                        long length = response.Content.Headers.ContentLength ?? entity.fileSize;
                        using (Stream source = await response.Content.ReadAsStreamAsync(token))
                        using (FileStream target = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                        {
                            await TransferStream.CopyAsync(source, target, length, i, total, progressAction, token);
                        }
                    }
                    isSuccess = true;
                    successCount++;
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("Download {0} failed:{1}", entity.requestUrl, ex.Message), LogMessager.LogMessageType.Error);
                    ToolsHelper.Tool.Tools.TryDeleteFile(filePath);
                }
                successAction?.Invoke(isSuccess, successCount, total);
            }
            return successCount.ToString();
        }
    }

    internal static class TransferStream
    {
        /// <summary>
        /// Copies in blocks, reporting the batch's percentage: file index plus the share of this
        /// file copied, over the number of files.
        /// </summary>
        internal static async Task CopyAsync(Stream source, Stream target, long length, int index, int total, Action<double> progressAction, CancellationToken token)
        {
            byte[] buffer = new byte[81920];
            long copied = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                await target.WriteAsync(buffer, 0, read, token);
                copied += read;
                double share = length > 0 ? Math.Min(1.0, (double)copied / length) : 0;
                progressAction?.Invoke((index + share) * 100.0 / total);
            }
        }
    }
}
