/*
 * Builds an access-control record from a fixed-width text line. The line holds an eight-character
 * ID, a three-digit status, then month, day, hour and minute as two digits each. The year comes
 * from the local clock at parse time.
 */
using System;

namespace TorleTor
{
    public class AccessControlRecord : Record
    {
        private int _status;
        public int Status
        {
            get { return _status; }
            set { _status = value; }
        }

        private string _badRecord;
        public string BadRecord
        {
            get { return _badRecord; }
            set { _badRecord = value; }
        }

        public static AccessControlRecord Parse(string s)
        {
            AccessControlRecord rec = new AccessControlRecord();
            // Input shorter than 19 characters makes Parse return null without throwing, so
            // TryParse then returns true with a null result.
            if (s.Length < 19) return null;
            rec.ID = Convert.ToInt64(AccessControl.ConvertAccessID(s.Substring(0, 8)));
            rec.Status = Convert.ToInt32(s.Substring(8, 3));
            int nMonth = Convert.ToInt16(s.Substring(11, 2));
            int nDay = Convert.ToInt16(s.Substring(13, 2));
            int nHour = Convert.ToInt16(s.Substring(15, 2));
            int nMin = Convert.ToInt16(s.Substring(17, 2));
            rec.DateTime = new DateTime(DateTime.Now.Year, nMonth, nDay, nHour, nMin, 0, 0);
            return rec;
        }

        public static bool TryParse(string s, out AccessControlRecord result)
        {
            result = new AccessControlRecord();
            try
            {
                result = AccessControlRecord.Parse(s);
            }
            catch (MoreThanOneRecordException)
            {
                throw;
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
            return true;
        }
    }
}
