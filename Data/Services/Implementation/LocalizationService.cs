/*
 * Fills an email template and its subject in a requested culture, using strings from the
 * EmailTemplate resource of this assembly. Placeholders are replaced with caller-supplied values
 * or, when a value is empty, with the localized text for the same key.
 */
using Microsoft.Extensions.Localization;
using Data.Services.Contract;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Data.Services.Implementation
{
    public class LocalizationService : ILocalizationService
    {
        private readonly IStringLocalizer _localizer;

        public LocalizationService(IStringLocalizerFactory factory)
        {
            var type = typeof(LocalizationService);
            var assemblyName = new AssemblyName(type.GetTypeInfo().Assembly.FullName);
            _localizer = factory.Create("EmailTemplate", assemblyName.Name);
        }

        public string GetLocalizedTemplate(string key, params object[] args)
        {
            return _localizer[key, args];
        }

        public (string, string) GetLocalizedEmailTemplate(string templateContent, string subject, string language, Dictionary<string, string> dynamicData = null)
        {
            // Sets the current UI culture so the localizer lookups below resolve in that language.
            // The culture stays set for the rest of the calling flow after return, and an unknown
            // culture name throws CultureNotFoundException.
            CultureInfo.CurrentUICulture = new CultureInfo(language);

            subject = _localizer[subject];

            if (dynamicData is not null)
            {
                foreach (var key in dynamicData.Keys)
                {
                    var value = _localizer[key];
                    // A null or empty caller value means the localized resource text for the key
                    // is used instead.
                    var body = string.IsNullOrEmpty(dynamicData[key]) ? value.Value : dynamicData[key];

                    // All-caps keys replace single-brace placeholders, and their text may hold
                    // {{name}} placeholders filled from the same dictionary. CamelCase keys
                    // replace double-brace placeholders. For example, WELCOME_TEXT left empty,
                    // with the resource text "Hi {{userName}}" and userName "Ann", turns
                    // {WELCOME_TEXT} into "Hi Ann". Keys that match neither pattern, such as
                    // Mixed_Key, are skipped.
                    if (IsAllCaps(key))
                    {
                        if (body.Contains("{{"))
                        {
                            var matches = Regex.Matches(body, @"\{{2}(.*?)}{2}");

                            foreach (Match match in matches)
                            {
                                var placeHolder = match.Groups[1].Value;
                                if (dynamicData.ContainsKey(placeHolder))
                                {
                                    body = body.Replace("{{" + placeHolder + "}}", dynamicData[placeHolder]);
                                }
                            }
                        }
                        templateContent = templateContent.Replace($"{{{key}}}", body);
                    }
                    else if (IsCamelCase(key))
                    {
                        templateContent = templateContent.Replace($"{{{{{key}}}}}", body);
                    }
                }
            }

            return (templateContent, subject);
        }

        private static bool IsAllCaps(string input)
        {
            return Regex.IsMatch(input, @"^[A-Z0-9_]+$");
        }

        private static bool IsCamelCase(string input)
        {
            return Regex.IsMatch(input, @"^[a-z]+(?:[A-Z][a-z]*)*$");
        }
    }
}
