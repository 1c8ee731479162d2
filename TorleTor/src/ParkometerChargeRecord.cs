/*
 * Turns a tagged text record into a charge record with seller, charge, old value and timestamp,
 * and formats it back for display. Parse finds each tag in a fixed order and reads the digits
 * between one tag and the next. It builds the timestamp from either the Persian or the Gregorian
 * calendar, depending on the year. TryParse wraps Parse for callers that want a bool instead of an
 * exception.
 */
using System;
using System.Globalization;


namespace TorleTor
{
    public class ParkometerChargeRecord:Record
    {

        private long _chargeCardId;
        public long SellerId
        {
            get { return _sellerId; }
            set { _sellerId = value; }
        }

        public long ChargeValue
        {
            get { return _chargeValue; }
            set { _chargeValue = value; }
        }
        public long OldValue
        {
            get { return _oldValue; }
            set { _oldValue = value; }
        }

        private long _sellerId;
        private long _chargeValue;
        private long _oldValue;

        private static bool IsValidRec(string ARec)
        {
           
            int chk =Convert.ToInt32(ARec[ARec.Length - 1]);
            int i;
            int Tmpchk = 0;
            for(i=0;i<ARec.Length-1;i++)
            {
                Tmpchk ^= ARec[i];
            }
            return (Tmpchk == chk);

        }
        public static ParkometerChargeRecord Parse(string data)
        {
            try
            {
                ParkometerChargeRecord record = new ParkometerChargeRecord();
                record.RawData = data;
                int index;

                int year, month, day;

                int hour, minute, sec;

                // The fixed offsets after the tag assume four year digits, a separator, two month
                // digits, a separator and two day digits; the time under "T:" uses the same
                // two-digit layout.
                index = data.IndexOf("D:");
                year = Convert.ToInt16(data.Substring(index + 2, 4));
                month = Convert.ToInt16(data.Substring(index + 7, 2));
                day = Convert.ToInt16(data.Substring(index + 10, 2));

                index = data.IndexOf("T:");
                hour = Convert.ToInt16(data.Substring(index + 2, 2));
                minute = Convert.ToInt16(data.Substring(index + 5, 2));
                sec = Convert.ToInt16(data.Substring(index + 8, 2));

                index = data.IndexOf("S:");
                // Each field runs from its tag to the next tag, searched from the current tag
                // onward, so the tags must appear in the order S, M, CC, L, #; for "S:123M:" the
                // length is toindex-index-2 = 3, giving 123.
                int toindex = data.IndexOf("M:", index);
                record.ID = Convert.ToInt64(data.Substring(index + 2, toindex - index - 2));

                index = toindex;
                toindex = data.IndexOf("CC:", index);
                // SellerId is read from after "M:" and ChargeValue below from after "CC:", which
                // is why that step skips 3 characters instead of 2.
                record.SellerId = Convert.ToInt64(data.Substring(index + 2, toindex - index - 2));

                index = toindex;
                toindex = data.IndexOf("L:", index);
                record.ChargeValue = Convert.ToInt64(data.Substring(index + 3, toindex - index - 3));

                index = toindex;
                toindex = data.IndexOf("#", index);
                record.OldValue = Convert.ToInt64(data.Substring(index + 2, toindex - index - 2));

                //برای زمانی که اعداد تقویم به صورت شمسی ارسال می شود
                if (year < 1500 && year>70)
                {
                    // Years from 71 to 1499 are taken as Persian; a two-digit value such as 98
                    // becomes 1398, while 1402 stays as is.
                    if (year < 1300)
                    {
                        year = year + 1300;
                    }
                    PersianCalendar p = new PersianCalendar();
                    record.DateTime = p.ToDateTime(year, month, day, hour, minute, sec, 0);

                }
                else
                {
                    record.DateTime = new DateTime(year, month, day, hour, minute, sec,0);
                }
                
                return record;
            }
            catch
            {
                // Any failure above, such as a missing tag or non-numeric text, is reported as one
                // exception carrying the raw input.
                throw new InvalidDataInRecordException(data);
            }
        }

        public static bool TryParse(string data, out ParkometerChargeRecord result)
        {
            try
            {
                result = ParkometerChargeRecord.Parse(data);
            }
            catch (Exception)
            {
                // Parse reports bad input as InvalidDataInRecordException: the result is false.
                result = null;
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return "Ticket Id:" + this.ID + ", Seller Id:" + this.SellerId + 
                ",Charge Value :" + this.ChargeValue + 
                ",Old Value :" + this.OldValue +",DateTime:"+ this.DateTime.ToString("yyyy/MM/dd,HH:mm:ss");
        }
    }
}
