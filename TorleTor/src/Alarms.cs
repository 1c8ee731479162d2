/*
 * Plain data: a day-of-week number, a duration and time strings.
 */
using System;
using System.Collections.Generic;

namespace TorleTor
{
    public class Alarms
    {
        public UInt16 DayOfWeek;
        public UInt16 Duration;
        public List<string> Times;
    }
}
