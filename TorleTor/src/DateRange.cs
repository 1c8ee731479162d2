/*
 * Start and end DateTime pair, both DateTime.MinValue until set; setters store values without
 * comparing them.
 */
using System;

namespace TorleTor
{
    public class DateRange
    {
        DateTime _end;
        DateTime _start;

        public DateTime End
        {
            get { return _end; }
            set { _end = value; }
        }

        public DateTime Start
        {
            get { return _start; }
            set { _start = value; }
        }
    }
}
