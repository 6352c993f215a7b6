/*
 * Sends one SMS through a gateway described by SMSSettings, building an HTTP request from
 * templates whose $ctx placeholders are replaced. The two shorter SendAsync overloads supply the
 * imported RootAppId and AdministratorId and call the four-argument overload. That overload
 * normalises the number to the 84 prefix, fills the URL and adds the configured headers. When a
 * payload template is set, it also adds a body escaped for its content type. The result is true
 * only for a 200 response: other codes give false, while a bad number or a transport failure
 * throws.
 */
using GALREVAN.Framework.Constants.Constants;
using System.Net;
using System.Security;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using static GALREVAN.Framework.Constants.Constants.AppConstants;
using static GALREVAN.Framework.Constants.Constants.UserConstants;

namespace GALREVAN.SMSService.Business
{
    public interface ISMSService
    {
        Task<bool> SendAsync(string phoneNumber, string message);
        Task<bool> SendAsync(Guid applicationId, string phoneNumber, string message);
        Task<bool> SendAsync(Guid applicationId, Guid actorId, string phoneNumber, string message);
    }
    public class SMSService : ISMSService
    {
        /// <summary>
        /// Read on every send and never changed here, so one settings object can serve all calls.
        /// </summary>
        private readonly SMSSettings _setting;
        private readonly HttpClient _httpClient;
        public SMSService(
            SMSSettings setting,
            HttpClient httpClient)
        {
            _setting = setting;
            _httpClient = httpClient;
        }
        /// <summary>
        /// Returns true when the text holds any Vietnamese letter with a diacritic or đ; IgnoreCase
        /// makes capitals such as Ế match too, while plain ASCII text returns false.
        /// </summary>
        protected bool IsVietNamese(string input)
        {
            // Vietnamese characters to check
            string vietnameseChars = "[àáảãạăắằẳẵặâấầẩẫậđèéẻẽẹêếềểễệìíỉĩịòóỏõọôốồổỗộơớờởỡợùúủũụưứừửữựỳýỷỹỵ]";
            return Regex.IsMatch(input, vietnameseChars, RegexOptions.IgnoreCase);
        }
        /// <summary>
        /// Normalises a number to the 84 prefix: a leading + is dropped, a number already starting
        /// with 84 is kept, and a leading 0 becomes 84, so +84912345678 and 0912345678 both give
        /// 84912345678. Any other start, including an empty string, throws ArgumentException.
        /// </summary>
        protected string ConvertPhoneNumber(string phone)
        {
            if (phone.StartsWith("+"))
            {
                phone = phone.Substring(1);
            }
            if (phone.StartsWith("84"))
            {
                return phone;
            }
            else
            if (phone.StartsWith("0"))
            {
                return "84" + phone.Substring(1);
            }
            throw new ArgumentException("Invalid phone number");
        }
        /// <summary>
        /// Escapes a value for the payload's content type, so that it stays one value of the
        /// JSON, XML or form data that it is placed in. Other content types take it as it is.
        /// </summary>
        protected string EscapeForPayload(string value)
        {
            // A null ContentType counts as empty and so passes the value through unchanged; the
            // tests are case-sensitive substring checks taken in order, so application/json picks
            // the JSON branch.
            var contentType = _setting.ContentType ?? "";
            if (contentType.Contains("json"))
            {
                // No surrounding quotes are added, so the template must supply them; the relaxed
                // encoder still escapes quotes, backslashes and control characters but leaves
                // Vietnamese letters as they are.
                return JsonEncodedText.Encode(value, JavaScriptEncoder.UnsafeRelaxedJsonEscaping).ToString();
            }
            if (contentType.Contains("xml"))
            {
                return SecurityElement.Escape(value);
            }
            if (contentType.Contains("x-www-form-urlencoded"))
            {
                return Uri.EscapeDataString(value);
            }
            return value;
        }
        public virtual async Task<bool> SendAsync(string phoneNumber, string message)
        {
            // The delegation is a virtual call, so a subclass that overrides the four-argument
            // overload also handles these calls.
            return await SendAsync(RootAppId, AdministratorId, phoneNumber, message);
        }
        public virtual async Task<bool> SendAsync(Guid applicationId, string phoneNumber, string message)
        {
            return await SendAsync(applicationId, AdministratorId, phoneNumber, message);
        }
        public virtual async Task<bool> SendAsync(Guid applicationId, Guid actorId, string phoneNumber, string message)
        {
            string url = _setting.Url;
            // Converting first means an invalid number throws before the URL or the request
            // exists.
            phoneNumber = ConvertPhoneNumber(phoneNumber);
            // The converted number and the message are percent-escaped, so spaces, & and
            // Vietnamese letters stay inside one query value.
            url = url.Replace("$ctx.num", Uri.EscapeDataString(phoneNumber)).Replace("$ctx.msg", Uri.EscapeDataString(message));
            // Method is GET unless registration set it from the configured Method string.
            var request = new HttpRequestMessage(_setting.Method, url);
            if (_setting.Headers != null)
            {
                foreach (var header in _setting.Headers)
                {
                    // Each entry must be "Name:Value". The value may itself contain ':', and an
                    // entry with no colon throws.
                    var parts = header.Split(':', 2);
                    request.Headers.Add(parts[0], parts[1]);
                }
            }
            // Without a Payload the request has no body. The body template uses $ctx.phone where
            // the URL uses $ctx.num, and the Guids go in as the hyphenated text form.
            if (!String.IsNullOrEmpty(_setting.Payload))
            {
                // The message and the phone number are escaped for the content type.
                StringContent content = new StringContent(
                    _setting.Payload
                    .Replace("$ctx.applicationId", applicationId.ToString())
                    .Replace("$ctx.actorId", actorId.ToString())
                    .Replace("$ctx.msg", EscapeForPayload(message))
                    .Replace("$ctx.phone", EscapeForPayload(phoneNumber)),
                    Encoding.UTF8, 
                    _setting.ContentType);
                request.Content = content;
            }
            // Exceptions from the HttpClient are not caught, so network failures and timeouts
            // reach the caller instead of returning false.
            var response = await _httpClient.SendAsync(request);
            // The body is read whatever the status and only written to the console; it does not
            // affect the result.
            var responseBody = await response.Content.ReadAsStringAsync();
            Console.WriteLine($"Response status code: {response.StatusCode}");
            Console.WriteLine("Response body: " + responseBody);
            // Only 200 counts as success, so a gateway answering 201, 202 or 204 yields false.
            return response.StatusCode == HttpStatusCode.OK;
        }
    }
}
