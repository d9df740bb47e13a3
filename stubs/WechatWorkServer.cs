// Stand-in for the WeChat Work server API: an in-process HttpMessageHandler that answers
// gettoken, department/simplelist and message/send in the server's JSON wire format. Plug it in
// as the primary handler of the library's HTTP clients; nothing leaves the process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace Moonlit.WechatWork.Stubs
{
    public class WechatWorkServer : HttpMessageHandler
    {
        public record SentMessage(string ToUser, string ToParty, string ToTag, int AgentId, string Content);

        private record Department(int Id, int ParentId, int Order);

        private readonly Dictionary<string, HashSet<string>> _secrets = new();
        private readonly Dictionary<string, DateTime> _tokenExpiries = new();
        private readonly List<Department> _departments = new();

        public List<SentMessage> Messages { get; } = new();

        public int TokensIssued { get; private set; }

        /// <summary>
        /// Adds an app's secret to the corp; a corp may hold several apps.
        /// </summary>
        public void AddCorp(string corpId, string secret)
        {
            _secrets.TryAdd(corpId, new HashSet<string>());
            _secrets[corpId].Add(secret);
        }

        /// <summary>
        /// Departments are shared by every corp this server holds.
        /// </summary>
        public void AddDepartment(int id, int parentId, int order)
        {
            _departments.Add(new Department(id, parentId, order));
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var query = HttpUtility.ParseQueryString(request.RequestUri.Query);
            object answer;
            switch (request.Method.Method + " " + request.RequestUri.AbsolutePath)
            {
                case "GET /cgi-bin/gettoken":
                    answer = GetToken(query["corpid"], query["corpsecret"]);
                    break;
                case "GET /cgi-bin/department/simplelist":
                    answer = CheckToken(query["access_token"]) ?? SimpleList(query["id"]);
                    break;
                case "POST /cgi-bin/message/send":
                    answer = CheckToken(query["access_token"]) ?? Send(JsonDocument.Parse(await request.Content.ReadAsStringAsync(cancellationToken)).RootElement);
                    break;
                // This stub answers any other method or path with a bare 404, whereas the real
                // service offers many more endpoints than these three.
                default:
                    return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StringContent(JsonSerializer.Serialize(answer), Encoding.UTF8, "application/json")
            };
        }

        private static object Error(int errcode, string errmsg)
        {
            return new { errcode, errmsg };
        }

        private object GetToken(string corpId, string secret)
        {
            if (corpId == null || !_secrets.TryGetValue(corpId, out var expected))
            {
                return Error(40013, "invalid corpid");
            }
            if (!expected.Contains(secret))
            {
                return Error(40001, "invalid corpsecret");
            }
            var token = Convert.ToHexString(Guid.NewGuid().ToByteArray());
            _tokenExpiries[token] = DateTime.UtcNow.AddSeconds(7200);
            TokensIssued++;
            return new { errcode = 0, errmsg = "ok", access_token = token, expires_in = 7200 };
        }

        private object CheckToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return Error(41001, "access_token missing");
            }
            if (!_tokenExpiries.TryGetValue(token, out var expiry))
            {
                return Error(40014, "invalid access_token");
            }
            return expiry <= DateTime.UtcNow ? Error(42001, "access_token expired") : null;
        }

        private object SimpleList(string id)
        {
            // This stub does not narrow the list by the calling app, unlike the real service,
            // which returns only departments in the app's visible range.
            var found = _departments;
            if (id != null)
            {
                found = _departments.Where(d => d.Id.ToString() == id).ToList();
                if (found.Count == 0)
                {
                    return Error(60123, "invalid party id");
                }
                // Adds each department whose parent is already in the list, so the list grows
                // down the tree while it is walked.
                for (var i = 0; i < found.Count; i++)
                {
                    found.AddRange(_departments.Where(d => d.ParentId == found[i].Id && d.Id != found[i].Id));
                }
            }
            return new
            {
                errcode = 0,
                errmsg = "ok",
                department_id = found.Select(d => new { id = d.Id, parentid = d.ParentId, order = d.Order })
            };
        }

        private object Send(JsonElement body)
        {
            string Text(JsonElement element, string name)
            {
                return element.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
            }

            var toUser = Text(body, "touser");
            var toParty = Text(body, "toparty");
            var toTag = Text(body, "totag");
            var content = body.TryGetProperty("text", out var text) ? Text(text, "content") : null;
            // This stub accepts only text. The real message/send also takes other types such as
            // image or markdown, and those get errcode 40008 here.
            if (Text(body, "msgtype") != "text")
            {
                return Error(40008, "invalid message type");
            }
            if (string.IsNullOrEmpty(content))
            {
                return Error(44004, "empty content");
            }
            if (string.IsNullOrEmpty(toUser) && string.IsNullOrEmpty(toParty) && string.IsNullOrEmpty(toTag))
            {
                return Error(40035, "no recipient");
            }
            // This stub records the message without checking that the recipients exist, unlike the
            // real service, which reports unknown users in invaliduser.
            Messages.Add(new SentMessage(toUser, toParty, toTag, body.GetProperty("agentid").GetInt32(), content));
            return new { errcode = 0, errmsg = "ok" };
        }
    }
}
