/*
 * Checks that the in-memory store returns a token with its seconds left until expiry, and returns
 * null for a token stored with zero seconds.
 */
using Moonlit.WechatWork.Utility;
using System.Threading.Tasks;
using Xunit;

namespace Moonlit.WechatWork.Tests
{
    public class MemoryAccessTokenStoreTests
    {
        [Fact]
        public async Task TokenComesBackWithRemainingSecondsUntilItExpires()
        {
            var store = new MemoryAccessTokenStore();
            await store.SetAccessTokenAsync("corp-a", "token-a", 100);
            await store.SetAccessTokenAsync("corp-b", "token-b", 0);

            var token = await store.GetAccessTokenAsync("corp-a");
            Assert.Equal("token-a", token.Token);
            // The range allows for up to two seconds passing between storing and reading.
            Assert.InRange(token.ExpireIn, 98, 100);
            Assert.Null(await store.GetAccessTokenAsync("corp-b"));
        }
    }
}
