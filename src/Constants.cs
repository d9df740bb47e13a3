/*
 * Holds the name of the HttpClient that carries the logging handler.
 */
using Moonlit.WechatWork.Utility;

namespace Moonlit.WechatWork
{
    public class Constants
    {
        internal const string HttpClientName = "wechat-work";
    }
}
