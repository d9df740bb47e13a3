/*
 * Gives the body WorkClient.Execute attaches to each request not sent as GET.
 */
using System.Net.Http;

namespace Moonlit.WechatWork
{
    public interface IDataRequest
    {
        HttpContent GetHttpContent();
    }
}
