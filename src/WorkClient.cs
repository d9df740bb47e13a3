/*
 * Sends requests to the WeChat Work API for one corp id and secret. Execute fills in credentials
 * or an access token, depending on which interfaces the request implements. It then builds the
 * full URL, attaches a body for non-GET requests, sends through the named HttpClient and parses
 * the reply. Tokens come from the shared store or, on a miss, from a token request run through
 * Execute itself.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Http;

namespace Moonlit.WechatWork
{
    /// <summary>
    /// One client per corp id and secret; tokens are shared through the store keyed by corp id and
    /// a hash of the secret, as each app of a corp has its own secret and token.
    /// </summary>
    public class WorkClient
    {
        private string _corpId;
        private readonly string _secret;
        private readonly string _tokenKey;
        private readonly IAccessTokenStore _accessTokenStore;
        private readonly ILogger _logger;
        private readonly IHttpClientFactory _httpClientFactory;

        public string CorpId => _corpId;

        public async Task<T> Execute<T>(HttpRequest<T> request) where T : new()
        {
            // 如果请求对象中包含凭证，则将其设置上去
            if (request is IAppIdSecretRequest appIdSecretRequest)
            {
                appIdSecretRequest.Corpid = _corpId;
                appIdSecretRequest.CorpSecret = _secret;
            }

            if (request is IAppAccessTokenRequest appAccessTokenRequest)
            {
                var token = await _accessTokenStore.GetAccessTokenAsync(_tokenKey);
                // A token is fetched again when the store misses or reports no seconds left.
                if (token == null || token.ExpireIn <= 0)
                {
                    token = await GetAccessToken();
                }

                appAccessTokenRequest.AccessToken = token.Token;
            }

            // GetUri returns only the path and query; the host is fixed here.
            var httpRequest = new HttpRequestMessage(request.GetHttpMethod(), "https://qyapi.weixin.qq.com" + request.GetUri());
            if (httpRequest.Method != HttpMethod.Get)
            {
                if (request is IDataRequest dataRequest)
                {
                    httpRequest.Content = dataRequest.GetHttpContent();
                }
                else
                {
                    throw new MoonlitFaultException("企业微信中HttpMethod不为Get的请求必须实现 IDataRequest 接口");
                }
            }

            var client = _httpClientFactory.CreateClient(Constants.HttpClientName);
            var httpResponse = await client.SendAsync(httpRequest);
            var resBytes = await httpResponse.Content.ReadAsByteArrayAsync();
            return request.Parse(resBytes);
        }

        private async Task<AccessToken> GetAccessToken()
        {
            // GetTokenRequest does not implement IAppAccessTokenRequest, so running it through
            // Execute cannot recurse into another token fetch.
            var tokenReq = new Packets.GetTokenRequest() { Corpid = _corpId, CorpSecret = _secret };
            var tokenRes = await Execute(tokenReq);
            // For example, expires_in 7200 is stored as 6600, so the store reports expiry ten
            // minutes before the server does.
            await _accessTokenStore.SetAccessTokenAsync(_tokenKey, tokenRes.Token, tokenRes.ExpiresIn - 600);  // 增加10分钟的容错时间，以防获取AccessToken和请求发送的时间差导致的麻烦
            return new AccessToken() { Token = tokenRes.Token, ExpireIn = tokenRes.ExpiresIn };
        }

        internal WorkClient(string corpId,string secret, IAccessTokenStore accessTokenStore, ILogger logger, IHttpClientFactory httpClientFactory)
        {
            _corpId = corpId;
            _secret = secret;
            // The key is the corp id, a colon and the SHA-256 hex of the secret. Apps of one corp
            // therefore keep separate tokens without the secret itself becoming a key, and a null
            // secret hashes like an empty one.
            _tokenKey = corpId + ":" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(secret ?? "")));
            _accessTokenStore = accessTokenStore;
            _logger = logger;
            _httpClientFactory = httpClientFactory;
        }
    }
}
