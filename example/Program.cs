using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.WechatWork;
using Moonlit.WechatWork.Packets;
using Moonlit.WechatWork.Packets.Department;
using Moonlit.WechatWork.Packets.Message;
using Moonlit.WechatWork.Stubs;
using Moonlit.WechatWork.Utility;
using System;
using System.Threading.Tasks;

// The stand-in server answers in place of the WeChat Work host.
var server = new WechatWorkServer();
server.AddCorp("ww-example-corp", "example-secret");
// Department 1 is the root, with parent 0. Departments 2 and 4 sit under 1, and 3 sits under 2.
server.AddDepartment(1, 0, 100000000);
server.AddDepartment(2, 1, 99999000);
server.AddDepartment(3, 2, 99998000);
server.AddDepartment(4, 1, 99997000);

var services = new ServiceCollection();
// Raising the System.Net.Http categories to Warning keeps the per-request HttpClient log lines out
// of the console.
services.AddLogging(b => b.AddSimpleConsole(o => o.SingleLine = true).AddFilter("System.Net.Http", LogLevel.Warning));
services.AddWechatWork();
// Every HTTP client the library creates gets this same server instance as its innermost handler,
// so no request leaves the process.
services.ConfigureHttpClientDefaults(b => b.ConfigurePrimaryHttpMessageHandler(() => server));

using var provider = services.BuildServiceProvider();
using var scope = provider.CreateScope();
var client = scope.ServiceProvider.GetRequiredService<IWorkClientFactory>().CreateWorkClient("ww-example-corp", "example-secret");

// Execute fills in the corp id and secret passed to CreateWorkClient, so the request needs no
// fields set.
var token = await client.Execute(new GetTokenRequest());
token.Validate();
Console.WriteLine($"Access token lifetime: {token.ExpiresIn} seconds");

await ListDepartments("All departments:", new DepartmentSimpleListRequest());
// With Id 2 the server walks down from department 2 and prints departments 2 and 3. Department 4
// is left out because its parent is 1.
await ListDepartments("Department 2 and those below it:", new DepartmentSimpleListRequest() { Id = 2 });

// The two ToUsers entries go out joined with '|' as "zhangsan|lisi", the form the JobTests expect.
var send = await client.Execute(new MessageSendRequest()
{
    ToUsers = ["zhangsan", "lisi"],
    Msgtype = MessageSendRequest.MSG_TYPE_TEXT,
    Agentid = 1000002,
    Text = new MessageSendRequest.TextContent() { Content = "Hello from the example" }
});
send.Validate();
Console.WriteLine($"Message sent: errcode {send.ErrorCode}, errmsg {send.ErrorMessage}");

// This local function captures the client above, so it can be called at the top before its
// declaration.
async Task ListDepartments(string title, DepartmentSimpleListRequest request)
{
    var response = await client.Execute(request);
    response.Validate();
    Console.WriteLine(title);
    foreach (var department in response.DepartmentId)
    {
        Console.WriteLine($"  id {department.Id}, parent {department.ParentId}, order {department.Order}");
    }
}
