/*
 * Pairs a begin time and an end time kept as plain strings; the class neither parses them nor
 * checks their order.
 */
namespace TorleTor
{
   public class TimeRangeString
    {
        private string _beginTime;
        private string _endTime;

        public TimeRangeString(string beginTime, string endTime)
        {
            _beginTime = beginTime;
            _endTime = endTime;
        }

        public string BeginTime
        {
            get { return _beginTime; }
            set { _beginTime = value; }
        }

        public string EndTime
        {
            get { return _endTime; }
            set { _endTime = value; }
        }
    }

}
