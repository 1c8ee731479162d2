// Part of the device stand-ins: a device's own date and time, set apart from this machine's.
using System;
using System.Globalization;

namespace DeviceStandIn
{
    public class DeviceTime
    {
        private TimeSpan _offset;

        public DateTime Now
        {
            get { return DateTime.Now + _offset; }
            set { _offset = value - DateTime.Now; }
        }

        /// <summary>The device's date (yyyyMMdd, Solar or Christian), day of the week (1 = Sunday) and HHmm.</summary>
        protected string Date(bool solar)
        {
            DateTime now = Now;
            var pc = new PersianCalendar();
            string date = solar
                ? pc.GetYear(now).ToString("0000") + pc.GetMonth(now).ToString("00") + pc.GetDayOfMonth(now).ToString("00")
                : now.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            return date + ((int)now.DayOfWeek + 1) + now.ToString("HHmm", CultureInfo.InvariantCulture);
        }
    }
}
