using System;
using System.Globalization;
using System.Linq;

namespace GalraNo.Core.Encode
{
    /// <summary>
    /// How the database stores dates, phone numbers, zip codes, SSNs and e-mail addresses as text.
    /// A null value stays null.
    /// </summary>
    internal static class NGFormat
    {
        /// <summary>Eight digits yyyyMMdd; DateTime.MinValue or an empty text means no date, "".</summary>
        public static string Date(object value)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            var text = value as string;
            if (text != null)
            {
                text = text.Trim();
                if (text.Length == 0 || (text.Length == 8 && text.All(char.IsDigit)))
                {
                    return text;
                }
                value = DateTime.Parse(text, CultureInfo.InvariantCulture);
            }
            var date = Convert.ToDateTime(value, CultureInfo.InvariantCulture);
            return date == DateTime.MinValue ? string.Empty : date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        /// <summary>The digits only: "(555) 123-4567" gives "5551234567".</summary>
        public static string Digits(object value)
        {
            return Keep(value, char.IsDigit);
        }

        /// <summary>Letters and digits, upper case: "12345-6789" gives "123456789".</summary>
        public static string Zip(object value)
        {
            var zip = Keep(value, char.IsLetterOrDigit);
            return zip == null ? null : zip.ToUpperInvariant();
        }

        public static string Email(object value)
        {
            return value == null || value is DBNull ? null : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }

        private static string Keep(object value, Func<char, bool> keep)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            return new string(Convert.ToString(value, CultureInfo.InvariantCulture).Where(keep).ToArray());
        }
    }
}
