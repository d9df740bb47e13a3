using System.Threading.Tasks;

namespace Moonlit.WechatWork
{
    /// <summary>
    /// Token cache keyed by the client's token key (corp id and a hash of the secret); Get returns
    /// null when missing or expired.
    /// </summary>
    public interface IAccessTokenStore
    {
        Task<AccessToken> GetAccessTokenAsync(string corpid);

        Task SetAccessTokenAsync(string corpid, string accessToken, int expiresIn);
    }
}
