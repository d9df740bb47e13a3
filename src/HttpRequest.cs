/*
 * Defines the request and response shapes the client sends, plus a logging handler for its
 * HttpClient. Each request supplies its method, its path and query, and how to parse the reply
 * bytes into T. POST requests also turn themselves into a JSON body. LoggingHandler runs in the
 * named client's pipeline and logs each request and response around the actual send.
 */
using Microsoft.Extensions.Logging;
using Moonlit.Utility;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Moonlit.WechatWork
{
    public abstract class HttpRequest<T>
    {
        public abstract string GetUri();

        public abstract HttpMethod GetHttpMethod();

        public virtual T Parse(byte[] bytes)
        {
#pragma warning disable CS8603 // 可能返回 null 引用。
            // Decodes the bytes as UTF-8 and deserializes with default options, so a JSON field
            // binds only through its exact property name or its JsonPropertyName.
            return JsonSerializer.Deserialize<T>(ByteArrayHelper.ToString(bytes, Encoding.UTF8));
#pragma warning restore CS8603 // 可能返回 null 引用。
        }
    }

    public abstract class HttpJsonPostRequest<T> : HttpRequest<T>, IDataRequest
    {
        public override HttpMethod GetHttpMethod()
        {
            return HttpMethod.Post;
        }

        public HttpContent GetHttpContent()
        {
            // Serializing as object uses the runtime type, so every public property of the derived
            // request goes into the body, while explicitly implemented interface members stay out.
            return JsonContent.Create<object>(this);
        }
    }

    public abstract class HttpGetRequest<T> : HttpRequest<T>
    {
        public override HttpMethod GetHttpMethod()
        {
            return HttpMethod.Get;
        }
    }

    public class LoggingHandler : DelegatingHandler
    {
        private readonly ILogger _logger;

        public LoggingHandler(ILogger<LoggingHandler> logger) : base()
        {
            _logger = logger;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only the scheme, host and path are logged; the query string, which carries
            // access_token or corpsecret, is dropped.
            _logger.LogInformation("发送请求: {Method} {Uri}", request.Method, request.RequestUri?.GetLeftPart(UriPartial.Path));
            if (request.Content != null)
            {
                var requestBody = await request.Content.ReadAsStringAsync();
                _logger.LogInformation("请求体: {RequestBody}", requestBody);
            }

            var response = await base.SendAsync(request, cancellationToken);

            _logger.LogInformation("接收到响应: {StatusCode}", response.StatusCode);
            if (response.Content != null)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                // Masks token values before logging, e.g. "access_token":"abc" becomes
                // "access_token":"***".
                responseBody = Regex.Replace(responseBody, "\"access_token\"\\s*:\\s*\"[^\"]*\"", "\"access_token\":\"***\"");
                _logger.LogInformation("响应体: {ResponseBody}", responseBody);
            }

            return response;
        }
    }

    public class ResponseBase
    {
        [JsonPropertyName("errmsg")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Nullable, so a reply without errcode reads as null; each Validate treats that like 0.
        /// </summary>
        [JsonPropertyName("errcode")]
        public int? ErrorCode { get; set; }
    }
}
