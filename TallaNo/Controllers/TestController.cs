/*
 * Offers diagnostic endpoints under api/test with no authorization attribute. One sends a test
 * email whose HTML body is the msg query value, one checks that a latitude and longitude pair
 * parse as decimals, and one sends a template email through the email service with a language
 * argument.
 */
using Data.Services.Contract;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Hosting;
using Models.Dto;

namespace TallaNo.Controllers
{
    [Route("api/test")]
    public class TestController : BaseController
    {
        private readonly IEmailService emailService;
        private readonly IHostEnvironment hostEnvironment;

        public TestController(IEmailService emailService, IHostEnvironment hostEnvironment)
        {
            this.emailService = emailService;
            this.hostEnvironment = hostEnvironment;
        }

        [HttpGet]
        [Route("email")]
        public async Task<IActionResult> Email(String msg)
        {
            try
            {
                // The template folder and file name are empty, and the body is supplied through
                // PlainHtml from msg.
                EmailTemplateData data = new EmailTemplateData("Test Email", "tester@mail.example", "", "", new Dictionary<string, string>())
                {
                    PlainHtml = msg
                };
                await emailService.Send(data);
                return Ok(true);
            }
            catch (Exception ex)
            {
                // Any exception from building or sending the mail is returned as its message text
                // with a 400.
                return BadRequest(ex.Message);
            }
        }

        [HttpPost]
        [Route("location")]
        public IActionResult Post([FromBody] Models.Dto.User.UserLocationTest coordinateDto)
        {
            // Both strings must parse with decimal.TryParse under the current culture, and since
            // the parsed values go no further, success returns an empty 200.
            if (!decimal.TryParse(coordinateDto.Latitude, out decimal latitude) || !decimal.TryParse(coordinateDto.Longitude, out decimal longitude))
            {
                return BadRequest("Invalid latitude or longitude format.");
            }
            return Ok();
        }
        [HttpGet]
        [Route("translation_email")]
        public async Task SendTranslationEmail()
        {
            Dictionary<string, string> templateData = new Dictionary<string, string>
            {
                { "customerName", "Hanzo Hasashi" },
                { "HELLO_CUSTOMER", $"" },
                { "HELLO", "" },
                { "href", "https://mail.google.com/mail/u/0/#inbox" }
            };
            EmailTemplateData data = new EmailTemplateData(
                    "Testing",
                     "tester@mail.example",
                    Path.Combine(hostEnvironment.ContentRootPath, "wwwroot", "EmailTemplates"),
                    "test.html",
                    templateData);

            // The second argument passes a language code to Send, and because the action returns
            // no value the reply is an empty 200 unless Send throws.
            await emailService.Send(data, "es");
        }
    }
}
