/*
 * Builds an HTML email from an embedded resource template and sends it through the injected
 * sender, together with any attachments collected beforehand. Attachments must be added before
 * SendEmailAsync, because that call renders the body and hands the list over at send time.
 */
using Sector.Notify;
using Sector.Notify.Extensions;
using Sector.Notify.Models;
using ShareService.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ShareService.Models
{
    public class EmailTemplate
    {
        /// <summary>
        /// AddAttachment fills this list in call order, and nothing removes entries, so each send
        /// includes every attachment added so far.
        /// </summary>
        protected List<Attachment> Attachments { get; private set; }    
        private IEmailSender _emailSender;
        private string _templateName;
        public EmailTemplate(IEmailSender emailSender, string templateName)
        {
            _emailSender = emailSender;
            _templateName = templateName;

            Attachments = new List<Attachment>();
        }

        protected virtual string GetHTML()
        {
            string template = ResourceLoader.Load(_templateName);
            return TemplateFormatter.PrepareMessage(template, this);
        }

        public void AddAttachment(string name, byte[] value, string mediaType)
        {
            Attachments.Add(new Attachment() { Name = name, Value = value, MediaType = mediaType });
        }

        public async Task SendEmailAsync(string emailTo, string name, string subject)
        {
            await _emailSender.SendEmailAsync(emailTo, name, subject, GetHTML(), Attachments);
        }
    }
}
