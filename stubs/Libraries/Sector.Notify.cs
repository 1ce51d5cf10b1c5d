// Replaces the Sector.Notify library, which is not served here: mail is handed to the notify
// service as JSON at "/api/email".
using Sector.Notify.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Sector.Notify.Models
{
    public class Attachment
    {
        public string Name { get; set; }

        public byte[] Value { get; set; }

        public string MediaType { get; set; }
    }
}

namespace Sector.Notify
{
    public interface IEmailSender
    {
        Task SendEmailAsync(string emailTo, string name, string subject, string html, List<Attachment> attachments);
    }

    public class EmailSender : IEmailSender
    {
        private static readonly HttpClient _client = new HttpClient();

        private static List<string> _notifyService = new List<string>();

        public static void SetNotifyService(List<string> notifyService)
        {
            _notifyService = notifyService;
        }

        /// <summary>
        /// Posts the message to the first notify service, then to the next one on failure;
        /// throws when none accepts it. Attachment contents travel as base64.
        /// </summary>
        public async Task SendEmailAsync(string emailTo, string name, string subject, string html, List<Attachment> attachments)
        {
            var message = new { EmailTo = emailTo, Name = name, Subject = subject, Html = html, Attachments = attachments };
            Exception error = null;
            foreach (var url in _notifyService)
            {
                try
                {
                    using (var response = await _client.PostAsJsonAsync(url + "/api/email", message))
                    {
                        response.EnsureSuccessStatusCode();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            }

            throw new Exception("No notify service accepted the message: " + string.Join(",", _notifyService), error);
        }
    }
}

namespace Sector.Notify.Extensions
{
    public static class TemplateFormatter
    {
        /// <summary>
        /// Replaces each {PropertyName} in the template with that public property of the model.
        /// </summary>
        public static string PrepareMessage(string template, object model)
        {
            foreach (var property in model.GetType().GetProperties())
                template = template.Replace("{" + property.Name + "}", property.GetValue(model)?.ToString());
            return template;
        }
    }
}
