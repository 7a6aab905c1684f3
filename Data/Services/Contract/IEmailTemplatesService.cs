/*
 * Loads an HTML template from a file path and returns it as a string.
 */
namespace Data.Services.Contract
{
    public interface IEmailTemplatesService
    {
        string LoadHtmlTemplate(string filePath);
    }
}
