using System.Text;

namespace HttpLib
{
    public class HttpReqNetClientExtend
    {
        /// <summary>
        /// The body of a successful answer, or "001" when nothing answered or the status was an error.
        /// </summary>
        public string RequestHttpData(string url, int timeOut, string requestMethod = "", string requestData = "")
        {
            byte[] data = RequestHttpByteData(url, timeOut, requestMethod, requestData);
            return data == null ? "001" : Encoding.UTF8.GetString(data);
        }

        /// <summary>
        /// The bytes of a successful answer, or null. With no method given, a request with data is
        /// a POST and one without a GET.
        /// </summary>
        public byte[] RequestHttpByteData(string url, int timeOut, string requestMethod = "", string requestData = "")
        {
            if (string.IsNullOrEmpty(requestMethod))
            {
                requestMethod = string.IsNullOrEmpty(requestData) ? "GET" : "POST";
            }
            HttpReqNetClient client = new HttpReqNetClient(url, requestMethod);
            client.TimeOutSet(timeOut);
            HttpResponse response = client.GetHttpResponse(requestData);
            return response != null && response.IsSuccess ? response.ResponseData : null;
        }
    }
}
