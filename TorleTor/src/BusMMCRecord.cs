using System;
using System.Globalization;

namespace TorleTor
{
    
    public class BusMMCRecord : Record 
    {
        private int _ClockNo;
        private int _TicketValue;

        public int ClockNo
        {
            get { return _ClockNo; }
            set { _ClockNo = value; }
        }

        public int TicketValue
        {
            get { return _TicketValue; }
            set { _TicketValue = value; }
        }

        private static bool IsValidRec(string ARec)
        {
            int s = 0;
            int check = (byte)ARec[ARec.Length - 1];
            for (int i = 0; i < ARec.Length - 1; i++)
                s ^= (byte)ARec[i];
            if (s != check)
                return false;
            else
                return true;
        }


        /// <summary>
        /// Converts a string (appears on the bus clock LCD) To a BusMMCRecord record
        /// </summary>
        /// <param name="Str">The string that should be converted</param>
        /// <returns>BusMMCRecord on success and thows exception on failure</returns>
        public static BusMMCRecord Parse(string Str)
        {
            if (!Str.StartsWith(""))
                throw new System.Exception("Invalid record");
            if (!IsValidRec(Str.Substring(3, Str.Length - 4)))
                throw new System.Exception("Invalid record");

            try
            {
                BusMMCRecord s = new BusMMCRecord();
                s.RawData = Str;
                s.ID = Convert.ToInt64(Str.Substring(3, 8));
                int year = Convert.ToInt16(Str.Substring(11, 2));
                int Month = Convert.ToInt16(Str.Substring(13, 2));
                int Day = Convert.ToInt16(Str.Substring(15, 2));
                int H = Convert.ToInt16(Str.Substring(17, 2));
                int M = Convert.ToInt16(Str.Substring(19, 2));
                if (year < 1500)
                {
                    if (year < 1300)
                        year += year > 70 ? 1300 : 1400;
                    System.Globalization.PersianCalendar pc = new System.Globalization.PersianCalendar();
                    s.DateTime = pc.ToDateTime(year, Month, Day, H, M, 0, 0);
                }
                else
                    s.DateTime = new DateTime(year, Month, Day, H, M, 0, 0);

                s.TicketValue = Convert.ToInt32(Str.Substring(27, 2) + Str.Substring(25, 2), 16);
                s.ClockNo = Convert.ToInt32(Str.Substring(31, 2) + Str.Substring(29, 2), 16);
                return s;
            }
            catch
            {
                throw new InvalidDataInRecordException(Str);
            }
        }

        /// <summary>
        /// Converts a string (appears on the bus clock LCD) To a BusMMCRecord record
        /// </summary>
        /// <param name="s">The string that should be converted</param>
        /// <param name="result">The converted value</param>
        /// <returns>True on success and False on failure</returns>
        public static bool TryParse(string s, out BusMMCRecord result)
        {

            try { result = BusMMCRecord.Parse(s); }
            catch(System.Exception) { result = null;  return false; }
            return true;
        }
        
        /// <summary>
        /// Show Attendance Record in one line
        /// </summary>
        /// <returns>String representation of Attendance Record in one line</returns>
        public override string ToString()
        {
             return
                "ID:"+ID.ToString()+
                ",DateTime:" + DateTime.ToString("yy/MM/dd,HH:mm")+
                ",TicketValue:"+TicketValue.ToString()+
                ",ClockNo:"+ClockNo.ToString();
        }

    }


}
