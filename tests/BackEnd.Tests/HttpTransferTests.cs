/*
 * Checks that, with nothing listening on the port, the extended client returns "001" and the plain
 * client returns null.
 */
using HttpLib;
using Xunit;

namespace BackEnd.Tests
{
    public class HttpTransferTests
    {
        [Fact]
        public void RequestGives001WhenNothingListens()
        {
            string url = string.Format("http://127.0.0.1:{0}/device/info", TestHttpServer.FreePort());

            Assert.Equal("001", new HttpReqNetClientExtend().RequestHttpData(url, 2000));
            Assert.Null(new HttpReqNetClient(url, "GET").GetHttpResponse());
        }
    }
}
