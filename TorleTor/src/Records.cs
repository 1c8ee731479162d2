/*
 * Defines record types derived from Record. BusChargeRecord parses a fixed-position text record
 * into ID, card, seller, charge value and a Persian-calendar timestamp, and formats these values
 * back for display.
 */
using System;
using System.Globalization;
namespace TorleTor
{
    #region Restaurant Modules Classes
    public class RestaurantRecord : Record
    {
        public byte Food
        {
            set { }
        }
        public byte[] Deser
        {
            set { }
        }
        public int SRV
        {
            set { }
        }
        public RestaurantRecord()
            : base()
        {
        }
    }
    #endregion

    #region Bus Classes
    public class BusChargeRecord : Record
    {
        public long ChargeCardId
        {
            get { return _ChargeCardId; }
            set { _ChargeCardId = value; }
        }
        public long SellerId
        {
            get { return _SellerId; }
            set { _SellerId = value; }
        }
        public long ChargeValue
        {
            get { return _ChargeValue; }
            set { _ChargeValue = value; }
        }

        private const string Rec_Header = "";
        private long _ChargeCardId;
        private long _SellerId;
        private long _ChargeValue;

        /// <summary>
        /// The last character of ARec is the checksum, and it must equal the XOR of all the earlier
        /// characters. For example, "12" followed by the character with code 3 passes, because 49 ^
        /// 50 = 3.
        /// </summary>
        private static bool IsValidRec(string ARec)
        {
            int chk = ARec[ARec.Length - 1];
            int checksum = 0;
            for (int i = 0; i < ARec.Length - 1; i++)
            {
                checksum = checksum ^ ARec[i];
            }
            return (checksum == chk);
        }

        /// <summary>
        /// The new keyword hides the inherited Parse. A checksum failure throws a plain Exception
        /// before the try block, while errors inside the try block are wrapped in
        /// InvalidDataInRecordException.
        /// </summary>
        public static new BusChargeRecord Parse(string s)
        {
            if (!s.StartsWith(Rec_Header)) throw new Exception("Invalid record");
            // The checked span runs from index 3 to the next-to-last character of s, and the
            // checksum character is the last one in that span.
            if (!IsValidRec(s.Substring(3, s.Length - 4))) throw new Exception("Invalid record");
            try
            {
                BusChargeRecord rec = new BusChargeRecord();
                rec.RawData = s;
                // The fields are fixed-width: ID at 3–10, card at 11–18 and seller at 19–26, all
                // decimal, followed by the charge value and then the date and time.
                rec.ID = Convert.ToInt64(s.Substring(3, 8));
                rec.ChargeCardId = Convert.ToInt64(s.Substring(11, 8));
                rec.SellerId = Convert.ToInt64(s.Substring(19, 8));
                string hValue = String.Empty;
                for (int i = 0; i < 8; i++)
                {
                    hValue += s[i + 27];
                }
                // The eight characters at 27–34 are parsed as hexadecimal; for example, "000003E8"
                // gives 1000.
                rec.ChargeValue = Convert.ToInt64(hValue, 16);
                // The year, month, day, hour and minute are two digits each, at positions 35 to
                // 44.
                int yr = Convert.ToInt16(s.Substring(35, 2));
                int mn = Convert.ToInt16(s.Substring(37, 2));
                int dy = Convert.ToInt16(s.Substring(39, 2));
                int Hr = Convert.ToInt16(s.Substring(41, 2));
                int mi = Convert.ToInt16(s.Substring(43, 2));
                if (yr < 1500)
                {
                    //Add 1300 to a two-digit Persian year above 70, 1400 to one up to 70
                    if (yr < 1300)
                    {
                        // For example, year 03 becomes 1403 and year 98 becomes 1398, and
                        // PersianCalendar then converts the result to a DateTime.
                        yr += yr > 70 ? 1300 : 1400;
                    }
                    PersianCalendar pc = new PersianCalendar();
                    rec.DateTime = pc.ToDateTime(yr, mn, dy, Hr, mi, 0, 0);
                }
                else
                {
                    rec.DateTime = new DateTime(yr, mn, dy, Hr, mi, 0, 0);
                }
                return rec;
            }
            catch
            {
                throw new InvalidDataInRecordException(s);
            }
        }
        /// <summary>
        /// Any exception from Parse, including a string too short for the Substring calls, gives
        /// false and a null result.
        /// </summary>
        public static bool TryParse(string s, out BusChargeRecord result)
        {
            try
            {
                result = BusChargeRecord.Parse(s);
            }
            catch (Exception)
            {
                result = null;
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return "Ticket Id:" + this.ID.ToString()
                + ",Charge Card Id:" + this.ChargeCardId.ToString()
                + ", Seller Id:" + this.SellerId.ToString()
                + ",Charge Value :" + this.ChargeValue.ToString()
                + ",DateTime:" + this.DateTime.ToString("yy/MM/dd,HH:mm");
        }

    }
    #endregion

}
