using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Models.Utility.Constants;

namespace Data.Utility.Helpers
{
    /// <summary>
    /// Encrypts the JSON tokens that travel in e-mailed links (reset password, invitations, surveys).
    /// AES with a key derived from a fixed pass phrase; the output is URL-safe Base64.
    /// </summary>
    public static class EncryptionHelper
    {
        /// <summary>
        /// SHA-256 of the phrase gives a 32-byte key, so AES runs as AES-256. Changing the phrase
        /// makes every link already sent undecryptable.
        /// </summary>
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("TallaNo.EncryptionHelper"));

        public static string Encrypt(string plainText)
        {
            using var aes = Aes.Create();
            aes.Key = Key;
            // A fresh IV on every call means the same text gives a different token each time, so
            // tokens can't be compared for equality.
            aes.GenerateIV();
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            // The 16-byte IV goes in front of the ciphertext, and Decrypt reads it back from
            // there.
            var data = aes.IV.Concat(cipher).ToArray();
            // URL-safe Base64: '+' and '/' are swapped and the '=' padding is dropped, so the
            // token fits in a link unescaped.
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static string Decrypt(string cipherText)
        {
            var base64 = cipherText.Replace('-', '+').Replace('_', '/');
            // Restores the dropped padding. A 22-character token gets 2 '=' to reach 24; a length
            // that is already a multiple of 4 gets none.
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            var data = Convert.FromBase64String(base64);
            using var aes = Aes.Create();
            aes.Key = Key;
            // Input shorter than the 16-byte IV throws here, before any decryption.
            var plain = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16));
            return Encoding.UTF8.GetString(plain);
        }
    }

    public static class TimeZoneConverter
    {
        /// <summary>
        /// Converts a UTC time to the user's time zone, given as an IANA id or as one of the
        /// display names of <see cref="Constants.TimezoneData"/>; an unknown zone leaves the time as it is.
        /// </summary>
        public static DateTime ConvertToTimezone(this DateTime utcDateTime, string timezone)
        {
            if (string.IsNullOrWhiteSpace(timezone))
            {
                return utcDateTime;
            }
            // A matching display name is replaced by that entry's Language value; anything else is
            // tried as a zone id as it stands.
            var id = Constants.TimezoneData.Timezones.FirstOrDefault(x => x.Name == timezone)?.Language ?? timezone;
            if (!TimeZoneInfo.TryFindSystemTimeZoneById(id, out var zone))
            {
                return utcDateTime;
            }
            // ConvertTimeFromUtc rejects a Local-kind value, so the kind is relabelled as UTC
            // without shifting the clock time.
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utcDateTime, DateTimeKind.Utc), zone);
        }
    }

    public static class GeneralHelper
    {
        private const string Alphanumeric = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static string GenerateRandomNumericNumbers(int length)
        {
            return string.Concat(Enumerable.Range(0, length).Select(_ => RandomNumberGenerator.GetInt32(10)));
        }

        public static string GenerateRandomAlphanumericString(int length)
        {
            return RandomNumberGenerator.GetString(Alphanumeric, length);
        }

        /// <summary>The culture code of the e-mail templates for a customer's preferred language.</summary>
        public static string GetLanguageCode(PreferredLanguage language)
        {
            return language switch
            {
                PreferredLanguage.Spanish or PreferredLanguage.Mexican => "es",
                PreferredLanguage.French or PreferredLanguage.HaitianCreole => "fr",
                PreferredLanguage.Russian => "ru",
                PreferredLanguage.German => "de",
                PreferredLanguage.Chinese => "zh",
                PreferredLanguage.Italian => "it",
                PreferredLanguage.Arabic => "ar",
                PreferredLanguage.Korean => "ko",
                PreferredLanguage.Portuguese => "pt",
                PreferredLanguage.Dutch => "nl",
                PreferredLanguage.Urdu => "ur",
                PreferredLanguage.Hindi => "hi",
                _ => "en"
            };
        }
    }

    public static class GetDateRange
    {
        /// <summary>
        /// The period a dashboard filter names: "today", "week", "month", "year", or "custom" with its own bounds;
        /// anything else is no bound at all.
        /// </summary>
        public static (DateTime? From, DateTime? To) GetRange(string type, DateTime? from, DateTime? to)
        {
            // Bounds start at UTC midnight. At 15:00, "week" runs from 00:00 seven days back up to
            // now, which is seven full days plus today so far.
            var now = DateTime.UtcNow;
            return (type ?? string.Empty).ToLowerInvariant() switch
            {
                "today" => (now.Date, now),
                "week" => (now.Date.AddDays(-7), now),
                "month" => (now.Date.AddMonths(-1), now),
                "year" => (now.Date.AddYears(-1), now),
                "custom" => (from, to),
                _ => (null, null)
            };
        }
    }

    public static class StringExtensions
    {
        /// <summary>"ServiceCompleted" becomes "Service Completed".</summary>
        public static string AddSpaceBeforeCapitalLetter(this string value)
        {
            // A capital that follows another capital gets no space: "SMSSent" stays as it is.
            return string.IsNullOrEmpty(value) ? value : Regex.Replace(value, "(?<=[a-z0-9])([A-Z])", " $1");
        }
    }
}
