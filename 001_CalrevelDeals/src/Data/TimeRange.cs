using System;
using System.Globalization;

namespace Calrevel.Deals.Data
{
    /// <summary>
    /// Represents an immutable day and time period.
    /// </summary>
    [Serializable]
    public class TimeRange
    {
        /// <summary>
        /// Represents the number of minutes in a day.
        /// </summary>
        /// <remarks>
        /// The value of this field constant is 1440.
        /// </remarks>
        public static readonly int MinutesPerDay = 1440;

        /// <summary>
        /// Represents the number of minutes in an hour.
        /// </summary>
        /// <remarks>
        /// The value of this field constant is 60.
        /// </remarks>
        public static readonly int MinutesPerHour = 60;

        private DayOfWeek m_StartDayOfWeek;
        private int m_StartMinute;
        private DayOfWeek m_EndDayOfWeek;
        private int m_Length;

        internal TimeRange()
        {
            m_StartDayOfWeek = DayOfWeek.Sunday;
            m_StartMinute = 0;
            m_EndDayOfWeek = DayOfWeek.Sunday;
            m_Length = 24 * MinutesPerHour;
        }

        /// <summary>
        /// Minutes are counted from midnight. When the end is at or before the start, the range
        /// runs into the next day. Example: start 1320 and end 120 give a length of 1440 - 1200 =
        /// 240, ending Monday for a Sunday start. When start equals end the range covers a full
        /// 1440 minutes.
        /// </summary>
        internal TimeRange(DayOfWeek dayOfWeek, int startMinute, int endMinute)
        {
            m_StartDayOfWeek = dayOfWeek;
            m_StartMinute = startMinute;
            if (endMinute <= startMinute)
            {
                // Saturday (6) wraps round to Sunday (0).
                m_EndDayOfWeek = (DayOfWeek)((1 + (int)dayOfWeek) % 7);
                m_Length = MinutesPerDay - (startMinute - endMinute);
            }
            else
            {
                m_EndDayOfWeek = m_StartDayOfWeek;
                m_Length = endMinute - startMinute;
            }
        }


        /// <summary>
        /// Gets a value indicating whether the specified <see cref="DateTime"/> lies within this time range.
        /// </summary>
        public bool IsValid(DateTime dateTime)
        {
            DateTime startDateTime;
            DateTime endDateTime;

            // A time on the start day is valid from the start minute up to the end, or up to
            // midnight when the range crosses into the next day.
            if (m_StartDayOfWeek == dateTime.DayOfWeek)
            {
                startDateTime = dateTime.Date.AddMinutes(m_StartMinute);
                if (m_StartDayOfWeek == m_EndDayOfWeek)
                {
                    endDateTime = startDateTime.AddMinutes(m_Length);
                }
                else
                {
                    endDateTime = dateTime.AddDays(1).Date;
                }
            }
            else
            {
                if (dateTime.DayOfWeek != m_EndDayOfWeek)
                {
                    return false;
                }

                startDateTime = dateTime.Date;
                // On the end day the window runs from midnight to the start minute plus length
                // measured from the previous midnight. Example: 1320 + 240 = 1560, which is 02:00
                // on this day.
                endDateTime = startDateTime.AddDays(-1).AddMinutes(m_StartMinute + m_Length);
            }

            // The start is inclusive and the end is exclusive.
            return startDateTime <= dateTime && dateTime < endDateTime;
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="TimeRange"/>.
        /// </summary>
        public override string ToString()
        {
            string day = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(m_StartDayOfWeek);
            // A range of a whole day starting at midnight is shown by the day name only.
            if (m_StartMinute == 0 && m_Length == 24 * MinutesPerHour)
            {
                return string.Format("TimeRange: {0}", day);
            }

            DateTime startTime = DateTime.Today.AddMinutes(m_StartMinute);
            if (m_StartDayOfWeek == m_EndDayOfWeek)
            {
                return string.Format("TimeRange: {0}, {1:HH':'mm}-{2:HH':'mm}", day, startTime, startTime.AddMinutes(m_Length));
            }

            string endDay = CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(m_EndDayOfWeek);
            return string.Format("TimeRange: {0}, {1:HH':'mm} - {2}, {3:HH':'mm}", day, startTime, endDay, startTime.AddMinutes(m_Length));
        }
    }
}
