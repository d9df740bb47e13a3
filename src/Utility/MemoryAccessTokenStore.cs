/*
 * Caches tokens in two dictionaries keyed by the client's token key: the token itself and its
 * absolute UTC expiry. Set records both. Get recomputes the remaining seconds from the expiry,
 * drops the entry once that reaches zero, and otherwise returns the cached object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Moonlit.WechatWork.Utility
{
    /// <summary>
    /// In-process token cache keyed by the client's token key; all access is under one lock.
    /// </summary>
    public class MemoryAccessTokenStore : IAccessTokenStore
    {
        public async Task<AccessToken> GetAccessTokenAsync(string corpid)
        {
            var cacheKey = CreateCacheKey(corpid);
            lock (_locker)
            {
                if (!_accessTokens.TryGetValue(cacheKey, out var accessToken))
                {
                    return null;
                }

                if (_expireTimes.TryGetValue(cacheKey, out var expireTime))
                {
                    // Remaining seconds are truncated toward zero: a token set with 6600 and read
                    // 6599.5 s later gets ExpireIn 0 and is treated as expired.
                    accessToken.ExpireIn = (int)(expireTime - DateTime.UtcNow).TotalSeconds;
                }

                // Removing the entry from both dictionaries makes the next Get miss, so the caller
                // fetches a new token.
                if (accessToken.IsExpired())
                {
                    _accessTokens.Remove(cacheKey);
                    _expireTimes.Remove(cacheKey);
                    return null;
                }

                return accessToken;
            }
        }

        private static string CreateCacheKey(string corpid)
        {
            // A null key is mapped to the same key as an empty one.
            return corpid ?? "";
        }

        public async Task SetAccessTokenAsync(string corpid, string accessToken, int expiresIn)
        {
            string cacheKey = CreateCacheKey(corpid);
            lock (_locker)
            {
#pragma warning disable CS8419 // 已省略在实现可为空接口支持，但在该接口中没有为实现可为空接口支持声明属性
                _accessTokens[cacheKey] = new AccessToken
                {
                    Token = accessToken,
                    ExpireIn = expiresIn
                };
#pragma warning restore CS8419 // 已省略在实现可为空接口支持，但在该接口中没有为实现可为空接口支持声明属性
                // The absolute time lets later reads count down without a timer; a repeated Set
                // for the same key overwrites both entries.
                _expireTimes[cacheKey] = DateTime.UtcNow.AddSeconds(expiresIn);
            }
        }

        private readonly Dictionary<string,AccessToken> _accessTokens = new ();

        private readonly Dictionary<string, DateTime> _expireTimes = new ();

        private object _locker = new object();
    }
}
