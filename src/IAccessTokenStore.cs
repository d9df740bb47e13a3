using System.Threading.Tasks;

namespace Moonlit.WechatWork
{
    /// <summary>
    /// Token cache keyed by corp id; Get returns null when missing or expired.
    /// </summary>
    public interface IAccessTokenStore
    {
        Task<AccessToken> GetAccessTokenAsync(string corpid);

        Task SetAccessTokenAsync(string corpid, string accessToken, int expiresIn);
    }
}
