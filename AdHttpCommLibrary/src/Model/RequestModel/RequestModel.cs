/*
 * Request and result shapes: album listing by albumId with start and count, plain start and count
 * paging, and an erase-device result with string fields.
 */
using AdHttpCommLibrary.Model;

namespace AdHttpCommLibrary.Model.RequestModel
{
    public class AlbumRequestTrack
    {
        public string albumId { get; set; }
        public int start { get; set; }
        public int count { get; set; }
    }
    public class HttpPageRequestTrack
    {
        public int start { get; set; }
        public int count { get; set; }
    }

    public class HttpEraseDeviceResultTrack
    {
        public string result { get; set; }
        public string type { get; set; }
    }
}
