/*
 * Checks that Execute throws MoonlitFaultException for a POST request built with no body. The
 * request type overrides only the path and the method. The test uses the library's default
 * registration with no handler replaced, and any corp id and secret.
 */
using Microsoft.Extensions.DependencyInjection;
using Moonlit.WechatWork.Utility;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Moonlit.WechatWork.Tests
{
    public class WorkClientTests
    {
        /// <summary>
        /// Supplies a path and POST but no body content, so Execute has nothing to send as the POST
        /// body.
        /// </summary>
        private class BodylessPostRequest : HttpRequest<ResponseBase>
        {
            public override string GetUri()
            {
                return "/cgi-bin/none";
            }

            public override HttpMethod GetHttpMethod()
            {
                return HttpMethod.Post;
            }
        }

        [Fact]
        public async Task PostRequestWithoutBodyThrowsFault()
        {
            using var provider = new ServiceCollection().AddWechatWork().BuildServiceProvider();
            using var scope = provider.CreateScope();
            var client = scope.ServiceProvider.GetRequiredService<IWorkClientFactory>().CreateWorkClient("corp", "secret");

            await Assert.ThrowsAsync<MoonlitFaultException>(() => client.Execute(new BodylessPostRequest()));
        }
    }
}
