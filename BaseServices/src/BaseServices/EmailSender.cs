/*
 * Sends one HTML message per call over SMTP, reading the Email:* settings at send time. The port
 * falls back to 25 when Email:SmtpPort is absent, and subject and body are sent as UTF-8.
 */
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity.UI.Services;
using Microsoft.Extensions.Configuration;

namespace BaseServices
{
    /// <summary>
    /// Sends HTML mail through the SMTP server that Email:SmtpHost and Email:SmtpPort name, from Email:From.
    /// </summary>
    public class EmailSender : IEmailSender
    {
        private readonly IConfiguration _configService;

        public EmailSender(IConfiguration configuration)
        {
            _configService = configuration;
        }

        public async Task SendEmailAsync(string email, string subject, string htmlMessage)
        {
            using SmtpClient client = new SmtpClient(_configService["Email:SmtpHost"], _configService.GetValue("Email:SmtpPort", 25));
            using MailMessage message = new MailMessage(_configService["Email:From"], email, subject, htmlMessage)
            {
                IsBodyHtml = true,
                SubjectEncoding = Encoding.UTF8,
                BodyEncoding = Encoding.UTF8
            };
            // SMTP failures reach the caller as exceptions. The using declarations dispose the
            // client and the message when the method ends.
            await client.SendMailAsync(message);
        }
    }
}
