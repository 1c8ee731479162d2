/*
 * Holds a start and end DayOfWeekPersian. WriteKey writes each one's numeric value between the
 * month and day digits of a key's start and end fields. No ordering is enforced.
 */
namespace TorleTor
{
    public class DayOfWeekRange
    {
        private DayOfWeekPersian _end;
        private DayOfWeekPersian _start;

        #region Public Properties

        public DayOfWeekPersian Start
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

        public DayOfWeekPersian End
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
