using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.WechatWork.Packets;
using Moonlit.WechatWork.Packets.Department;
using Moonlit.WechatWork.Packets.Message;
using Moonlit.WechatWork.Stubs;
using Moonlit.WechatWork.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Moonlit.WechatWork.Tests
{
    /// <summary>
    /// Each job runs through AddWechatWork with the stand-in server as the primary handler.
    /// </summary>
    public sealed class JobTests : IDisposable
    {
        private const string CorpId = "ww-corp";
        private const string Secret = "corp-secret";

        /// <summary>
        /// The tests read this same instance to see what the library did: its issued-token count,
        /// its stored messages and its departments.
        /// </summary>
        private readonly WechatWorkServer _server = new();
        private readonly CapturingLoggerProvider _log = new();
        private ServiceProvider _provider;
        private IServiceScope _scope;

        /// <summary>
        /// Call this once per test. Each call replaces _provider and _scope, and Dispose releases
        /// only the last pair. The server always knows Secret, so passing another secret yields a
        /// client whose token request fails.
        /// </summary>
        private WorkClient CreateClient(string secret = Secret, Action<IWorkBuilder> configure = null)
        {
            _server.AddCorp(CorpId, Secret);
            var services = new ServiceCollection();
            services.AddLogging(b => b.AddProvider(_log));
            services.AddWechatWork(configure);
            // The handler factory hands back the one _server for every client, so all requests
            // share its state.
            services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => _server));
            _provider = services.BuildServiceProvider();
            _scope = _provider.CreateScope();
            return _scope.ServiceProvider.GetRequiredService<IWorkClientFactory>().CreateWorkClient(CorpId, secret);
        }

        public void Dispose()
        {
            // The scope is disposed before the provider that created it.
            _scope?.Dispose();
            _provider?.Dispose();
        }

        [Fact]
        public async Task GetTokenFillsInCredentials()
        {
            var request = new GetTokenRequest();
            var response = await CreateClient().Execute(request);

            response.Validate();
            // Execute wrote the client's corp id and secret into the request it was given.
            Assert.Equal(CorpId, request.Corpid);
            Assert.Equal(Secret, request.CorpSecret);
            Assert.False(string.IsNullOrEmpty(response.Token));
            // The stub issues every token with a lifetime of 7200 seconds.
            Assert.Equal(7200, response.ExpiresIn);
        }

        [Fact]
        public async Task GetTokenWithWrongSecretFailsValidation()
        {
            var response = await CreateClient("wrong-secret").Execute(new GetTokenRequest());

            Assert.NotEqual(0, response.ErrorCode);
            // The stub returns errcode 40001 for an unknown secret, and Validate turns any
            // non-zero errcode into this exception.
            Assert.Throws<MoonlitValidationException>(() => response.Validate());
        }

        [Fact]
        public async Task DepartmentListReadsIdsParentsAndOrder()
        {
            var client = CreateClient();
            // Departments can be added after the client exists, because the server reads its list
            // at request time.
            _server.AddDepartment(1, 0, 300);
            _server.AddDepartment(2, 1, 200);
            _server.AddDepartment(3, 2, 100);
            _server.AddDepartment(4, 1, 50);

            var all = await client.Execute(new DepartmentSimpleListRequest());
            var underTwo = await client.Execute(new DepartmentSimpleListRequest() { Id = 2 });

            all.Validate();
            // Without an id the stub returns every department in insertion order.
            Assert.Equal([(1, 0, 300), (2, 1, 200), (3, 2, 100), (4, 1, 50)], all.DepartmentId.Select(d => (d.Id, d.ParentId, d.Order)));
            // Worked trace for Id 2: the list starts as [2]. The walk then adds 3, whose parent is
            // 2. Department 4 is skipped because its parent is 1.
            Assert.Equal([2, 3], underTwo.DepartmentId.Select(d => d.Id));
        }

        [Fact]
        public async Task MessageSendDeliversTextToJoinedRecipients()
        {
            var client = CreateClient();

            var sent = await client.Execute(NewMessage("hello"));
            // Empty content gets errcode 44004 from the stub and is not recorded, so only "hello"
            // reaches Messages.
            var empty = await client.Execute(NewMessage(""));

            sent.Validate();
            var message = Assert.Single(_server.Messages);
            // The recipients arrive joined as "alice|bob". The request sets no party or tag, so
            // those are null, and the record compares by value.
            Assert.Equal(new WechatWorkServer.SentMessage("alice|bob", null, null, 1000002, "hello"), message);
            Assert.NotEqual(0, empty.ErrorCode);
            Assert.Throws<MoonlitValidationException>(() => empty.Validate());
        }

        [Fact]
        public async Task TokenIsReusedPerAppWithinScope()
        {
            var client = CreateClient();
            // A second secret on the same corp acts as a second app with its own token.
            _server.AddCorp(CorpId, "other-app-secret");
            var otherApp = _scope.ServiceProvider.GetRequiredService<IWorkClientFactory>().CreateWorkClient(CorpId, "other-app-secret");

            await client.Execute(new DepartmentSimpleListRequest());
            await client.Execute(new DepartmentSimpleListRequest());
            await otherApp.Execute(new DepartmentSimpleListRequest());
            await client.Execute(new DepartmentSimpleListRequest());

            // Worked count: the first client fetches one token and reuses it for its second and
            // fourth calls. The other app fetches its own, which makes 2 in all, so tokens are
            // kept per app rather than per corp id alone.
            Assert.Equal(2, _server.TokensIssued);
        }

        [Fact]
        public async Task CustomTokenStoreIsUsed()
        {
            // The configure callback is passed to AddWechatWork, which registers
            // DictionaryTokenStore in place of the default store.
            var client = CreateClient(configure: b => b.AddAccessTokenStore<DictionaryTokenStore>());

            var first = await client.Execute(new DepartmentSimpleListRequest());
            var second = await client.Execute(new DepartmentSimpleListRequest());

            first.Validate();
            second.Validate();
            // The store holds an entry, which shows it is the instance the client wrote to, not a
            // new one.
            var store = Assert.IsType<DictionaryTokenStore>(_scope.ServiceProvider.GetRequiredService<IAccessTokenStore>());
            // The library saves the token with 6600 seconds for the server's 7200, that is 600
            // seconds short. The second call reads that stored token, so only one is issued.
            Assert.Equal(6600, Assert.Single(store.Tokens).Value.ExpireIn);
            Assert.Equal(1, _server.TokensIssued);
        }

        [Fact]
        public async Task LogHoldsCallsButNoCredentials()
        {
            var client = CreateClient();

            var token = await client.Execute(new GetTokenRequest());
            var send = NewMessage("logged text");
            await client.Execute(send);

            var log = string.Join("\n", _log.Lines);
            // The full URL shows the library still targets qyapi.weixin.qq.com; only the handler
            // under it is swapped.
            Assert.Contains("GET https://qyapi.weixin.qq.com/cgi-bin/gettoken", log);
            Assert.Contains("POST https://qyapi.weixin.qq.com/cgi-bin/message/send", log);
            // Request bodies and response bodies are both written to the log.
            Assert.Contains("\"content\":\"logged text\"", log);
            Assert.Contains("\"expires_in\":7200", log);
            // The token, the secret and the token put into a request are all absent from the log,
            // although the URLs and bodies around them appear.
            Assert.DoesNotContain(token.Token, log);
            // After Execute the request carries the access token through IAppAccessTokenRequest,
            // so the test reads it back through that interface.
            Assert.DoesNotContain(((IAppAccessTokenRequest)send).AccessToken, log);
            Assert.DoesNotContain(Secret, log);
        }

        /// <summary>
        /// All messages share these recipients and agent id and differ only in content.
        /// </summary>
        private static MessageSendRequest NewMessage(string content)
        {
            return new MessageSendRequest()
            {
                ToUsers = ["alice", "bob"],
                Msgtype = MessageSendRequest.MSG_TYPE_TEXT,
                Agentid = 1000002,
                Text = new MessageSendRequest.TextContent() { Content = content }
            };
        }

        /// <summary>
        /// Returns null for a corp with no entry, and the library then fetches a new token. Unlike
        /// MemoryAccessTokenStore, it keeps ExpireIn as given and never drops an entry.
        /// </summary>
        private class DictionaryTokenStore : IAccessTokenStore
        {
            public Dictionary<string, AccessToken> Tokens { get; } = new();

            public Task<AccessToken> GetAccessTokenAsync(string corpid)
            {
                return Task.FromResult(Tokens.GetValueOrDefault(corpid));
            }

            public Task SetAccessTokenAsync(string corpid, string accessToken, int expiresIn)
            {
                Tokens[corpid] = new AccessToken() { Token = accessToken, ExpireIn = expiresIn };
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// One object serves as both provider and logger for every category, and IsEnabled accepts
        /// every level, so all library output lands in Lines.
        /// </summary>
        private class CapturingLoggerProvider : ILoggerProvider, ILogger
        {
            public List<string> Lines { get; } = new();

            public ILogger CreateLogger(string categoryName)
            {
                return this;
            }

            public IDisposable BeginScope<TState>(TState state)
            {
                return null;
            }

            public bool IsEnabled(LogLevel logLevel)
            {
                return true;
            }

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                // Log calls may arrive from several threads during a request, so additions to the
                // list are serialized.
                lock (Lines)
                {
                    // Only the formatted message is kept; level, category and exception are
                    // dropped.
                    Lines.Add(formatter(state, exception));
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
