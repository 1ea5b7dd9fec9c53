/*
 * Sends GET and POST requests through a single HttpClient whose handler presents one client
 * certificate and keeps cookies. Instance lazily creates a shared object, and Init must run before
 * any request because that is where the client is built. Each request method first checks that the
 * URL is an absolute http or https address and otherwise returns "URL Not Valid" (string variants)
 * or null (stream variants). After that check, the method sends through SendAsync and reads the
 * body as a string or a stream. Reusing the same cookie container lets cookies set by one response
 * accompany later requests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace ZALNOZA.SOLVEREL.Inventory.Web
{
    public class WebNet
    {
        /// <summary>
        /// Holds the certificate and cookie container. Init replaces both, so calling it again
        /// starts with an empty cookie jar.
        /// </summary>
        private WebRequestHandler _wrHandler;

        /// <summary>
        /// Static, so it is shared by every WebNet object, and null until Init runs.
        /// </summary>
        private static HttpClient _httpClient;

        private static WebNet _instance;

        /// <summary>
        /// Created on first access, with later accesses returning the same object.
        /// </summary>
        public static WebNet Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WebNet();
                }

                return _instance;
            }
        }

        public WebNet()
        {
            // Global setting: POST bodies are sent immediately instead of waiting for a
            // 100-Continue reply.
            ServicePointManager.Expect100Continue = false;
        }

        public void Init(System.Security.Cryptography.X509Certificates.X509Certificate cert)
        {
            // Manual means only the certificates added below are offered to the server.
            _wrHandler = new WebRequestHandler()
            {
                ClientCertificateOptions = ClientCertificateOption.Manual,
                UseCookies = true,
                CookieContainer = new CookieContainer()
            };

            _wrHandler.ClientCertificates.Add(cert);

            _httpClient = new HttpClient(_wrHandler);
        }

        private bool ValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        public async Task<string> HttpsGetRequestString(string url)
        {
            Logger.Log("HttpsGetRequestString: {0}", url);

            if(!ValidUrl(url))
            {
                Logger.Log("Url Not Valid: {0}", url);
                return "URL Not Valid";
            }

            HttpRequestMessage msg = new HttpRequestMessage()
            {
                RequestUri = new Uri(url),
                Method = HttpMethod.Get
            };

            var result = await this.SendAsync(msg);
            return await result.Content.ReadAsStringAsync();
        }

        public async Task<Stream> HttpsGetRequestStream(string url)
        {
            if(!ValidUrl(url))
            {
                return null;
            }

            HttpRequestMessage msg = new HttpRequestMessage()
            {
                RequestUri = new Uri(url),
                Method = HttpMethod.Get,
            };

            var result = await this.SendAsync(msg);
            return await result.Content.ReadAsStreamAsync();
        }

        public async Task<string> HttpsPostRequestString(string url, HttpContent content, string header = null)
        {
            Logger.Log("HttpsPostRequestString: {0}", url);

            if (!ValidUrl(url))
            {
                Logger.Log("Url Not Valid: {0}", url);
                return "URL Not Valid";
            }

            HttpRequestMessage msg = new HttpRequestMessage()
            {
                RequestUri = new Uri(url),
                Method = HttpMethod.Post,
                Content = content
            };

            // The header value is sent as Accept, and a null or empty value adds no header.
            if (!string.IsNullOrEmpty(header))
            {
                msg.Headers.Add("Accept", header);
            }

            var result = await this.SendAsync(msg);
            return await result.Content.ReadAsStringAsync();
        }

        public async Task<Stream> HttpsPostRequestStream(string url, HttpContent content, string header = null)
        {
            if (!ValidUrl(url))
            {
                return null;
            }

            HttpRequestMessage msg = new HttpRequestMessage()
            {
                RequestUri = new Uri(url),
                Method = HttpMethod.Post,
                Content = content
            };

            // Here only null skips the header.
            if (header != null)
            {
                msg.Headers.Add("Accept", header);
            }

            var result = await this.SendAsync(msg);
            return await result.Content.ReadAsStreamAsync();
        }

        private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage msg)
        {
            // Depends on _httpClient having been built by Init.
            return await _httpClient.SendAsync(msg);
        }
    }
}
