/*
 * A JSON client for the server's REST API (HttpClient with Newtonsoft.Json). Relative URLs are
 * resolved against the base URL given to the constructor; absolute URLs are used as they are.
 * When a call is authorized and Token is set, the request carries "Authorization: Bearer Token".
 * GET parameter objects become the query string: each public property is one name=value pair,
 * null values are left out, lists repeat the name for each item, enums go by name and dates in ISO
 * form. A failed status whose body is an ApiResult is still read into T (the server answers
 * errors so, and the caller checks them); any other failed status throws HttpRestException. With
 * traceEnabled, each request and its status are written to the log.
 */
namespace Garveno.Client
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class RestClient
    {
        private readonly HttpClient client;

        public RestClient(string baseUrl)
        {
            this.BaseUrl = baseUrl;
            this.client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };
        }

        public string BaseUrl { get; }

        /// <summary>
        /// The session token sent with authorized calls.
        /// </summary>
        public string Token { get; set; }

        public static string AppendParamsToUrl(string url, string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return url;
            }
            query = query.TrimStart('?', '&');
            if (url == null || !url.Contains("?"))
            {
                return url + "?" + query;
            }
            return url.EndsWith("?") || url.EndsWith("&") ? url + query : url + "&" + query;
        }

        public Task<T> GetAsync<T>(string url, bool authorized = true, bool traceEnabled = false)
        {
            return this.SendAsync<T>(HttpMethod.Get, url, null, authorized, traceEnabled, CancellationToken.None);
        }

        public Task<T> GetAsync<T>(string url, object parameters, bool authorized = true, bool traceEnabled = false)
        {
            return this.SendAsync<T>(HttpMethod.Get, AppendParamsToUrl(url, ToQueryString(parameters)), null, authorized, traceEnabled, CancellationToken.None);
        }

        public Task<T> GetAsync<T>(string url, CancellationToken cancellationToken, bool authorized = true, bool traceEnabled = false)
        {
            return this.SendAsync<T>(HttpMethod.Get, url, null, authorized, traceEnabled, cancellationToken);
        }

        public Task<T> PostAsync<T>(string url, object data, bool authorized = true, bool traceEnabled = false)
        {
            return this.SendAsync<T>(HttpMethod.Post, url, data, authorized, traceEnabled, CancellationToken.None);
        }

        public Task<T> PostAsync<T>(string url, object data, CancellationToken cancellationToken, bool authorized = true, bool traceEnabled = false)
        {
            return this.SendAsync<T>(HttpMethod.Post, url, data, authorized, traceEnabled, cancellationToken);
        }

        public Task<string> GetStringAsync(string url, bool authorized = true)
        {
            return this.GetStringAsync(url, CancellationToken.None, authorized);
        }

        /// <summary>
        /// Answers the body as text; a JSON string or null body is unwrapped to its value.
        /// </summary>
        public async Task<string> GetStringAsync(string url, CancellationToken cancellationToken, bool authorized = true)
        {
            using (var response = await this.SendRawAsync(HttpMethod.Get, url, null, authorized, false, HttpCompletionOption.ResponseContentRead, cancellationToken))
            {
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpRestException(url, "GET", response.StatusCode, body);
                }
                if (response.Content.Headers.ContentType?.MediaType?.Contains("json") == true
                    && JToken.Parse(body) is JValue value && (value.Type == JTokenType.String || value.Type == JTokenType.Null))
                {
                    return (string)value.Value;
                }
                return body;
            }
        }

        /// <summary>
        /// Answers the response body as a stream to read and dispose, or null when the server does
        /// not give it (a failed status).
        /// </summary>
        public async Task<HttpResponseStream> GetStreamAsync(string url, bool authorized = true)
        {
            var response = await this.SendRawAsync(HttpMethod.Get, url, null, authorized, false, HttpCompletionOption.ResponseHeadersRead, CancellationToken.None);
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                return null;
            }
            return new HttpResponseStream
            {
                Stream = await response.Content.ReadAsStreamAsync(),
                FileName = response.Content.Headers.ContentDisposition?.FileName?.Trim('"'),
                Size = response.Content.Headers.ContentLength ?? -1,
            };
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string url, object data, bool authorized, bool traceEnabled, CancellationToken cancellationToken)
        {
            using (var response = await this.SendRawAsync(method, url, data, authorized, traceEnabled, HttpCompletionOption.ResponseContentRead, cancellationToken))
            {
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode && !IsApiResult(response, body))
                {
                    throw new HttpRestException(url, method.Method, response.StatusCode,
                        string.IsNullOrWhiteSpace(body) ? response.ReasonPhrase : body);
                }
                return string.IsNullOrWhiteSpace(body) ? default : JsonConvert.DeserializeObject<T>(body);
            }
        }

        private static bool IsApiResult(HttpResponseMessage response, string body)
        {
            try
            {
                return response.Content.Headers.ContentType?.MediaType?.Contains("json") == true
                    && JToken.Parse(body) is JObject result
                    && result.Properties().Any(p => string.Equals(p.Name, nameof(Models.ApiResult.IsSuccess), StringComparison.OrdinalIgnoreCase));
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private async Task<HttpResponseMessage> SendRawAsync(HttpMethod method, string url, object data, bool authorized, bool traceEnabled,
            HttpCompletionOption completionOption, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(method, this.ResolveUrl(url));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (authorized && !string.IsNullOrEmpty(this.Token))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.Token);
            }
            if (data != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            }
            else if (method == HttpMethod.Post)
            {
                request.Content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
            }
            if (traceEnabled)
            {
                Log.Default.Information($"{method.Method} {request.RequestUri}");
            }
            var response = await this.client.SendAsync(request, completionOption, cancellationToken);
            if (traceEnabled)
            {
                Log.Default.Information($"{method.Method} {request.RequestUri} > {(int)response.StatusCode} {response.StatusCode}");
            }
            return response;
        }

        private Uri ResolveUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
            {
                return absolute;
            }
            string baseUrl = this.BaseUrl ?? string.Empty;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            return new Uri(new Uri(baseUrl), url);
        }

        private static string ToQueryString(object parameters)
        {
            if (parameters == null)
            {
                return null;
            }
            var pairs = new List<string>();
            foreach (var property in parameters.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(parameters);
                var values = value is IEnumerable list && !(value is string) ? list.Cast<object>() : new[] { value };
                foreach (var item in values.Where(v => v != null))
                {
                    pairs.Add(Uri.EscapeDataString(property.Name) + "=" + Uri.EscapeDataString(FormatValue(item)));
                }
            }
            return string.Join("&", pairs);
        }

        private static string FormatValue(object value)
        {
            switch (value)
            {
                case bool b: return b ? "true" : "false";
                case DateTime dt: return dt.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                case Enum e: return e.ToString();
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
