/*
 * Exercises the SMS service the way a caller uses it, with no real network traffic. Build makes
 * the service from an in-memory SMSSettings section and an HttpClient whose handler records every
 * request and answers with a status the test chooses. Each test calls the public SendAsync
 * overloads, then asserts on the recorded method, URI, headers and body. Together they cover how
 * the generic registration fills its template, how the SOAP registration picks an action from the
 * text, how phone numbers are normalised, and what the shorter overloads fill in.
 */
using System.Net;
using GALREVAN.Framework.Constants.Constants;
using GALREVAN.SMSService.Business;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GALREVAN.SMSService.Tests
{
    public class SMSServiceTests
    {
        /// <summary>
        /// The handler answers every request, so this address is never contacted. It only has to
        /// match what the assertions compare against.
        /// </summary>
        private const string Url = "http://127.0.0.1:5055/send-sms";

        /// <summary>
        /// Keeps each request with its body and answers the status the test asks for.
        /// </summary>
        private class CapturingHandler : HttpMessageHandler
        {
            /// <summary>
            /// Can be changed between sends, so one service can be seen returning true for a
            /// success status and false for a failure status.
            /// </summary>
            public HttpStatusCode Status { get; set; } = HttpStatusCode.OK;
            public List<(HttpRequestMessage Request, string Body)> Sent { get; } = new();
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Reads the body when the request is sent. A request with no content, such as a
                // GET, is recorded with a null body.
                Sent.Add((request, request.Content == null ? null : await request.Content.ReadAsStringAsync()));
                return new HttpResponseMessage(Status);
            }
        }

        /// <summary>
        /// Joins the library as a caller does: an SMSSettings section, an HttpClient and one registration.
        /// </summary>
        private static ISMSService Build(CapturingHandler handler, bool vishipel, params (string Key, string Value)[] section)
        {
            // Each key gets the prefix "SMSSettings:", so ("Headers:0", ...) becomes the array
            // element SMSSettings:Headers:0.
            var configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(section.ToDictionary(s => "SMSSettings:" + s.Key, s => s.Value))
                .Build();
            // Registered as a singleton instance, as the example program does, so sends pass
            // through the recording handler.
            var services = new ServiceCollection().AddSingleton(new HttpClient(handler));
            if (vishipel)
            {
                services.RegisterVishipelSMSComponents(configuration);
            }
            else
            {
                services.RegisterSMSComponents(configuration);
            }
            return services.BuildServiceProvider().GetRequiredService<ISMSService>();
        }

        [Fact]
        public async Task GenericGatewaySendsTheConfiguredRequest()
        {
            var handler = new CapturingHandler();
            // $ctx.applicationId, $ctx.phone and $ctx.msg are replaced on each send. The phone
            // 0912345678 is expected as 84912345678, with the leading 0 replaced by 84.
            var sms = Build(handler, false, ("Url", Url), ("Method", "POST"), ("ContentType", "text/plain"),
                ("Headers:0", "Authorization:Bearer abc"), ("Headers:1", "X-Api-Key:k1"),
                ("Payload", "{\"app\":\"$ctx.applicationId\",\"to\":\"$ctx.phone\",\"text\":\"$ctx.msg\"}"));
            var app = Guid.NewGuid();
            Assert.True(await sms.SendAsync(app, Guid.NewGuid(), "0912345678", "Hello"));
            // Only the answer changes, so both recorded requests must look the same.
            handler.Status = HttpStatusCode.BadRequest;
            Assert.False(await sms.SendAsync(app, Guid.NewGuid(), "0912345678", "Hello"));
            Assert.Equal(2, handler.Sent.Count);
            foreach (var (request, body) in handler.Sent)
            {
                Assert.Equal(HttpMethod.Post, request.Method);
                Assert.Equal(Url, request.RequestUri.ToString());
                Assert.Equal($"{{\"app\":\"{app}\",\"to\":\"84912345678\",\"text\":\"Hello\"}}", body);
                Assert.Equal("text/plain", request.Content.Headers.ContentType.MediaType);
                Assert.Equal("Bearer abc", Assert.Single(request.Headers.GetValues("Authorization")));
                Assert.Equal("k1", Assert.Single(request.Headers.GetValues("X-Api-Key")));
            }
        }

        [Fact]
        public async Task SoapGatewayPicksTheActionByTheText()
        {
            var handler = new CapturingHandler();
            var sms = Build(handler, true, ("Url", Url), ("Appname", "app1"), ("Password", "pw1"));
            var actor = Guid.NewGuid();
            Assert.True(await sms.SendAsync(Guid.NewGuid(), actor, "84912345678", "Hi <you> & me"));
            handler.Status = HttpStatusCode.InternalServerError;
            // Accented text is expected to switch the SOAP action to SendSMS_TV. Plain text with
            // XML special characters stays on SendSMS, with those characters escaped as entities.
            Assert.False(await sms.SendAsync(Guid.NewGuid(), actor, "84912345678", "XIN CHÀO"));
            Assert.Equal(2, handler.Sent.Count);
            var (plain, body) = handler.Sent[0];
            Assert.Equal(HttpMethod.Post, plain.Method);
            Assert.Equal(Url, plain.RequestUri.ToString());
            Assert.Equal("http://tempuri.org/SendSMS", Assert.Single(plain.Headers.GetValues("SOAPAction")));
            Assert.Contains("<tem:SendSMS>", body);
            Assert.Contains("<tem:Appname>app1</tem:Appname>", body);
            Assert.Contains("<tem:Password>pw1</tem:Password>", body);
            Assert.Contains($"<tem:username>{actor}</tem:username>", body);
            Assert.Contains("<tem:smscontent>Hi &lt;you&gt; &amp; me</tem:smscontent>", body);
            var (accented, accentedBody) = handler.Sent[1];
            Assert.Equal("http://tempuri.org/SendSMS_TV", Assert.Single(accented.Headers.GetValues("SOAPAction")));
            Assert.Contains("<tem:SendSMS_TV>", accentedBody);
            // With no Url in the section, the SOAP registration's default endpoint is used. This
            // third request goes to the same handler, so it is at index 2.
            await Build(handler, true, ("Appname", "app1")).SendAsync("84912345678", "Hi");
            Assert.Equal("https://wssms.vishipel.vn/SMSService.asmx", handler.Sent[2].Request.RequestUri.AbsoluteUri);
        }

        [Fact]
        public async Task GenericGatewayFillsTheDefaultUrlAndEscapesThePayload()
        {
            var handler = new CapturingHandler();
            // With no Url given, the expected URI appends num and msg to a default base as
            // percent-encoded query values. The body escapes each quote as backslash-quote.
            var sms = Build(handler, false, ("Payload", "{\"text\":\"$ctx.msg\"}"));
            Assert.True(await sms.SendAsync("0912345678", "Say \"hi\""));
            var (request, body) = Assert.Single(handler.Sent);
            Assert.Equal("https://smsgw.example//agent/send-sms?num=84912345678&msg=Say%20%22hi%22", request.RequestUri.AbsoluteUri);
            Assert.Equal("{\"text\":\"Say \\\"hi\\\"\"}", body);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task PhoneNumbersAreNormalisedOrRefused(bool vishipel)
        {
            var handler = new CapturingHandler();
            var sms = Build(handler, vishipel, ("Url", Url), ("Payload", "<tem:mobile>$ctx.phone</tem:mobile>"));
            // All three forms are expected to normalise to 84912345678 in both registrations.
            foreach (var phone in new[] { "+0912345678", "0912345678", "84912345678" })
            {
                await sms.SendAsync(phone, "Hello");
            }
            Assert.All(handler.Sent, s => Assert.Contains("<tem:mobile>84912345678</tem:mobile>", s.Body));
            // "12345" fits no accepted form, so an ArgumentException is expected and nothing is
            // sent, leaving three requests.
            await Assert.ThrowsAsync<ArgumentException>(() => sms.SendAsync("12345", "Hello"));
            Assert.Equal(3, handler.Sent.Count);
        }

        [Fact]
        public async Task ShorterOverloadsSendAsTheRootAppAndTheAdministrator()
        {
            var generic = new CapturingHandler();
            var soap = new CapturingHandler();
            // The payload is only $ctx.applicationId, so the body alone shows which application
            // was used. With no Method set, the generic request is expected to be a GET.
            var section = new[] { ("Url", Url), ("Payload", "$ctx.applicationId") };
            var app = Guid.NewGuid();
            await Build(generic, false, section).SendAsync("0912345678", "Hello");
            await Build(generic, false, section).SendAsync(app, "0912345678", "Hello");
            await Build(soap, true, section).SendAsync("0912345678", "Hello");
            await Build(soap, true, section).SendAsync(app, "0912345678", "Hello");
            Assert.Equal(HttpMethod.Get, generic.Sent[0].Request.Method);
            Assert.Equal(AppConstants.RootAppId.ToString(), generic.Sent[0].Body);
            Assert.Equal(app.ToString(), generic.Sent[1].Body);
            // The SOAP body carries the actor as username, so the administrator is expected when
            // no actor is given.
            Assert.All(soap.Sent, s => Assert.Contains($"<tem:username>{UserConstants.AdministratorId}</tem:username>", s.Body));
            Assert.Equal(2, soap.Sent.Count);
        }
    }
}
