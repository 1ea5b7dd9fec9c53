/*
 * Sends GET and POST requests through one reused HttpClient and records the outcome in the Last*
 * properties instead of returning it. Headers and form variables build up in dictionaries across
 * requests until their Reset methods replace them. Setup must run for IgnoreCertWarnings to take
 * effect: it adds or removes a process-wide ServicePointManager callback, which the client's
 * handler consults. GetClient clears the previous response before each request, and any exception
 * ends with LastStatusCode -1. HasCompleted turns true in a finally block, so it can be polled.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Security.Cryptography;
using System.Net.Http.Headers;
using System.Net.Security;

namespace PelveRa.HTTP
{
    public class rcsHTTP 
    {
        /// <summary>
        /// A single static delegate, so the -= in Setup removes exactly the instance that += added.
        /// </summary>
        protected static readonly RemoteCertificateValidationCallback _acceptAllCertificates = (sender, cert, chain, sslPolicyErrors) => true;

        /// <summary>
        /// Records whether this instance has added the callback, so repeated Setup calls add it
        /// once and remove it only if it was added.
        /// </summary>
        protected bool _certValidationSetup = false;
        protected HttpClient _client;
        public string LastResponse { get; set; }
        public int LastStatusCode { get; set; }
        public string LastResponseHeaders { get; set; }
        /// <summary>
        /// Turned into a TimeSpan in GetClient; changing it makes the next request build a new
        /// client.
        /// </summary>
        public int TimeoutSeconds { get; set; } = 120;

        public bool IgnoreCertWarnings {get;set;}
        public CertificateHelper Certificate { get; set; } = new CertificateHelper();
        
        public string ContentType { get; set; }

        protected Dictionary<string, string> _headers = new Dictionary<string, string>();
       
        protected Dictionary<string, string> _formVariables = new Dictionary<string, string>();

        /// <summary>
        /// Set false by ClearResponse at the start of a request and true when it ends, even after
        /// an exception.
        /// </summary>
        public bool HasCompleted { get; set; } = false;

        public void Setup()
        {
            if(IgnoreCertWarnings)
            {
                if(!_certValidationSetup)
                {
                    // ServicePointManager is process-wide, so this acceptance reaches every
                    // handler in the process that consults it, not just this instance.
                    ServicePointManager.ServerCertificateValidationCallback += _acceptAllCertificates;
                    _certValidationSetup = true;
                    return;
                }
            }
            else
            {
                if (_certValidationSetup)
                {
                    ServicePointManager.ServerCertificateValidationCallback -= _acceptAllCertificates;
                    _certValidationSetup = false;
                }
            }
        }

        public void ResetHeader()
        {
            _headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// A repeated name replaces the earlier value. The dictionary compares names
        /// case-sensitively, so "Accept" and "accept" stay as two entries and both are sent.
        /// </summary>
        public void AddHeader(string name, string value)
        {
            if(_headers.ContainsKey(name))
            {
                _headers[name] = value;
                return;
            }

            _headers.Add(name, value);
        }

        public void ResetFormVariables()
        {
            _formVariables = new Dictionary<string, string>();
        }

        /// <summary>
        /// Any form variable makes Post send these pairs and ignore its message argument.
        /// </summary>
        public void AddFormVariable(string name, string value)
        {
            if (_formVariables.ContainsKey(name))
            {
                _formVariables[name] = value;
                return;
            }

            _formVariables.Add(name, value);
        }

        public async Task Get(string url)
        {
            try
            {
                var client = GetClient();

                // The Uri is built inside the try block, so a malformed URL is recorded as status
                // -1 rather than thrown to the caller.
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, new Uri(url)))
                {
                    AttachHeader(request);                    

                    HttpResponseMessage result = await client.SendAsync(request).ConfigureAwait(false);
                    await ParseResult(result).ConfigureAwait(false);
                }

            }
            catch (Exception ex)
            {
                LastStatusCode = -1;
                LastResponse = $"Unexpected exception: {ex.Message}";
            }

            finally
            { HasCompleted = true; }
        }

        public async Task Post(string url, string message)
        {
            try
            {
                var client = GetClient();
                using(HttpContent content = GetContent(message))
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, new Uri(url)) { Content = content })
                {
                    AttachHeader(request);
                    HttpResponseMessage result = await client.SendAsync(request).ConfigureAwait(false);                    
                    await ParseResult(result).ConfigureAwait(false);   
                }                
            }
            catch (Exception ex)
            {
                LastStatusCode = -1;
                LastResponse = $"Unexpected exception: {ex.Message}";
            }

            finally
            { HasCompleted = true; }
        }

        /// <summary>
        /// Precedence: with form variables {"a":"1"} the body is "a=1", form-encoded; otherwise
        /// message becomes the body, using ContentType only when it is non-blank. Content headers
        /// cannot hold request-only names such as Authorization; TryAddWithoutValidation returns
        /// false for them, and AttachHeader(request) adds them later.
        /// </summary>
        protected HttpContent GetContent(string message)
        {
            HttpContent content = null;
            if (_formVariables.Count > 0)
            {
                content = new FormUrlEncodedContent(_formVariables);
            }
            else if (string.IsNullOrWhiteSpace(ContentType))
            {
                content = new StringContent(message);
            }
            else
            {
                content = new StringContent(message, Encoding.UTF8, ContentType);
            }

            AttachHeader(content);
            return content;
        }
       

        protected void AttachHeader(HttpClient client)
        {
            if (client == null) { return; }
            foreach(var header in _headers)
            {
                client.DefaultRequestHeaders.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        protected void AttachHeader(HttpContent content)
        {
            if (content == null) { return; }
            foreach (var header in _headers)
            {
                content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        /// <summary>
        /// In Post the content is built first, so this loop sends on the request only the names the
        /// content did not take.
        /// </summary>
        protected void AttachHeader(HttpRequestMessage request)
        {
            if (request == null ) { return; }
            foreach (var header in _headers)
            {
                // A header that the request's content already carries is not sent twice.
                if (request.Content != null && request.Content.Headers.TryGetValues(header.Key, out _)) { continue; }
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
        }

        /// <summary>
        /// Clears the previous response, so the Last* values describe only this request. With no
        /// ServicePointManager callback registered, the handler accepts a certificate only when
        /// there are no SslPolicyErrors. Example: TimeoutSeconds 120 gives 00:02:00; changing it to
        /// 30 makes a new client.
        /// </summary>
        protected HttpClient GetClient()
        {
            ClearResponse();
            var timeout = new TimeSpan(0 , 0, TimeoutSeconds);
            // HttpClient takes a timeout only before its first request: a changed one needs a new client.
            if (_client == null || _client.Timeout != timeout)
            {                
                // Hands Setup's ServicePointManager callback to the handler too: Mono's HttpClient
                // does not consult ServicePointManager when it validates a server certificate.
                _client = new HttpClient(new HttpClientHandler
                {
                    ServerCertificateCustomValidationCallback = (request, cert, chain, errors) =>
                        ServicePointManager.ServerCertificateValidationCallback?.Invoke(request, cert, chain, errors) ?? errors == SslPolicyErrors.None
                });
                _client.Timeout = timeout;
            }

            return _client;
        }

        /// <summary>
        /// Response headers come first and content headers follow, both in the key=values format of
        /// GetHeaderAsString.
        /// </summary>
        protected async Task ParseResult(HttpResponseMessage result)
        {
            if (result == null) { return; }
            
            LastStatusCode = (int)result.StatusCode;
            var content = await result.Content.ReadAsStringAsync().ConfigureAwait(false);
            LastResponse = content;
            LastResponseHeaders = GetHeaderAsString(result.Headers) + GetHeaderAsString(result.Content?.Headers);
        }

        /// <summary>
        /// Each header becomes one line, with every value followed by a semicolon: Cache-Control
        /// with no-cache and no-store gives "Cache-Control=no-cache;no-store;". Null headers give
        /// an empty string.
        /// </summary>
        protected static string GetHeaderAsString(HttpHeaders headers)
        {
            var sb = new StringBuilder();

            if (headers != null)
            {
                foreach (KeyValuePair<string, IEnumerable<string>> header in headers)
                {
                    var headerVals = new StringBuilder();

                    foreach (string headerValue in header.Value)
                    {
                        headerVals.Append(headerValue + ";");
                    }

                    sb.Append(header.Key + "=" + headerVals + Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Also called by GetClient, so callers need not clear the response before a request.
        /// </summary>
        public void ClearResponse()
        {
            HasCompleted = false;
            LastResponse = "";
            LastStatusCode = 0;
            LastResponseHeaders = "";
        }
        

    }
}
