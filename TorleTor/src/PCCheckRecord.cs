/*
 * Turns a clock's text dump of card records into PCCheckRecord objects. Parse splits the text on
 * carriage returns and runs each packet through the RS485 noise filter. It then checks the packet
 * with IsValidRec and reads fixed-position fields for address, ID, month, day, time and two hex
 * flag bytes. The year is not in the packet, so it comes from the clock's own date in Gregorian or
 * Persian form. Packets that fail the checksum or any field conversion are dropped, and a repeat
 * of an address, ID and time already seen is skipped.
 */
namespace TorleTor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// P.C. Check Record.
    /// </summary>
    public class PCCheckRecord : ClockRecord
    {
        /// <summary>
        /// Gets or sets TRT Address.
        /// </summary>
        public int TRTAddress { get; set; }

        /// <summary>
        /// Checks the last character of rec against an XOR of all earlier characters, each taken as
        /// a byte. A computed value of 0x00, 0x0A, 0x0D or 0x1A is raised by 64, so a computed 0x0D
        /// must match a checksum of 0x4D. A matching checksum is therefore never one of those four
        /// bytes, including the '\r' used to split packets. Parse only calls this on at least one
        /// character.
        /// </summary>
        private static bool IsValidRec(string rec)
        {
            var checkSum = (byte)rec[rec.Length - 1];
            byte calSum = 0;

            for (int i = 0; i < rec.Length - 1; i++)
            {
                calSum = (byte)(calSum ^ rec[i]);
            }

            switch (calSum)
            {
                case 0x00:
                case 0x0A:
                case 0x0D:
                case 0x1A:
                    calSum += 64;
                    break;
                default:
                    break;
            }

            return calSum == checkSum;
        }

        /// <summary>
        /// Parse P.C. Check Record.
        /// </summary>
        /// <param name="trtAddress">Clock Type.</param>
        /// <param name="data">Data.</param>
        /// <param name="clockDateTime">Date Time.</param>
        /// <param name="clockDateType">Date Type.</param>
        /// <returns>Check List Record.</returns>
        public static List<PCCheckRecord> Parse(int trtAddress, string data, DateTime clockDateTime, DateType clockDateType)
        {
            List<PCCheckRecord> result = new List<PCCheckRecord>();
            // Each '\r' ends one packet; the text after the last one also becomes an entry, and if
            // it is short it falls out at the length check.
            string[] packets = data.Split('\r');
            RS485 protocol = new RS485();
            // Code page 1252 turns each character into one byte, so filtering the bytes and
            // decoding them back keeps characters and positions lined up.
            var encoding = Encoding.GetEncoding(1252);
            for (int i = 0; i < packets.Length; i++)
            {
                var bytes = encoding.GetBytes(packets[i]);
                int length = bytes.Length;
                // FilterNoises may shorten the buffer and reports the new length through length;
                // only that many bytes are decoded back into the packet.
                protocol.FilterNoises(bytes, ref length);
                packets[i] = encoding.GetString(bytes, 0, length);

                // The checksum covers the text from index 3 on; the first three characters are
                // outside it, and the address field starts right after them.
                if (packets[i].StartsWith(string.Empty) && packets[i].Length > 3 && IsValidRec(packets[i].Substring(3, packets[i].Length - 3)))
                {
                    ////رکورد کارتی
                    try
                    {
                        PCCheckRecord rec = new PCCheckRecord();
                        // RawData keeps the packet after noise filtering, not the text as
                        // received.
                        rec.RawData = packets[i];

                        // Layout: 3–4 address, 5–12 ID, then month, day, hour and minute as two
                        // digits each at 13–20, then the two hex flag bytes at 21–22 and 23–24. A
                        // short or non-numeric packet throws here and is dropped by the empty
                        // catch.
                        rec.TRTAddress = Convert.ToInt32(packets[i].Substring(3, 2));

                        rec.ID = Convert.ToInt64(packets[i].Substring(5, 8));

                        // The packet carries no year, so the record starts from the clock's year,
                        // in Persian reckoning unless the clock uses Gregorian dates.
                        int y;
                        if (clockDateType == DateType.Christ)
                        {
                            y = clockDateTime.Year;
                        }
                        else
                        {
                            PersianCalendar p = new PersianCalendar();
                            y = p.GetYear(clockDateTime);
                        }

                        int m = Convert.ToInt16(packets[i].Substring(13, 2));
                        int d = Convert.ToInt16(packets[i].Substring(15, 2));
                        int h = Convert.ToInt16(packets[i].Substring(17, 2));
                        int n = Convert.ToInt16(packets[i].Substring(19, 2));

                        // Solar dates are built through PersianCalendar, all others with the
                        // Gregorian DateTime constructor.
                        if (clockDateType.Equals(DateType.Solar))
                        {
                            PersianCalendar pc = new PersianCalendar();
                            int Month = pc.GetMonth(clockDateTime);
                            // A record month past 6 while the clock is before month 6 is taken to
                            // be from the year before: with the clock in month 2 and a record in
                            // month 11, year y becomes y - 1.
                            if (Month < 6 && m > 6)
                            {
                                //در مورد دیده شدن سال آینده در مورخه دسترسی کارتی ایجاد حل یک باگ
                                y--;
                            }

                            // An impossible day or time, such as day 31 in a 30-day month, throws
                            // and the packet is dropped.
                            rec.DateTime = pc.ToDateTime(y, m, d, h, n, 0, 0);
                        }
                        else
                        {
                            // Same rollback as the solar branch, tested against the clock's
                            // Gregorian month.
                            if (clockDateTime.Month < 6 && m > 6)
                            {
                                //در مورد دیده شدن سال آینده در مورخه دسترسی کارتی ایجاد حل یک باگ
                                y--;
                            }

                            rec.DateTime = new DateTime(y, m, d, h, n, 0, 0);
                        }

                        rec.RecType1 = packets[i].Substring(21, 2);
                        rec.RecType2 = packets[i].Substring(23, 2);

                        // Every record from this parser gets sequence 'A'.
                        rec.Sequence = 'A';

                        // RecType1 is one hex byte; BitArray numbers bits from the least
                        // significant, so index 0 is the 0x01 bit.
                        byte[] byteRecType1 = new byte[] { Convert.ToByte(rec.RecType1, 16) };
                        System.Collections.BitArray r1BitsArray = new System.Collections.BitArray(byteRecType1);
                        // Bits 0, 1 and 2 give the leave, mission and fingerprint flags; for
                        // RecType1 "35" (0x35), leave and fingerprint are set and mission is
                        // clear.
                        rec.IsLeaveOfAbsence = Convert.ToBoolean(r1BitsArray[0]);
                        rec.IsMission = Convert.ToBoolean(r1BitsArray[1]);
                        rec.FingerPrint = Convert.ToBoolean(r1BitsArray[2]);

                        //تعیین بیت های خروج از ماموریت
                        BitArray absenceBits = new BitArray(new[] { false, false, false, false, true, true, true, false });
                        // And changes r1BitsArray in place and keeps only bits 4–6, so it must
                        // come after the three flags are read. Shifting right by 4 gives an
                        // absence type of 0–7; a masked value of 0x30 gives 3.
                        r1BitsArray.And(absenceBits);
                        byte absenceType = ConvertBitArrayToValue(r1BitsArray);
                        rec.AbsenceType = (byte)(absenceType >> 4);

                        byte[] b_rectype2 = new byte[] { Convert.ToByte(rec.RecType2, 16) };
                        System.Collections.BitArray r2Bits = new System.Collections.BitArray(b_rectype2);

                        // Bit 1 of RecType2 says whether a direction is present; only then does
                        // bit 0 choose the IOType with value 0 or 1.
                        bool validIOType = r2Bits[1];
                        if (!validIOType)
                        {
                            rec.IOType = IOType.None;
                        }
                        else
                        {
                            rec.IOType = (IOType)Convert.ToInt16(r2Bits[0]);
                        }

                        //اضافه کردن رکورد در صورت عدم تکراری بودن
                        bool isDuplicat = false;
                        // Duplicates are found by a linear scan over the records kept so far,
                        // matching address, ID and time; the first copy wins.
                        for (int j = 0; j < result.Count; j++)
                        {
                            if (result[j].TRTAddress == rec.TRTAddress && result[j].ID == rec.ID && result[j].DateTime == rec.DateTime)
                            {
                                isDuplicat = true;
                                break;
                            }
                        }

                        if (!isDuplicat)
                        {
                            result.Add(rec);
                        }
                    }
                    catch
                    {
                    }
                }
            }

            return result;
        }
    }
}
