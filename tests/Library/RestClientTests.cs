using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Garveno.Client;
using Garveno.Client.Models;
using Xunit;

namespace Garveno.Tests.Library
{
    public class RestClientTests
    {
        private static async Task<string> AnswerAsync(HttpListener listener, int status, string contentType, string body)
        {
            var context = await listener.GetContextAsync();
            string request;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.Headers["Authorization"] + " " + reader.ReadToEnd();
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            return request;
        }

        [Fact]
        public async Task PostCarriesJsonAndTokenAndReadsServerErrors()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            try
            {
                var client = new RestClient("http://127.0.0.1:" + port + "/api") { Token = "tok-1" };

                var served = AnswerAsync(listener, 200, "application/json", "{\"IsSuccess\":true,\"Value\":\"R-7\"}");
                var result = await client.PostAsync<ApiResult<string>>("reports", new { OrderId = 7, Name = "A&B" });
                Assert.Equal("POST /api/reports Bearer tok-1 {\"OrderId\":7,\"Name\":\"A&B\"}", await served);
                Assert.Equal("R-7", result.Value);

                // a failed status whose body is an ApiResult is read, and the caller raises its message
                served = AnswerAsync(listener, 400, "application/json; charset=utf-8", "{\"isSuccess\":false,\"errorMessage\":\"The order is closed.\"}");
                var failed = await client.PostAsync<ApiResult<string>>("reports", null, authorized: false);
                Assert.Equal("POST /api/reports  ", await served);
                Assert.Equal("The order is closed." + System.Environment.NewLine, Assert.Throws<ApiException>(() => failed.ThrowIfError()).Message);

                // any other failed status throws
                served = AnswerAsync(listener, 500, "text/plain", "down");
                await Assert.ThrowsAsync<HttpRestException>(() => client.GetAsync<ApiResult<string>>("reports"));
                await served;
            }
            finally
            {
                listener.Close();
            }
        }
    }
}
