using System;
using System.Text.RegularExpressions;

namespace VelvaTra
{
    public static class Validators
    {
        public static bool IsValidEmail(string email)
        {
            return email != null && Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s.]+$");
        }

        /// <summary>
        /// A UK postcode, with or without the space: outward code (area, district) then inward
        /// code (a digit, two letters), e.g. "SW1A 1AA", "m11ae" or "AB12CD".
        /// </summary>
        public static bool IsValidPostcode(string postcode)
        {
            return postcode != null && Regex.IsMatch(postcode.Trim(), @"^(GIR ?0AA|[A-PR-UWYZ]([0-9][0-9A-HJKPSTUW]?|[A-HK-Y][0-9][0-9ABEHMNPRV-Y]?) ?[0-9][A-Z]{2})$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A UK number: 0 or +44 / 0044, then 9 or 10 digits. Spaces, dashes and brackets are
        /// ignored.
        /// </summary>
        public static bool IsValidPhoneNumber(string number)
        {
            if (number == null)
            {
                return false;
            }

            string digits = Regex.Replace(number, @"[\s\-()]", "");
            digits = Regex.Replace(digits, @"^(\+44|0044)", "0");

            return Regex.IsMatch(digits, @"^0[1-9][0-9]{8,9}$");
        }

        public static bool IsOver18(DateTime dob)
        {
            return dob.Date <= DateTime.Today.AddYears(-18);
        }
    }
}
