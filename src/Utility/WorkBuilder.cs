/*
 * Exposes the service collection to the configure callback of AddWechatWork.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Moonlit.WechatWork.Utility
{
    public interface IWorkBuilder
    {
        IServiceCollection Services { get; }
    }

    internal class WorkBuilder : IWorkBuilder
    {
        public IServiceCollection Services { get; set; }
    }
}
