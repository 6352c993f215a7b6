// Stand-in for the outside SMS gateways (the generic HTTP gateway and the SOAP service), so that the
// library can be tried on this machine. It prints each request it gets and delivers nothing.
// dotnet run --project stubs/SmsGateway [-- --urls http://127.0.0.1:PORT]
using System.Text;

var app = WebApplication.CreateBuilder(args).Build();
if (app.Configuration["urls"] == null)
{
    app.Urls.Add("http://127.0.0.1:5055");
}
app.Run(async context =>
{
    var request = context.Request;
    var body = new MemoryStream();
    await request.Body.CopyToAsync(body);
    var block = new StringBuilder($"{request.Method} {request.Path}{request.QueryString}\n");
    foreach (var header in request.Headers)
    {
        block.Append($"{header.Key}: {header.Value}\n");
    }
    Console.WriteLine(block.Append(Encoding.UTF8.GetString(body.ToArray())).Append('\n'));
    if (body.Length == 0)
    {
        context.Response.StatusCode = StatusCodes.Status400BadRequest;
        await context.Response.WriteAsync("No body: nothing to deliver");
        return;
    }
    await context.Response.WriteAsync($"Accepted {body.Length} bytes for delivery");
});
app.Run();
