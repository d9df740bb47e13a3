/*
 * Lets the configure callback swap in a custom token store type.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;

namespace Moonlit.WechatWork.Utility
{
    public static class MpBuilderExtensions
    {
        public static IWorkBuilder AddAccessTokenStore<T>(this IWorkBuilder workBuilder) where T : class, IAccessTokenStore
        {
            // Replace removes the first IAccessTokenStore registration, if any, and adds T as
            // scoped, so the later default TryAddScoped does nothing.
            workBuilder.Services.Replace(ServiceDescriptor.Scoped<IAccessTokenStore, T>());
            return workBuilder;
        }
    }
}
