/*
 * Sends authorized HTTP requests through one shared HttpClient, held by a lazily built singleton.
 * Each public method builds a new HttpRequestMessage and attaches an Authorization header. For
 * typed payloads it also serializes the object to UTF-8 JSON before sending. Responses come back
 * unread, so callers handle status codes, and IHttpClient lets callers such as LatestMessage take
 * another implementation.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Logging;

namespace CynoLia.Client
{
    public sealed class HttpClientWrapper : IHttpClient
    {
        private readonly HttpClient _client;
        /// <summary>
        /// PublicationOnly lets racing threads each run the factory, but only the first finished
        /// instance is published, and every caller of Instance gets that one.
        /// </summary>
        private static readonly Lazy<HttpClientWrapper> _lazy = new Lazy<HttpClientWrapper>(() => new HttpClientWrapper(), LazyThreadSafetyMode.PublicationOnly);
        public static HttpClientWrapper Instance { get { return _lazy.Value; } }
        /// <summary>
        /// Private, so instances come only through Instance; the one HttpClient it creates is
        /// reused for every request.
        /// </summary>
        private HttpClientWrapper() { _client = new HttpClient(); }
        /// <summary>
        /// Sends with no Authorization header.
        /// </summary>
        public async Task<HttpResponseMessage> GetAsync(Uri uri) => await _client.GetAsync(uri);
        public async Task<HttpResponseMessage> GetAsync(Uri uri, string accessToken)
        {
            // A new request message per call keeps the token on this request only, leaving the
            // shared client's default headers untouched.
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            SetBearerAuthorizationHeader(request, accessToken);
            return await _client.SendAsync(request);
        }
        public async Task<HttpResponseMessage> PutAsync<T>(Uri uri, T payload, string accessToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Put, uri);
            SetBearerAuthorizationHeader(request, accessToken);
            return await PutAsJsonAsync(_client, request, payload);
        }
        public async Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content, AuthenticationHeaderValue authenticationHeaderValue)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri) { Content = content };
            SetBasicAuthorizationHeader(request, authenticationHeaderValue);
            return await _client.SendAsync(request);
        }
        public async Task<HttpResponseMessage> PostAsync<T>(Uri uri, T payload, string accessToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, uri);
            SetBearerAuthorizationHeader(request, accessToken);
            return await PostAsJsonAsync(_client, request, payload);
        }
        private void SetBearerAuthorizationHeader(HttpRequestMessage request, string accessToken)
        {
            // Written as raw text, so a null or empty token still sends the header as "Bearer "
            // with nothing after it.
            request.Headers.Add("Authorization", $"Bearer {accessToken}");
        }
        private void SetBasicAuthorizationHeader(HttpRequestMessage request, AuthenticationHeaderValue value)
        {
            // The caller's value is used as given, including its scheme.
            request.Headers.Authorization = value;
        }
        /// <summary>
        /// The HTTP verb comes from the request; only the body is filled in here.
        /// </summary>
        private Task<HttpResponseMessage> PutAsJsonAsync<T>(HttpClient client, HttpRequestMessage request, T obj)
        {
            request.Content = CreateHttpContentFromObject(obj);
            return client.SendAsync(request);
        }
        /// <summary>
        /// Same body handling as PutAsJsonAsync; the POST verb was set when the request was built.
        /// </summary>
        private Task<HttpResponseMessage> PostAsJsonAsync<T>(HttpClient client, HttpRequestMessage request, T obj)
        {
            request.Content = CreateHttpContentFromObject(obj);
            return client.SendAsync(request);
        }
        private static HttpContent CreateHttpContentFromObject(object obj)
        {
            // For example, a MessageRequest with AppVersion "1.2" becomes {"AppVersion":"1.2"} and
            // is sent as UTF-8 bytes.
            var json = JsonConvert.SerializeObject(obj);
            var content = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
            // The content type carries no charset parameter.
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return content;
        }
    }
    /// <summary>
    /// Body of the latest-message POST; only the app version is sent.
    /// </summary>
    public class MessageRequest { public string AppVersion { get; set; } }
    /// <summary>
    /// LatestMessage takes this in its constructor, so HttpClientWrapper can be replaced.
    /// </summary>
    public interface IHttpClient
    {
        Task<HttpResponseMessage> GetAsync(Uri uri);
        Task<HttpResponseMessage> GetAsync(Uri uri, string accessToken);
        Task<HttpResponseMessage> PutAsync<T>(Uri uri, T payload, string accessToken);
        Task<HttpResponseMessage> PostAsync<T>(Uri uri, T payload, string accessToken);
        Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content, AuthenticationHeaderValue authenticationHeaderValue);
    }
}
