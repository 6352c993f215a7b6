using GALREVAN.Framework.Constants.Constants;
using System.Net;
using System.Text;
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
        /// True when the text holds at least one accented Vietnamese letter. Case is ignored, so
        /// capital letters match as well.
        /// </summary>
        protected bool IsVietNamese(string input)
        {
            // Vietnamese characters to check
            string vietnameseChars = "[àáảãạăắằẳẵặâấầẩẫậđèéẻẽẹêếềểễệìíỉĩịòóỏõọôốồổỗộơớờởỡợùúủũụưứừửữựỳýỷỹỵ]";
            return Regex.IsMatch(input, vietnameseChars, RegexOptions.IgnoreCase);
        }
        /// <summary>
        /// Example: "+0912345678" becomes "0912345678" and then "84912345678". Input that already
        /// starts with "84" is returned unchanged. Anything else throws, and a null phone throws
        /// when StartsWith is called on it.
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
        /// Sends as the root app and the administrator.
        /// </summary>
        public virtual async Task<bool> SendAsync(string phoneNumber, string message)
        {
            return await SendAsync(RootAppId, AdministratorId, phoneNumber, message);
        }
        public virtual async Task<bool> SendAsync(Guid applicationId, string phoneNumber, string message)
        {
            return await SendAsync(applicationId, AdministratorId, phoneNumber, message);
        }
        public virtual async Task<bool> SendAsync(Guid applicationId, Guid actorId, string phoneNumber, string message)
        {
            string url = _setting.Url;
            // The number is normalized before anything is sent, so a bad number throws here and no
            // request goes out.
            phoneNumber = ConvertPhoneNumber(phoneNumber);
            var request = new HttpRequestMessage(_setting.Method, url);
            if (_setting.Headers != null)
            {
                foreach (var header in _setting.Headers)
                {
                    // Each entry must be "Name:Value". A value that itself contains ':' is cut off
                    // at that colon, and an entry with no colon throws.
                    var parts = header.Split(':');
                    request.Headers.Add(parts[0], parts[1]);
                }
            }
            if (!String.IsNullOrEmpty(_setting.Payload))
            {
                // Placeholders are replaced with plain text and no escaping is applied for the
                // content type.
                StringContent content = new StringContent(
                    _setting.Payload
                    .Replace("$ctx.applicationId", applicationId.ToString())
                    .Replace("$ctx.applicationId", applicationId.ToString())
                    .Replace("$ctx.msg", message)
                    .Replace("$ctx.phone", phoneNumber),
                    Encoding.UTF8, 
                    _setting.ContentType);
                request.Content = content;
            }
            var response = await _httpClient.SendAsync(request);
            var content1 = await response.Content.ReadAsStringAsync();
            Console.WriteLine($"Response status code: {response.StatusCode}");
            Console.WriteLine("Response body: " + content1);
            // Only 200 counts as success. Other 2xx codes return false.
            return response.StatusCode == HttpStatusCode.OK;
        }
    }
}
