/*
 * Creates WorkClient instances that share the factory's token store, HTTP client factory and
 * logger.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;
using System.Net.Http;

namespace Moonlit.WechatWork
{
    public interface IWorkClientFactory
    {
        WorkClient CreateWorkClient(string appId,string appSecret);
    }

    public class WorkClientFactory : IWorkClientFactory
    {
        private readonly ILogger<WorkClient> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly IAccessTokenStore _accessTokenStore;

        public WorkClientFactory(ILogger<WorkClient> logger, IHttpClientFactory httpClientFactory, IAccessTokenStore accessTokenStore)
        {
            _logger = logger;
            _httpClientFactory = httpClientFactory;
            _accessTokenStore = accessTokenStore;
        }

        public WorkClient CreateWorkClient(string appId,string secret)
        {
            // appId is passed on as the corp id. Each call makes a new client, but clients with
            // the same id and secret get the same token key and so share cached tokens within one
            // store.
            return new WorkClient(appId, secret, _accessTokenStore , _logger, _httpClientFactory);
        }
    }
}
