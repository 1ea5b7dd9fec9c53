/*
 * Exercises the rcsHTTP client from PelveRa.HTTP against a local HttpListener. The constructor
 * picks a free loopback port, starts the listener and runs Serve in the background. Serve answers
 * every request with status 201 and content type text/x-echo. Its body is the method, the header
 * values, the content type and the request body joined by bars, so each test reads what the client
 * sent from LastResponse.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PelveRa.HTTP;
using Xunit;

namespace Enterprise.Tests
{
    /// <summary>PelveRa.HTTP against a small HttpListener that echoes what it received.</summary>
    public class HttpTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _url;

        public HttpTests()
        {
            _url = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(_url);
            _listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port. Reading the port and then stopping the
            // listener hands back a port that nothing answers on, which the closed-port test
            // relies on.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                // X-Caller and Authorization are joined with no separator, so till-7 and Bearer t1
                // echo as till-7Bearer t1; a header that was not sent adds nothing.
                var text = $"{context.Request.HttpMethod}|{context.Request.Headers["X-Caller"]}{context.Request.Headers["Authorization"]}|{context.Request.ContentType}|{body}";
                var bytes = System.Text.Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = 201;
                context.Response.ContentType = "text/x-echo";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();

        [Fact]
        public void GetCarriesCallerHeaderAndFillsTheResponse()
        {
            var http = new rcsHTTP();
            http.AddHeader("X-Caller", "first");
            // Adding the same header twice keeps only the last value, as the echoed till-42 shows.
            http.AddHeader("X-Caller", "till-42");
            http.Get(_url + "items").Wait();

            Assert.True(http.HasCompleted);
            Assert.Equal(201, http.LastStatusCode);
            Assert.Equal("GET|till-42||", http.LastResponse);
            Assert.Contains("Content-Type=text/x-echo;", http.LastResponseHeaders);
        }

        [Fact]
        public void GetToAClosedPortGivesMinusOneAndTheMessage()
        {
            var http = new rcsHTTP();
            http.Get($"http://127.0.0.1:{FreePort()}/").Wait();

            Assert.True(http.HasCompleted);
            Assert.Equal(-1, http.LastStatusCode);
            // A connection failure comes back as status -1 and a message, not as an exception from
            // the task.
            Assert.StartsWith("Unexpected exception: ", http.LastResponse);
        }

        [Fact]
        public void PostSendsTextWithTheContentType()
        {
            var http = new rcsHTTP { ContentType = "application/json" };
            http.Post(_url, "{\"sku\":7}").Wait();

            Assert.Equal(201, http.LastStatusCode);
            // The client appends a UTF-8 charset to the configured content type.
            Assert.Equal("POST||application/json; charset=utf-8|{\"sku\":7}", http.LastResponse);

            http.AddHeader("X-Caller", "till-7");
            http.AddHeader("Authorization", "Bearer t1");
            http.Post(_url, "{}").Wait();
            Assert.Equal("POST|till-7Bearer t1|application/json; charset=utf-8|{}", http.LastResponse);
        }

        [Fact]
        public void PostAfterAGetSendsFormVariablesFormEncoded()
        {
            var http = new rcsHTTP { ContentType = "application/json" };
            http.Get(_url).Wait();
            http.AddFormVariable("store", "12 & 13");
            http.AddFormVariable("till", "4");
            // Once form variables are set, Post sends them form-encoded under its own content type
            // and ignores both the text body and ContentType. Spaces become + and & becomes %26.
            http.Post(_url, "ignored").Wait();

            Assert.Equal("POST||application/x-www-form-urlencoded|store=12+%26+13&till=4", http.LastResponse);
        }
    }
}
