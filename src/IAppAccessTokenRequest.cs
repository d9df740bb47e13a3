/*
 * Marks requests whose access token WorkClient.Execute fills in before sending.
 */
namespace Moonlit.WechatWork
{
    public interface IAppAccessTokenRequest
    {
        string AccessToken { get; set; }
    }
}
