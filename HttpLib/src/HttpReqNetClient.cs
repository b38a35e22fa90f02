using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;

namespace HttpLib
{
    /// <summary>
    /// One HTTP request to the phone app or the pairing server, answered synchronously.
    /// </summary>
    public class HttpReqNetClient
    {
        /// <summary>
        /// Shared by every request; each request has its own timeout.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string _url;
        private readonly string _method;
        private string _contentType = "application/json";
        private int _timeOut = 100000;
        private readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();

        public HttpReqNetClient(string url, string method)
        {
            _url = url;
            _method = string.IsNullOrEmpty(method) ? "GET" : method.ToUpperInvariant();
        }

        public void ContentType(string contentType)
        {
            _contentType = contentType;
        }

        public void AddHead(string name, string value)
        {
            _headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public void TimeOutSet(int milliseconds)
        {
            _timeOut = milliseconds;
        }

        /// <summary>
        /// Sends the request with the body, if any; null when nothing answered in time.
        /// </summary>
        public HttpResponse GetHttpResponse(string body = "")
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(_method), _url))
                using (CancellationTokenSource cts = new CancellationTokenSource(_timeOut))
                {
                    foreach (var header in _headers)
                    {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    if (!string.IsNullOrEmpty(body))
                    {
                        request.Content = new StringContent(body, Encoding.UTF8);
                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(_contentType + "; charset=utf-8");
                    }
                    using (HttpResponseMessage response = Client.Send(request, cts.Token))
                    {
                        byte[] data = response.Content.ReadAsByteArrayAsync(cts.Token).Result;
                        return new HttpResponse(response.StatusCode.ToString(), response.IsSuccessStatusCode, data);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class HttpResponse
    {
        internal HttpResponse(string responseCode, bool isSuccess, byte[] responseData)
        {
            ResponseCode = responseCode;
            IsSuccess = isSuccess;
            ResponseData = responseData;
        }

        /// <summary>The status name, such as "OK" or "NotFound".</summary>
        public string ResponseCode { get; private set; }
        public string ResponseBody { get { return ResponseData == null ? null : Encoding.UTF8.GetString(ResponseData); } }
        internal bool IsSuccess { get; private set; }
        internal byte[] ResponseData { get; private set; }

        /// <summary>
        /// The body is read when the answer arrives, so nothing stays open; this only drops it.
        /// </summary>
        public void Close()
        {
            ResponseData = null;
        }
    }
}
