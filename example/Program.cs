// Example caller of the SMS library: reads a settings file, registers an HttpClient and one of the
// two SMS registrations, then sends one message as the root application and the administrator.
// dotnet run --project example -- <phone> <message> [settings file]
using GALREVAN.SMSService.Business;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var configuration = new ConfigurationBuilder()
    .SetBasePath(AppContext.BaseDirectory)
    .AddJsonFile(args.Length > 2 ? args[2] : "appsettings.json")
    .Build();
var services = new ServiceCollection().AddSingleton(new HttpClient());
if (configuration["SMSSettings:Provider"] == "Vishipel")
{
    services.RegisterVishipelSMSComponents(configuration);
}
else
{
    services.RegisterSMSComponents(configuration);
}
var sms = services.BuildServiceProvider().GetRequiredService<ISMSService>();
try
{
    Console.WriteLine(await sms.SendAsync(args[0], args[1]));
}
catch (ArgumentException e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
return 0;
