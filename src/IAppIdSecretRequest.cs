/*
 * Marks requests into which WorkClient.Execute writes its corp id and secret.
 */
namespace Moonlit.WechatWork
{
    public interface IAppIdSecretRequest
    {
        string Corpid { get; set; }
        string CorpSecret { get; set; }
    }
}
