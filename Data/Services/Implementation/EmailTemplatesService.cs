/*
 * Reads a whole file synchronously as text and returns it unchanged; read errors propagate to the
 * caller.
 */
using Data.Services.BaseServices;
using Data.Services.Contract;
using Models;
using Models.Dto;


namespace Data.Services.Implementation
{
    public class EmailTemplatesService : IEmailTemplatesService
    {
        public string LoadHtmlTemplate(string filePath)
        {
            var htmlContent = File.ReadAllText(filePath);
            return htmlContent;
        }
    }
}
