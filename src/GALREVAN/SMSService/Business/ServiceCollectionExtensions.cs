/*
 * Registers the SMS sender as a singleton ISMSService. The sender is either the template-driven
 * SMSService or the SOAP-based VishipelSMSSService. Both read the SMSSettings configuration
 * section, and resolving either sender needs an HttpClient from the container.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace GALREVAN.SMSService.Business
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Binds the same SMSSettings section twice, as the base type and as VishipelSMSSettings,
        /// so Appname and Password sit beside the base keys. Method is not read here, since the
        /// Vishipel sender always posts.
        /// </summary>
        public static IServiceCollection RegisterVishipelSMSComponents(this IServiceCollection services, IConfiguration configuration)
        {
            var settings = configuration.GetSection("SMSSettings").Get<SMSSettings>();
            services.AddSingleton(typeof(SMSSettings), settings);
            var vishipelSettings = configuration.GetSection("SMSSettings").Get<VishipelSMSSettings>();
            services.AddSingleton(typeof(VishipelSMSSettings), vishipelSettings);
            services.AddSingleton<ISMSService, VishipelSMSSService>();
            return services;
        }
        public static IServiceCollection RegisterSMSComponents(this IServiceCollection services, IConfiguration configuration)
        {
            var settings = configuration.GetSection("SMSSettings").Get<SMSSettings>();
            // The binder cannot make an HttpMethod from a string, so Method is read by hand.
            var method = configuration["SMSSettings:Method"];
            // Without a Method key the default GET stays. A value such as POST becomes that
            // HttpMethod, and an empty string throws from the HttpMethod constructor.
            if (settings != null && method != null)
            {
                settings.Method = new HttpMethod(method);
            }
            services.AddSingleton(typeof(SMSSettings), settings);
            services.AddSingleton<ISMSService, SMSService>();
            return services;
        }
    }
}
