/*
 * Sends an email from template data; language is optional and defaults to null.
 */
using Models.Dto;
using System.Threading.Tasks;

namespace Data.Services.Contract
{
    public interface IEmailService
    {
        Task Send(EmailTemplateData data, string language = null);
    }
}
