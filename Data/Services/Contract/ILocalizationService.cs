/*
 * Returns localized text for a key with format arguments, and builds a localized email subject and
 * body from template content and optional dynamic values.
 */
using Microsoft.Extensions.Localization;

namespace Data.Services.Contract
{
    public interface ILocalizationService
    {
        string GetLocalizedTemplate(string key, params object[] args);
        (string subject, string messageBody) GetLocalizedEmailTemplate(string templateContent, string subject,
            string language, Dictionary<string, string> dynamicData = null);
    }
}
