using System;
using System.Text.RegularExpressions;

namespace Resources
{
    /// <summary>
    /// کلاس بررسی اعتبار داده ها
    /// </summary>
    public static class Validators
    {
        /// <summary>
        /// آیا مقدار داده شده عددی است
        /// </summary>
        /// <param name="value"></param>
        public static bool IsNumeric(string value)
        {
            // Null and empty both count as not numeric.
            if (value == "" || value == null)
            {
                return false;
            }
            // After the sign is removed, decimal.TryParse still accepts separators and decimal
            // points, so "1,234.5" passes.
            value = value.Trim();

            //ignore sign
            if (value.StartsWith("-") || value.StartsWith("+"))
                value = value.Substring(1).Trim();

            decimal number;
            bool result = decimal.TryParse(value, out number);
            return result;
        }

        /// <summary>
        /// آیا کد ملی داده شده به درستی نوشته شده است
        /// </summary>
        /// <param name="NationalCode">کد ملی</param>
        public static bool IsValidNationalCode(string NationalCode)
        {
            string ValidNationalCode;
            return IsValidNationalCode(NationalCode, false, out ValidNationalCode);
        }

        /// <summary>
        /// آیا کد ملی داده شده به درستی نوشته شده است
        /// </summary>
        /// <param name="NationalCode">کد ملی</param>
        /// <param name="ValidNationalCode">
        /// اگر کد ملی نامعتبر باشد و حداقل 9 رقم داشته باشد، کد معتبری که از 9 رقم اول ساخته می شود در این متغیر قرار می گیرد
        /// در غیر این صورت رشته خالی است</param>
        public static bool IsValidNationalCode(string NationalCode, out string ValidNationalCode)
        {
            return IsValidNationalCode(NationalCode, true, out ValidNationalCode);
        }

        private static bool IsValidNationalCode(string NationalCode, bool returnValidNationalCode,
            out string ValidNationalCode)
        {
            ValidNationalCode = "";
            // Throws on null input, because Trim is called before any check.
            NationalCode = NationalCode.Trim();
            bool IsValid = false;
            int cLen = NationalCode.Length;
            int sum = 0;
            string newCode;
            // Codes of 8 or 9 digits are accepted and padded to 10 with leading zeros; a leading
            // "000" before padding is rejected, and so is anything but 8 to 10 digits.
            if (cLen < 8 || cLen > 10 || !Regex.IsMatch(NationalCode, "^[0-9]+$"))
                IsValid = false;
            else if (NationalCode.StartsWith("000"))
                IsValid = false;
            else
            {

                NationalCode = NationalCode.PadLeft(10, '0');
                // After padding, the digits at positions 3 to 8 must parse as a number.
                if (!IsNumeric(NationalCode.Substring(3, 6)))
                {
                    IsValid = false;
                }
                else
                {
                    int c = System.Convert.ToInt32(NationalCode.Substring(9, 1));

                    sum = 0;
                    // The check digit is derived from the first nine digits weighted 10 down to 2,
                    // then taken modulo 11. Example: 001234567 gives sum 2+6+12+20+30+42+56=168;
                    // 168 % 11 = 3, so the check digit must be 11 - 3 = 8.
                    for (int i = 0; i < 9; i++)
                        sum += (System.Convert.ToInt32(NationalCode.Substring(i, 1)) * (10 - i));

                    sum %= 11;
                    // A remainder below 2 means the check digit equals the remainder; otherwise it
                    // must equal 11 minus the remainder.
                    IsValid = ((sum < 2) && (c == sum)) || ((sum >= 2) && (c == (11 - sum)));
                }
            }

            // sum remains 0 when validation failed before the checksum step, so the suggested
            // digit is then 0.
            if (!IsValid && returnValidNationalCode && cLen >= 9)
            {
                // Uses the padded code when padding happened, so for an input of 9 characters the
                // suggestion comes from the first nine padded digits.
                newCode = NationalCode.Substring(0, 9);
                // When sum is 1, 11 - sum would be 10, which is not a single digit; the loop only
                // ever appends a digit from 0 to 9.
                for (int i = 0; i < 10; i++)
                {
                    if (((sum < 2) && (i == sum)) || ((sum >= 2) && (i == (11 - sum))))
                    {
                        newCode += i;
                        break;
                    }
                }

                // The suggestion is returned only if it passes the full validation itself, and
                // otherwise stays empty.
                if (IsValidNationalCode(newCode))
                    ValidNationalCode = newCode;
            }
            return IsValid;
        }
    }
}
