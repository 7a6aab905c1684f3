using Data.Repository.Contract;
using Data.Services.BaseServices;
using Data.Services.Contract;
using global::Models.DB.Template;
using Models;
using Models.Dto;
using Models.Dto.Email;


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
