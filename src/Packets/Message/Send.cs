/*
 * Builds the JSON POST that sends an app message to users, departments or tags, and reads the
 * reply's error fields. Recipient lists are kept as one "|"-joined string: callers see them as
 * lists, and the JSON gets that string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Moonlit.WechatWork.Packets.Message
{
    public class MessageSendRequest : HttpJsonPostRequest<MessageSendResponse>, IAppAccessTokenRequest
    {
        public const string MSG_TYPE_TEXT = "text";

        public override string GetUri()
        {
            return $"/cgi-bin/message/send?access_token={((IAppAccessTokenRequest)this).AccessToken}";
        }

        private string _touser;

        [JsonIgnore]
        public IList<string> ToUsers
        {
            // Splits the stored string back and drops empty entries: setting ["a","","b"] stores
            // "a||b" and reads back as ["a","b"].
            get => _touser.Split(["|"],StringSplitOptions.RemoveEmptyEntries);
            set => _touser = string.Join("|", value);
        }

        [JsonPropertyName("touser")]
        public string Touser => _touser;

        private string _toparty;

        [JsonIgnore]
        public IList<string> ToPartys
        {
            get => _toparty.Split(["|"], StringSplitOptions.RemoveEmptyEntries);
            set => _toparty = string.Join("|", value);
        }

        [JsonPropertyName("toparty")]
        public string Toparty => _toparty;

        [JsonPropertyName("totag")]
        public string Totag {  get; set; }

        [JsonPropertyName("msgtype")]
        public string Msgtype { get; set; }

        [JsonPropertyName("agentid")]
        public int Agentid { get; set; }

        [JsonPropertyName("text")]
        public TextContent Text { get; set; }

        [JsonPropertyName("safe")]
        public int Safe { get; set; }

        [JsonPropertyName("enable_id_trans")]
        public int EnableIdTrans {  get; set; }

        [JsonPropertyName("enable_duplicate_check")]
        public int EnableDuplicateCheck {  get; set; }

        [JsonPropertyName("duplicate_check_interval")]
        public int DuplicateCheckInterval { get; set; }

        /// <summary>
        /// Explicit, so the JSON body leaves it out and the token travels only in the query string
        /// built by GetUri.
        /// </summary>
        string IAppAccessTokenRequest.AccessToken { get; set; }

        public class TextContent
        {
            [JsonPropertyName("content")]
            public string Content { get; set; }
        }
    }

    public class MessageSendResponse : ResponseBase
    {
        /// <summary>
        /// An errcode of null or 0 passes; any other value throws with errmsg.
        /// </summary>
        public void Validate()
        {
            if (ErrorCode != null && ErrorCode != 0)
            {
                throw new MoonlitValidationException(ErrorMessage);
            }
        }
    }
}
