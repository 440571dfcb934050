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
        private static readonly Lazy<HttpClientWrapper> _lazy = new Lazy<HttpClientWrapper>(() => new HttpClientWrapper(), LazyThreadSafetyMode.PublicationOnly);
        public static HttpClientWrapper Instance { get { return _lazy.Value; } }
        private HttpClientWrapper() { _client = new HttpClient(); }
        public async Task<HttpResponseMessage> GetAsync(Uri uri) => await _client.GetAsync(uri);
        public async Task<HttpResponseMessage> GetAsync(Uri uri, string accessToken)
        {
            SetBearerAuthorizationHeader(accessToken);
            return await _client.GetAsync(uri);
        }
        public async Task<HttpResponseMessage> PutAsync<T>(Uri uri, T payload, string accessToken)
        {
            SetBearerAuthorizationHeader(accessToken);
            return await PutAsJsonAsync(_client, uri, payload);
        }
        public async Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content, AuthenticationHeaderValue authenticationHeaderValue)
        {
            SetBasicAuthorizationHeader(authenticationHeaderValue);
            return await _client.PostAsync(uri, content);
        }
        public async Task<HttpResponseMessage> PostAsync<T>(Uri uri, T payload, string accessToken)
        {
            SetBearerAuthorizationHeader(accessToken);
            return await PostAsJsonAsync(_client, uri, payload);
        }
        private void SetBearerAuthorizationHeader(string parameter)
        {
            _client.DefaultRequestHeaders.Clear();
            _client.DefaultRequestHeaders.Add("Authorization", $"Bearer {parameter}");
        }
        private void SetBasicAuthorizationHeader(AuthenticationHeaderValue value)
        {
            _client.DefaultRequestHeaders.Clear();
            _client.DefaultRequestHeaders.Authorization = value;
        }
        private Task<HttpResponseMessage> PutAsJsonAsync<T>(HttpClient client, Uri uri, T obj)
        {
            var content = CreateHttpContentFromObject(obj);
            return client.PutAsync(uri, content);
        }
        private Task<HttpResponseMessage> PostAsJsonAsync<T>(HttpClient client, Uri uri, T obj)
        {
            var content = CreateHttpContentFromObject(obj);
            return client.PostAsync(uri, content);
        }
        private static HttpContent CreateHttpContentFromObject(object obj)
        {
            var json = JsonConvert.SerializeObject(obj);
            var content = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return content;
        }
    }
    public class MessageRequest { public string AppVersion { get; set; } }
    public interface IHttpClient
    {
        Task<HttpResponseMessage> GetAsync(Uri uri);
        Task<HttpResponseMessage> GetAsync(Uri uri, string accessToken);
        Task<HttpResponseMessage> PutAsync<T>(Uri uri, T payload, string accessToken);
        Task<HttpResponseMessage> PostAsync<T>(Uri uri, T payload, string accessToken);
        Task<HttpResponseMessage> PostAsync(Uri uri, HttpContent content, AuthenticationHeaderValue authenticationHeaderValue);
    }
}
