/*
 * Holds a token string and its remaining lifetime in seconds. IsExpired is true only at zero or
 * below, so any safety margin must already be subtracted from ExpireIn.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Moonlit.WechatWork
{
    [System.Diagnostics.DebuggerStepThrough]
    public class AccessToken
    {
        public string Token { get; set; }
        public int ExpireIn { get; set; }

        /// <summary>
        /// 检查 AccessToken 是否已经过期；距离过期剩余时间低于 10 分钟时，即视为过期;
        /// 之所以会设置为 10 分钟的时间间隔，是为了防止发送请求时还来不及发送请求就发生过期导致发送的请求被服务器拒绝；
        /// </summary>
        /// <returns></returns>
        public bool IsExpired()
        {
            return ExpireIn <= 0;
        }
    }
}
