/*
 * Holds a start and end DateTime with no ordering enforced. WriteKey reads only the hour and
 * minute of each, so their date parts are ignored there.
 */
using System;

namespace TorleTor
{
    public class TimeRange
    {
        private DateTime _end;
        private DateTime _start;

        #region Public Properties

        public DateTime Start
        {
            get
            {
                return _start;
            }

            set
            {
                _start = value;
            }
        }

        public DateTime End
        {
            get
            {
                return _end;
            }

            set
            {
                _end = value;
            }
        }
        #endregion
    }
}
