using System.Net.Http;

public class SMSSettings
{
    /// <summary>
    /// Default gateway URL; the num and msg placeholders in it are filled in, escaped for a URL.
    /// </summary>
    public string Url { get; set; } = "https://smsgw.example//agent/send-sms?num=$ctx.num&msg=$ctx.msg";
    public HttpMethod Method { get; set; } = HttpMethod.Get;
    public string ContentType { get; set; } = "application/json";
    public string Provider { get; set; }
    public List<string> Headers { get; set; }
    public string Payload { get; set; }
}
