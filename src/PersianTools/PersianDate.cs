/*
 * Holds one DateTime together with a calendar: PersianCalendar for the Persian type and
 * GregorianCalendar for every other type. Either constructor sets IsValid. YMD reads the year,
 * month and day back through the same calendar, so a date built from Persian text prints in
 * Persian form.
 */
using System;
using System.Globalization;

namespace Resources.PersianTools
{
    /// <summary>
    /// تاریخ به صورت yyyy/MM/dd در یکی از انواع تقویم؛ تقویم شمسی با PersianCalendar و بقیه با تقویم میلادی
    /// </summary>
    public class PersianDate
    {
        private readonly Calendar calendar;
        private bool _isValid;
        private DateTime _baseDateTime;

        public PersianDate(string date, DateTypes dateType)
        {
            calendar = GetCalendar(dateType);
            string[] parts = (date ?? "").Split('/');
            int year, month, day;
            // Needs exactly three integer parts split on '/', and null counts as empty. A value
            // the calendar cannot place, such as month 13, makes ToDateTime throw
            // ArgumentOutOfRangeException, and the date then stays invalid with the default
            // DateTime.
            if (parts.Length == 3 && int.TryParse(parts[0], out year) && int.TryParse(parts[1], out month) && int.TryParse(parts[2], out day))
            {
                try
                {
                    _baseDateTime = calendar.ToDateTime(year, month, day, 0, 0, 0, 0);
                    _isValid = true;
                }
                catch (ArgumentOutOfRangeException) { }
            }
        }

        public PersianDate(DateTime dateTime, DateTypes dateType)
        {
            calendar = GetCalendar(dateType);
            _baseDateTime = dateTime;
            // GregorianCalendar supports DateTime.MinValue, so only a Persian date can be invalid
            // here.
            _isValid = dateTime >= calendar.MinSupportedDateTime;
        }

        private static Calendar GetCalendar(DateTypes dateType)
        {
            if (dateType == DateTypes.Persian)
                return new PersianCalendar();
            return new GregorianCalendar();
        }

        public bool IsValid { get { return _isValid; } }

        public DateTime BaseDateTime { get { return _baseDateTime; } }

        /// <summary>
        /// yyyy/MM/dd in this date's calendar; empty when the date is not valid.
        /// </summary>
        public string YMD
        {
            get
            {
                if (!IsValid)
                    return "";
                // The year pads to four digits and the month and day to two, so month 7 prints as
                // 07.
                return calendar.GetYear(BaseDateTime).ToString("0000") + "/" + calendar.GetMonth(BaseDateTime).ToString("00") + "/" + calendar.GetDayOfMonth(BaseDateTime).ToString("00");
            }
        }
    }
}
