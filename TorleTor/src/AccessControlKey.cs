using System;

namespace TorleTor
{
    public class AccessControlKey
    {
        int _id;
        DateRange _dateRange;
        TimeRange _timeRange;
        DayOfWeekRange _dayOfWeekRange;

        /// <summary>
        /// Create a new instance from AccessControlKey
        /// </summary>
        /// <param name="id">ID of AccessControlKey</param>
        /// <param name="dateRange">DateRange</param>
        /// <param name="timeRange">TimeRange</param>
        /// <param name="dayOfWeekRange">DayOfWeekRange</param>
        public AccessControlKey(int id, DateRange dateRange, TimeRange timeRange, DayOfWeekRange dayOfWeekRange)
        {
            this._id = id;
            this._dateRange = dateRange;
            this._timeRange = timeRange;
            this._dayOfWeekRange = dayOfWeekRange;
        }

        /// <summary>
        /// Create a new instance from AccessControlKey
        /// </summary>
        /// <param name="startMonth">StartMonth</param>
        /// <param name="startDayOfWeek">StartDayOfWeek</param>
        /// <param name="startDay">StartDay</param>
        /// <param name="startHour">StartHour</param>
        /// <param name="startMinute">StartMinute</param>
        /// <param name="endMonth">EndMonth</param>
        /// <param name="endDayOfWeek">EndDayOfWeek</param>
        /// <param name="endDay">EndDay</param>
        /// <param name="endHour">EndHour</param>
        /// <param name="endMinute">EndMinute</param>
        public AccessControlKey(int id, byte startMonth, byte startDay, byte endMonth, byte endDay,
            byte startHour, byte startMinute, byte endHour, byte endMinute,
            DayOfWeekPersian startDayOfWeek, DayOfWeekPersian endDayOfWeek)
        {
            this._id = id;
            string dateTimeStr = startMonth.ToString("00") + ((byte)startDayOfWeek).ToString()
                + startDay.ToString("00") + startHour.ToString("00") + startMinute.ToString("00") +
                endMonth.ToString("00") + ((byte)endDayOfWeek).ToString("0") + endDay.ToString("00")                
                +  endHour.ToString("00")
                + endMinute.ToString("00");
            SetDateTimeRange(dateTimeStr);
        }

        public AccessControlKey()
        {
        }

        /// <summary>
        /// Gets or sets ID
        /// </summary>
        public int ID
        {
            get { return this._id; }
            set { this._id = value; }
        }

        /// <summary>
        /// Gets or sets DateRage
        /// </summary>
        public DateRange DateRange
        {
            get { return this._dateRange; }
            set { this._dateRange = value; }
        }

        /// <summary>
        /// Gets or sets TimeRange
        /// </summary>
        public TimeRange TimeRange
        {
            get { return this._timeRange; }
            set { this._timeRange = value; }
        }

        /// <summary>
        /// Gets or sets DayOfWeekRange
        /// </summary>
        public DayOfWeekRange DayOfWeekRange
        {
            get { return this._dayOfWeekRange; }
            set { this._dayOfWeekRange = value; }
        } 

        /// <summary>
        /// Test Data briraria clock supports from protocol wit this format
        /// StartMonth StartDayeOfWeek StartDay StartHour StartMinute EndMonth EndDayOfWeek EndDay EndHour EndMinute
        /// </summary>
        /// <param name="DataString"></param>
        public void SetDateTimeRange(string DataString)
        {
            byte startMonth = Convert.ToByte(DataString.Substring(0, 2));
            byte startDay = Convert.ToByte(DataString.Substring(3, 2));
            byte endMonth = Convert.ToByte(DataString.Substring(9, 2));
            byte endDay = Convert.ToByte(DataString.Substring(12, 2));
            this._dateRange = new DateRange();
            this._dateRange.Start = new DateTime(DateTime.Now.Year, startMonth, startDay);
            this._dateRange.End = new DateTime(DateTime.Now.Year, endMonth, endDay);

            DayOfWeekPersian sDayOfWeek = (DayOfWeekPersian)Convert.ToByte(DataString.Substring(2, 1));
            DayOfWeekPersian eDayOfWeek = (DayOfWeekPersian)Convert.ToByte(DataString.Substring(11, 1));
            this._dayOfWeekRange = new DayOfWeekRange();
            this._dayOfWeekRange.Start = sDayOfWeek;
            this._dayOfWeekRange.End = eDayOfWeek;
            //StartHour StartMinute EndHour EndMinute
            byte startHour = Convert.ToByte(DataString.Substring(5, 2));
            byte startMinute = Convert.ToByte(DataString.Substring(7, 2));
            byte endHour = Convert.ToByte(DataString.Substring(14, 2));
            byte endMinute = Convert.ToByte(DataString.Substring(16, 2));
            this._timeRange = new TimeRange();
            this._timeRange.Start = new DateTime(DateTime.Now.Year , 1, 1, startHour, startMinute, 0);
            this._timeRange.End = new DateTime(DateTime.Now.Year, 1, 1, endHour, endMinute, 0);
        }
    }
}
