/*
 * Builds the GET request for a department's ID list and maps the reply into id, parent id and
 * order entries. Validate turns a nonzero errcode into an exception.
 */
using Moonlit.Utility;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Moonlit.WechatWork.Packets.Department
{
    public class DepartmentSimpleListRequest : HttpGetRequest<DepartmentSimpleListResponse>, IAppAccessTokenRequest
    {
        public override string GetUri()
        {
            string result = $"/cgi-bin/department/simplelist?access_token={((IAppAccessTokenRequest)this).AccessToken}";
            // Id is appended only when set and nonzero: Id 5 adds "&id=5" after the token, while
            // null or 0 leaves the parameter out.
            if (Id != null && Id != 0)
            {
                result += $"&id={Id}";
            }
            return result;
        }

        public long? Id { get; set; }

        /// <summary>
        /// Explicit, so it stays off the public surface; WorkClient.Execute sets it through the
        /// interface before GetUri is called.
        /// </summary>
        string IAppAccessTokenRequest.AccessToken { get; set; }
    }

    public class DepartmentSimpleListResponse : ResponseBase
    {
        [JsonPropertyName("department_id")]
        public List<DepartmentIdClass> DepartmentId { get; set; }

        public void Validate()
        {
            if (ErrorCode != null && ErrorCode != 0)
            {
                throw new MoonlitValidationException(ErrorMessage);
            }
        }

        /// <summary>
        /// Each property names its JSON field, as the server writes them in lower case.
        /// </summary>
        public class DepartmentIdClass
        {
            [JsonPropertyName("id")]
            public int Id { get; set; }
            [JsonPropertyName("parentid")]
            public int ParentId { get; set; }
            [JsonPropertyName("order")]
            public int Order { get; set; }
        }
    }
}
