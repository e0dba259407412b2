/*
 * Runs a local HttpListener on a free loopback port that echoes each request's method, X-Test
 * header, content type and body, and checks that the request extensions and the stub WebClient
 * send and decode requests as expected. The constructor starts the listener and its loop, xUnit
 * builds one instance per test, and Dispose closes it. The first test writes galaxy_vm and an
 * IndexGateway key file before GetResponse and deletes both afterwards.
 */
extern alias CvStub;

using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// GetResponse reads galaxy_vm and a key under /etc/PelveVelRegistry, once per process.
[Collection("Machine files")]
public class HttpTests : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string url;

    // Answers each request with "method X-Test Content-Type body".
    public HttpTests()
    {
        // Port 0 lets the system pick a free port; the probe is stopped again so HttpListener can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        listener.Prefixes.Add(url);
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // A missing header or content type prints as empty, so a bodyless GET with X-Test
                // h2 echoes as GET h2 followed by two spaces.
                byte[] reply = Encoding.UTF8.GetBytes($"{context.Request.HttpMethod} {context.Request.Headers["X-Test"]} {context.Request.ContentType} {body}");
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();

    [Fact]
    public void PostsThroughTheRequestExtensionsAndAMalformedTimeoutKeepsTheDefault()
    {
        string focus = "CvStubTest" + Guid.NewGuid().ToString("N");
        File.WriteAllText("galaxy_vm", $"GALAXY_VM={focus}\n");
        // QueryTimeoutInMs holds abc, which is not a number; the request below is still expected
        // to complete normally.
        string top = MachineFilesTests.WriteKey($"/etc/PelveVelRegistry/Galaxy/{focus}/IndexGateway", "QueryTimeoutInMs abc\n");
        try
        {
            byte[] body = Encoding.UTF8.GetBytes("payload");
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.Headers.Add("X-Test", "h1");
            HttpWebRequestExtension.SetContentLength(request, body.Length);
            HttpWebRequestExtension.SetTimeOut(request, 5000);
            // Both setters write the same Timeout property, so the later 4000 replaces the earlier
            // 5000.
            WebRequestExtension.SetTimeOut(request, 4000);
            Assert.Equal(body.Length, request.ContentLength);
            Assert.Equal(4000, request.Timeout);
            using (Stream stream = HttpWebRequestExtension.GetRequestStream(request))
                stream.Write(body, 0, body.Length);
            var response = (HttpWebResponse)HttpWebRequestExtension.GetResponse(request);
            Assert.Equal("POST h1  payload", new StreamReader(response.GetResponseStream()).ReadToEnd());
            HttpWebResponseExtension.Close(response);
        }
        finally
        {
            Directory.Delete(top, true);
            File.Delete("galaxy_vm");
        }
    }

    [Fact]
    public void WebClientSendsItsHeadersAndDecodesTheBody()
    {
        using (var client = new CvStub::System.Net.WebClient())
        {
            WebHeaderCollectionExtension.Add(client.Headers, new NameValueCollection { { "X-Test", "h2" } });
            Assert.Equal("GET h2  ", client.DownloadString(url));
            Assert.Equal("PUT h2  raw", Encoding.UTF8.GetString(client.UploadData(url, "PUT", Encoding.UTF8.GetBytes("raw"))));
            var form = new NameValueCollection { { "a", "1" }, { "b", "x y" } };
            // The form is encoded in insertion order and joined with &, with the space in x y
            // becoming a plus.
            Assert.Equal("POST h2 application/x-www-form-urlencoded a=1&b=x+y", Encoding.UTF8.GetString(client.UploadValues(url, "POST", form)));
        }
    }
}
