/*
 * Sends SMS through a SOAP web service instead of the template-driven request of SMSService. The
 * base class's shorter SendAsync overloads call the four-argument overload virtually, so every
 * send reaches this override. The override converts the number with the base ConvertPhoneNumber
 * and picks SendSMS_TV when the message holds Vietnamese letters, SendSMS otherwise. It then posts
 * an XML envelope carrying the credentials and returns true only on a 200 response.
 */
using System.Net;
using System.Security;
using System.Text;

namespace GALREVAN.SMSService.Business
{
    /// <summary>
    /// Adds the provider credentials, bound from the same SMSSettings section as the base settings.
    /// </summary>
    public class VishipelSMSSettings:SMSSettings
    {
        public string Appname { get; set; } = "YOUR_APP_NAME";
        public string Password { get; set; } = "YOUR_PASSWORD";
        /// <summary>
        /// Declared with the base's name, so it hides SMSSettings.Url; code holding the object as
        /// SMSSettings reads the base property and its default instead.
        /// </summary>
        public string Url { get; set; } = "https://wssms.vishipel.vn/SMSService.asmx";
    }
    public class VishipelSMSSService:SMSService, ISMSService
    {
        private readonly VishipelSMSSettings _vishipelSmsSetting;
        private readonly SMSSettings _setting;
        private readonly HttpClient _httpClient;
        public VishipelSMSSService(
            VishipelSMSSettings vishipelSmsSetting,
            SMSSettings setting,
            HttpClient httpClient) : base(setting, httpClient)
        {
            _vishipelSmsSetting = vishipelSmsSetting;
            _setting = setting;
            _httpClient = httpClient;
        }
        public override async Task<bool> SendAsync(Guid applicationId, Guid actorId, string phoneNumber, string message)
        {
            // An invalid number throws here, before any request is built.
            phoneNumber = ConvertPhoneNumber(phoneNumber);
            // The URL comes from the derived settings, so that the provider's own URL is used when
            // the section has none.
            string url = _vishipelSmsSetting.Url;
            // The method is always POST; the configured Method, Headers, Payload and ContentType
            // are not used by this sender.
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            string action = "SendSMS";
            // A message with any Vietnamese diacritic letter, such as Xin chào, goes to
            // SendSMS_TV; plain ASCII text such as Hello uses SendSMS.
            if (IsVietNamese(message))
            {
                action = "SendSMS_TV";
            }
            // SOAP 1.1 routes the call by this header, so it must name the same operation as the
            // body element built from action below.
            request.Headers.Add("SOAPAction", "http://tempuri.org/" + action);
            // Appname, Password, the phone number and the message are XML-escaped.
            var payload = $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n        <soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:tem=\"http://tempuri.org/\">\r\n           <soapenv:Header>\r\n              <tem:AuthHeader>\r\n                 <tem:Appname>{SecurityElement.Escape(_vishipelSmsSetting.Appname)}</tem:Appname> \r\n                 <tem:Password>{SecurityElement.Escape(_vishipelSmsSetting.Password)}</tem:Password>\r\n              </tem:AuthHeader>\r\n           </soapenv:Header>\r\n           <soapenv:Body>\r\n              <tem:{action}> \r\n                 <tem:username>{actorId}</tem:username> \r\n                 <tem:mobile>{SecurityElement.Escape(phoneNumber)}</tem:mobile> \r\n                 <tem:smscontent>{SecurityElement.Escape(message)}</tem:smscontent>\r\n              </tem:{action}>\r\n           </soapenv:Body>\r\n        </soapenv:Envelope>";
            // text/xml with UTF-8 matches the envelope's encoding declaration. The actor id fills
            // username without escaping, since Guid text holds only hex digits and hyphens.
            request.Content = new StringContent(
                    payload,
                    Encoding.UTF8,
                    "text/xml");
            // Failures from the HttpClient propagate to the caller; the response body is only
            // logged and plays no part in the result.
            var response = await _httpClient.SendAsync(request);
            var content = await response.Content.ReadAsStringAsync();
            Console.WriteLine($"Response status code: {response.StatusCode}");
            Console.WriteLine("Response body: " + content);
            return response.StatusCode == HttpStatusCode.OK;
        }
    }
}
