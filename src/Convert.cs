using System;
using System.Text;

namespace Resources
{
    /// <summary>
    /// تبدیل اعداد به ارقام فارسی و جداسازی سه رقم سه رقم
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// ارقام لاتین متن را به ارقام فارسی تبدیل می کند
        /// </summary>
        public static string ToPersianNumbers(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder result = new StringBuilder(value.Length);
            foreach (char chr in value)
                result.Append(chr >= '0' && chr <= '9' ? (char)('۰' + (chr - '0')) : chr);
            return result.ToString();
        }

        /// <summary>
        /// عدد را سه رقم سه رقم با کاما جدا می کند
        /// </summary>
        public static string ToSeparatedNumeric(string value)
        {
            return ToSeparatedNumeric(value, ",");
        }

        /// <summary>
        /// عدد را سه رقم سه رقم با جداکننده داده شده جدا می کند؛ متن غیر عددی همان طور بازگردانده می شود
        /// </summary>
        public static string ToSeparatedNumeric(string value, string separator)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            string number = value.Replace(separator, "").Trim();
            if (!Validators.IsNumeric(number))
                return value;

            string sign = "";
            if (number.StartsWith("-") || number.StartsWith("+"))
            {
                sign = number.Substring(0, 1);
                number = number.Substring(1).Trim();
            }
            string fraction = "";
            int point = number.IndexOf('.');
            if (point > -1)
            {
                fraction = number.Substring(point);
                number = number.Substring(0, point);
            }

            StringBuilder result = new StringBuilder(number);
            for (int i = number.Length - 3; i > 0; i -= 3)
                result.Insert(i, separator);
            return sign + result + fraction;
        }
    }
}
