using System.Linq;
using System.Text;
using GalraNo.iFX.Cache;

namespace GalraNo.iFX.Formatter
{
    /// <summary>
    /// Formats names, addresses and phone numbers for display; the name lookups read the cached lists.
    /// </summary>
    public static class Formatter
    {
        /// <summary>"Last, First Middle", leaving out empty parts ("Last" alone, "First Middle" without a last name).</summary>
        public static string ToFullName(string lastName, string firstName, string middleName)
        {
            var given = Join(" ", firstName, middleName);
            return Join(", ", lastName, given);
        }

        /// <summary>The full name of the cached user, or empty for an unknown user.</summary>
        public static string ToUserName(int userId)
        {
            var user = ListCache.Lists.Users.FirstOrDefault(u => u.UserId == userId);
            return user == null ? string.Empty : ToFullName(user.LastName, user.FirstName, user.MiddleInitial);
        }

        /// <summary>The cached enterprise's name, or empty for an unknown id.</summary>
        public static string ToEnterpriseName(string enterpriseId)
        {
            return ListCache.Lists.Enterprises.Where(e => e.EnterpriseId == enterpriseId).Select(e => e.EnterpriseName).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>The cached practice's name, or empty for an unknown id.</summary>
        public static string ToPracticeName(string practiceId)
        {
            return ListCache.Lists.Practices.Where(p => p.PracticeId == practiceId).Select(p => p.PracticeName).FirstOrDefault() ?? string.Empty;
        }

        /// <summary>"City, ST 12345" from the parts given.</summary>
        public static string ToCityStateZip(string city, string state, string zipCode)
        {
            return Join(", ", city, Join(" ", state, ToZipCode(zipCode)));
        }

        /// <summary>"Line 1, Line 2, City, ST 12345" from the parts given.</summary>
        public static string ToFullAddress(string addressLine1, string addressLine2, string city, string state, string zipCode)
        {
            return Join(", ", addressLine1, addressLine2, ToCityStateZip(city, state, zipCode));
        }

        /// <summary>
        /// "(555) 123-4567" for ten digits ("555-1234" for seven); other text is returned as given, null as empty.
        /// </summary>
        public static string ToUSPhoneNumber(string phoneNumber)
        {
            var digits = new string((phoneNumber ?? string.Empty).Where(char.IsDigit).ToArray());
            if (digits.Length == 11 && digits[0] == '1')
            {
                digits = digits.Substring(1);
            }
            if (digits.Length == 10)
            {
                return "(" + digits.Substring(0, 3) + ") " + digits.Substring(3, 3) + "-" + digits.Substring(6);
            }
            if (digits.Length == 7)
            {
                return digits.Substring(0, 3) + "-" + digits.Substring(3);
            }
            return phoneNumber ?? string.Empty;
        }

        private static string ToZipCode(string zipCode)
        {
            var digits = new string((zipCode ?? string.Empty).Where(char.IsDigit).ToArray());
            return digits.Length == 9 ? digits.Substring(0, 5) + "-" + digits.Substring(5) : (zipCode ?? string.Empty).Trim();
        }

        private static string Join(string separator, params string[] parts)
        {
            var text = new StringBuilder();
            foreach (var part in parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()))
            {
                text.Append(text.Length == 0 ? string.Empty : separator).Append(part);
            }
            return text.ToString();
        }
    }
}
