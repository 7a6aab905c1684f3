/*
 * Sends a single HTML email. Send takes the body from a template file when EmailTemplateName is
 * set, otherwise from PlainHtml. It fills {{Key}} placeholders through the localization service or
 * by plain replacement, then passes recipient, subject and HTML to SendEmailAsync. SendEmailAsync
 * reads the SMTP settings from configuration on every call, builds a MimeKit message and sends it
 * with a MailKit SmtpClient. SMTP and configuration failures are logged and become a false result,
 * but a missing template file throws out of Send.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Data.Utility;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using Data.Services.Contract;
using Models.Dto;


namespace Data.Services.Implementation
{
    public class EmailService : IEmailService
    {
        private readonly IConfiguration _configuration;
        private ILogger<EmailService> _logger;
        private readonly ILocalizationService localizationService;

        public EmailService(IConfiguration configuration, ILogger<EmailService> logger, ILocalizationService localizationService)
        {
            _configuration = configuration;
            _logger = logger;
            this.localizationService = localizationService;
        }
        //This method constructs a localized email by reading an HTML template, replacing placeholders with dynamic parameters, 
        //localizing both subject and content, and then sending it to the specified recipient.
        public async Task Send(EmailTemplateData data, string? language = null)
        {
            // A null PlainHtml becomes an empty string, so the placeholder Replace calls below
            // always have a string to work on.
            string templateHtml = data.PlainHtml ?? string.Empty;

            // A template name takes precedence, and the file content replaces any PlainHtml.
            if (!string.IsNullOrEmpty(data.EmailTemplateName))
            {
                // Load template from file if name is provided
                templateHtml = await GetTemplate(data.ServerPath, data.EmailTemplateName);
            }

            // Localize template and subject if language is provided
            if (!string.IsNullOrEmpty(language))
            {
                (templateHtml, data.Subject) = localizationService.GetLocalizedEmailTemplate(
                    templateHtml, data.Subject, language, data.Parameters);
            }
            else
            {
                // Fallback: replace placeholders without localization
                foreach (var param in data.Parameters)
                {
                    // The doubled braces in the interpolated text produce {{Key}}, so for a
                    // parameter Code=42 every {{Code}} becomes 42. Matching is ordinal and
                    // case-sensitive, and placeholders with no matching parameter stay in the
                    // HTML.
                    templateHtml = templateHtml.Replace($"{{{{{param.Key}}}}}", param.Value);
                }
            }

            // The bool returned by SendEmailAsync is not inspected, so a failed send still
            // completes this task normally.
            await SendEmailAsync(data.ReceiverEmail,
                data.Subject,
                templateHtml
            );
        }

        /// <summary>
        /// Reads and returns the content of an HTML email template file from the specified directory path.
        /// The content is asynchronously read to allow for better performance in IO-bound operations.
        /// </summary>
        /// <param name="serverPath"></param>
        /// <param name="templatePath"></param>
        /// <returns></returns>
        private async Task<string> GetTemplate(string serverPath, string templatePath)
        {
            // When templatePath is absolute, Path.Combine returns templatePath alone. A missing
            // file throws, and neither this method nor Send catches it.
            string return_string = await File.ReadAllTextAsync(System.IO.Path.Combine(serverPath, templatePath));
            return return_string;
        }


        private async Task<bool> SendEmailAsync(string email, string subject, string message)
        {
            try
            {
                var smtpServer = _configuration["EmailSettings:SmtpServer"];
                // A missing or non-numeric port makes int.Parse throw, and the outer catch turns
                // that into false.
                var smtpPort = int.Parse(_configuration["EmailSettings:SmtpPort"]);
                var senderName = _configuration["EmailSettings:SenderName"];
                var senderEmail = _configuration["EmailSettings:SenderEmail"];
                var smtpUsername = _configuration["EmailSettings:SmtpUsername"];
                var smtpPassword = _configuration["EmailSettings:SmtpPassword"];
                _logger.LogInformation($"*************** ########: calling MimeMessage Setup: ");
                var emailMessage = new MimeMessage();
                emailMessage.From.Add(new MailboxAddress(senderName, senderEmail));
                emailMessage.To.Add(new MailboxAddress("", email));
                emailMessage.Subject = subject;
                emailMessage.Body = new TextPart("html") { Text = message };

                using (var client = new SmtpClient())
                {
                    _logger.LogInformation($"*************** ########: calling ConnectAsync(): ");
                    // The third argument requests SSL on connect, so the configured port must
                    // accept implicit TLS.
                    client.Connect(smtpServer, smtpPort, true);
                    _logger.LogInformation($"*************** ########: calling AuthenticateAsync(): ");
                    client.Authenticate(smtpUsername, smtpPassword);
                    // The inner try makes Disconnect run even when Send fails. The exception is
                    // then rethrown to the outer catch.
                    try
                    {
                        _logger.LogInformation($"*************** ########: calling SendAsync(): ");
                        client.Send(emailMessage);
                        _logger.LogInformation($"*************** ########: EMAIL SENT!!!!!!!");
                    }
                    catch (Exception ex)
                    {
                        _logger.LogInformation($"******** ERROR ******* ########: ERROR WHILE SENDING EMAIL: ");
                        _logger.LogInformation($"Error While trying to sending");
                        _logger.LogError(ex.Message);
                        throw;
                    }
                    finally
                    {
                        client.Disconnect(true);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // The outer catch covers reading the settings, connecting, authenticating and
                // sending. It logs the message and any inner message, then reports failure as
                // false instead of throwing.
                _logger.LogInformation($"Error inside EmailService:  ");
                _logger.LogError(ex.Message);
                _logger.LogError(ex?.InnerException?.Message);
                return false;
            }
        }
    }
}
