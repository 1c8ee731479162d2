/*
 * Turns a raw attendance-clock string into a ClockRecord. Parse checks an XOR checksum over the
 * body, picks one of two field layouts by length, and builds the date from the record's fields
 * plus the clock's own date and calendar. It then unpacks two hex flag bytes into flags, an
 * absence type and an IO type. A bad prefix or checksum raises InvalidRecordException, and
 * failures while reading fields come out as InvalidDataInRecordException.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

namespace TorleTor
{
    public class ClockRecord : Record
    {
        private MemoryStream _imageData = null;
        private int _readPointer = -1;

        public bool IsLeaveOfAbsence { get; set; }
        public bool IsMission { get; set; }
        public byte AbsenceType { get; set; }
        public bool FingerPrint { get; set; }
        public IOType IOType { get; set; }
        public string RecType1 { get; set; }
        public string RecType2 { get; set; }
        public Char Sequence { get; set; }
        public MemoryStream ImageData
        {
            get { return _imageData; }
            set { _imageData = value; }
        }

        public int ReadPointer
        {
            get { return _readPointer; }
            set { _readPointer = value; }
        }

        /// <summary>
        /// The last character is a check byte. The record is valid only when the XOR of the low
        /// bytes of all other characters equals it; for a body "AB" the check byte must be 0x41 ^
        /// 0x42 = 0x03.
        /// </summary>
        private static bool IsValidRec(string rec)
        {
            int s = 0;
            int check = (byte)rec[rec.Length - 1];
            for (int i = 0; i < rec.Length - 1; i++)
                s ^= (byte)rec[i];
            if (s != check)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Rebuilds a byte with bit i adding 1 &lt;&lt; i, so it reverses new BitArray(byte[]) for
        /// up to eight bits; any higher bits are dropped by the byte cast.
        /// </summary>
        protected static byte ConvertBitArrayToValue(BitArray recType1)
        {
            byte r = 0;
            for (byte i = 0; i < recType1.Count; i++)
            {
                r = (byte)(r | ((recType1[i] == true) ? (1 << i) : 0));
            }
            return r;
        }
   
        private static void Divide(System.Collections.IEnumerable myList, int myWidth)
        {
            string RowString = string.Empty, temp;
            int numberOfItems = myWidth;

            foreach (object Item in myList)
            {
                if (numberOfItems <= 0)
                {
                    numberOfItems = myWidth;
                }
                numberOfItems--;
            }
        }

        /// <summary>
        /// Converts Clock Record from Clock Raw Record format to ClockRecord Class
        /// </summary>
        /// <param name="data">Clock Raw Record</param>
        /// <returns>On Success it's retruns ClockRecord Otherwise raises exception</returns>
        public static ClockRecord Parse(string data)
        {
            return Parse(data, System.DateTime.Now, DateType.Christ, false);
        }

        /// <summary>
        /// clockDateTime supplies the year and century the record may lack, and clockDateType
        /// chooses the calendar the fields are read in. When useClockDateTime is set, clockDateTime
        /// replaces the record's time outright.
        /// </summary>
        public static ClockRecord Parse(string data, DateTime clockDateTime, DateType clockDateType, bool useClockDateTime)
        {
            if (!data.StartsWith(""))
                throw new InvalidRecordException(data);
            // The checksum covers only the body: the first three characters and the final one are
            // left out.
            if (!IsValidRec(data.Substring(3, data.Length - 4)))
                throw new InvalidRecordException(data);
		
            try
            {
                int yearOffset = 0; int year; int Month; int Day; int H; int M;
                ClockRecord r = new ClockRecord();
                r.RawData = data;
                r.ImageData = null;
                r.ReadPointer = -1;

                int cLen = data.Length;


                bool needToConvert = false;
                // Records of 38 or more characters carry a 10-digit ID and a two-digit year, which
                // moves every later field four places right. The century comes from the clock
                // date: digits 23 with a Christian clock in 2024 give 2023, and with a solar clock
                // in 1403 give 1423.
                if (cLen >= 38)
                {
                    r.ID = Convert.ToInt64(data.Substring(3, 10));
                    year = Convert.ToInt16(data.Substring(13, 2)) + (clockDateType == DateType.Solar ? new PersianCalendar().GetYear(clockDateTime) : clockDateTime.Year) / 100 * 100;
                    yearOffset = 4;               
                }
                else
                {
                    // Shorter records have an 8-digit ID and no year, so the clock's current year
                    // is used and corrected below.
                    r.ID = Convert.ToInt64(data.Substring(3, 8));
                    if (clockDateType == DateType.Christ) year = clockDateTime.Year;
                    else
                    {
                        System.Globalization.PersianCalendar pc = new System.Globalization.PersianCalendar();
                        year = pc.GetYear(clockDateTime);
                    }
                    needToConvert = true;
                }
                // This throw sits inside the try, so callers receive InvalidDataInRecordException
                // for a zero ID.
                if (r.ID == 0)
                    throw new InvalidRecordException(data);


                // Here the month, day and time fields are never read, and the year worked out
                // above goes unused.
                if (useClockDateTime) r.DateTime = clockDateTime;
                else
                {
                    Month = Convert.ToInt16(data.Substring(11 + yearOffset, 2));
                    Day = Convert.ToInt16(data.Substring(13 + yearOffset, 2));
                    H = Convert.ToInt16(data.Substring(15 + yearOffset, 2));
                    M = Convert.ToInt16(data.Substring(17 + yearOffset, 2));
                    if (clockDateType == DateType.Solar)
                    {
                        PersianCalendar pc = new System.Globalization.PersianCalendar();
                        if (needToConvert)
                        {
                            int cYear = pc.GetYear(clockDateTime);
                            int cMonth = pc.GetMonth(clockDateTime);
                            // A short record with a month after 6, read while the clock is in a
                            // month before 6, is taken as last year's: a clock in solar month 2 of
                            // 1403 and a record month of 11 give 1402.
                            if (cMonth < 6 && Month > 6)
                                year--;
                        }

                        r.DateTime = pc.ToDateTime(year, Month, Day, H, M, 0, 0);
                    }
                    else
                    {
                        if (needToConvert)
                        {
                            // The same rollback applies in the Christian calendar: a clock in
                            // March 2024 and a record month of 12 give December 2023.
                            if (clockDateTime.Month<6 && Month>6)
                                year--;
                        }
                        r.DateTime = new DateTime(year, Month, Day, H, M, 0, 0);
                    }
                }

                r.RecType1 = data.Substring(19 + yearOffset, 2);
                r.RecType2 = data.Substring(21 + yearOffset, 2);
                r.Sequence = data.Substring(23 + yearOffset, 1)[0];

                byte[] recType1_data = new byte[1];
                // BitArray index 0 is the least significant bit, so bit 0 marks leave, bit 1
                // mission and bit 2 fingerprint.
                recType1_data[0] = Convert.ToByte(r.RecType1, 16);
                BitArray recType1 = new BitArray(recType1_data);
                r.IsLeaveOfAbsence = Convert.ToBoolean(recType1[0]);
                r.IsMission = Convert.ToBoolean(recType1[1]);
                r.FingerPrint = Convert.ToBoolean(recType1[2]);

                // The mask keeps bits 4 to 6, which hold the absence type; RecType1 "5A" leaves
                // 0x50, and shifting by four gives 5.
                BitArray recType1_mask = new BitArray(new bool[] { false, false, false, false, true, true, true, false });
                recType1.And(recType1_mask);
                byte absType = ConvertBitArrayToValue(recType1);
                r.AbsenceType = (byte)(absType >> 4);

                byte[] recType2_data = new byte[1];
                recType2_data[0] = Convert.ToByte(r.RecType2, 16);
                BitArray recType2 = new BitArray(recType2_data);
                // When bit 1 of RecType2 is set, bit 0 becomes the IOType value 0 or 1.
                if (!recType2[1])
                    r.IOType = IOType.None;
                else 
                    r.IOType = (IOType)Convert.ToInt16(recType2[0]);

                return r;
            }
            catch
            {
                throw new InvalidDataInRecordException(data);
            }
        }

        /// <summary>
        /// This calls the one-argument Parse, so the current date and the Christian calendar apply;
        /// any exception gives false with a null result.
        /// </summary>
        public static bool TryParse(string data, out ClockRecord result)
        {
            try
            {
                result = ClockRecord.Parse(data);
            }
            catch(System.Exception)
            {
                result = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Show Attendance Record in one line
        /// </summary>
        /// <returns>String representation of Attendance Record in one line</returns>
        public override string ToString()
        {
            return
                "ID:" + ID +
                ",DateTime:" + DateTime.ToString("yy/MM/dd HH:mm");
        }
    }
}
