/*
 * Parses fixed-width GPS text lines into records holding an ID, a geolocation and a timestamp, and
 * loads a file of such lines. Parse first checks an XOR checksum over part of the line, then
 * slices the fields by position. TryParse and LoadFromFile turn any parse failure into a false
 * return or a skipped line.
 */
using System;
using System.IO;

namespace TorleTor
{
    public class GPSRecord : Record
    {
        private const string GPS_Rec_Header = "";
        
        private GeoLocation _GeoLocation;
        
        public GeoLocation Geolocation
        {
            get { return _GeoLocation; }
            set { _GeoLocation = value; }
        }

        /// <summary>
        /// ARec needs at least 37 characters. The first 35 are XORed by character code and compared
        /// with the two hex digits at 35 and 36, so a trailing "4A" requires an XOR of 74.
        /// </summary>
        private static bool IsValidRec(string ARec)
        {
            int iRecSum = Convert.ToInt32(ARec.Substring(35, 2), 16);
            int iCalcSum = 0;
            for (int i = 0; i < 35; i++)
            {
                iCalcSum = iCalcSum ^ ARec[i];
            }
            return (iCalcSum == iRecSum);
        }

        public static GPSRecord Parse(string s)
        {            
            if (!s.StartsWith(GPS_Rec_Header)) throw new Exception("Invalid record");            
            // The checksum covers s[3] to s[37] and is read from s[38] and s[39], so lines shorter
            // than 40 characters throw here.
            if (!IsValidRec(s.Substring(3, 37))) throw new Exception("Invalid record");

            GPSRecord rec = new GPSRecord();
            rec.RawData = s;
            // Field positions are: ID 3 to 10, hour 11 to 12, minute 13 to 14, location 15 to 31,
            // day 32 to 33, month 34 to 35, and a two-digit year at 36 to 37 added to 2000.
            rec.ID = Convert.ToInt64(s.Substring(3, 8));
            int nHour = Convert.ToInt16(s.Substring(11, 2));
            int nMin = Convert.ToInt16(s.Substring(13, 2));                        
            GeoLocation.TryParse(s.Substring(15, 17), "BRIRARIA", out rec._GeoLocation);
            int nDay = Convert.ToInt16(s.Substring(32, 2));
            int nMonth = Convert.ToInt16(s.Substring(34, 2));
            int nYear = Convert.ToInt16(s.Substring(36, 2));
            rec.DateTime = new DateTime(2000 + nYear, nMonth, nDay, nHour, nMin, 0, 0);
            return rec;
        }

        public static bool TryParse(string s, out GPSRecord result)
        {
            try
            {
                result = GPSRecord.Parse(s);
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lines that fail TryParse are skipped, giving an empty array when none parse; an
        /// exception while opening or reading the file returns null instead.
        /// </summary>
        public static GPSRecord[] LoadFromFile(string FileName)
        {
            try
            { 
                using (StreamReader sr1 = new StreamReader(FileName))
                {
                    string s;
                    GPSRecord[] myRecords = new GPSRecord[0];
                    while ((s = sr1.ReadLine()) != null)
                    {
                        GPSRecord gpsRecord;
                        if (GPSRecord.TryParse(s, out gpsRecord))
                        {
                            Array.Resize<GPSRecord>(ref myRecords, myRecords.Length + 1);
                            myRecords[myRecords.Length - 1] = gpsRecord;
                        }
                    }
                    return myRecords;
                }
            }
            catch
            {
                return null;
            }
        }

        public override string ToString()
        {
            return "ID:" + this.ID + ",GeoLocation:" + this._GeoLocation.ToString() + ",DateTime:" + this.DateTime.ToString("yy/MM/dd,HH:mm");
        }
    }
}
