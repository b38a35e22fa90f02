using System.Collections.Generic;
using System.Threading;

namespace HttpLib
{
    /// <summary>
    /// One file to download from the phone into exportUrl under fileName.
    /// </summary>
    public class ExportRequestEntity
    {
        public string fileName { get; set; }
        public long fileSize { get; set; }
        public string requestUrl { get; set; }
        public string ip { get; set; }
        public string exportUrl { get; set; }
    }

    /// <summary>
    /// One local file (sourceUrl) to upload to requestUrl; attributes go with it as request headers.
    /// </summary>
    public class ImportRequestEntity
    {
        public string requestUrl { get; set; }
        public string ip { get; set; }
        public string sourceUrl { get; set; }
        public Dictionary<string, string> attributes { get; } = new Dictionary<string, string>();
    }

    /// <summary>
    /// The running transfer: skipping sets IsSkip and cancels cts.
    /// </summary>
    public class TaskModel
    {
        public CancellationTokenSource cts { get; set; }
        public bool IsSkip { get; set; }

        internal bool IsStopped
        {
            get { return IsSkip || (cts != null && cts.IsCancellationRequested); }
        }
    }
}
