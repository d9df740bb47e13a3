/*
 * Registers the named HttpClient with its logging handler, then the token store and client
 * factory. Configure runs first, so its registrations win.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using System;

namespace Moonlit.WechatWork.Utility
{
    public static class DependencyInjectionUtility
    {
        public static IServiceCollection AddWechatWork(this IServiceCollection services, Action<IWorkBuilder> configure = null)
        {
            services.AddTransient<LoggingHandler>();
            services.AddHttpClient(Constants.HttpClientName)
                .AddHttpMessageHandler<LoggingHandler>();

            var workBuilder = new WorkBuilder()
            {
                Services = services
            };
            if (configure != null)
            {
                configure(workBuilder);
            }

            services.AddHttpClient();

            // TryAdd skips a store already registered by configure; scoped gives each DI scope its
            // own store and its own in-memory cache.
            services.TryAddScoped<IAccessTokenStore, MemoryAccessTokenStore>();
            services.TryAddScoped<IWorkClientFactory, WorkClientFactory>();

            return services;
        }
    }
}
