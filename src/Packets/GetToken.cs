/*
 * Requests a token by putting the corp id and secret in the query, and reads back the token and
 * its lifetime in seconds. Validate throws with errmsg on any nonzero errcode.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Moonlit.WechatWork.Packets
{
    public class GetTokenRequest : HttpGetRequest<GetTokenResponse>, IAppIdSecretRequest
    {
        public string CorpSecret { get; set; }

        public string Corpid { get; set; }

        public override string GetUri()
        {
            // Both values are set by WorkClient.Execute through IAppIdSecretRequest, overwriting
            // anything set beforehand.
            return $"/cgi-bin/gettoken?corpid={Corpid}&corpsecret={CorpSecret}";
        }
    }

    public class GetTokenResponse : ResponseBase
    {
        [JsonPropertyName("access_token")]
        public string Token { get; set; }

        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; set; }

        public void Validate()
        {
            if( ErrorCode != null && ErrorCode != 0)
            {
                throw new MoonlitValidationException(ErrorMessage);
            }
        }
    }
}
