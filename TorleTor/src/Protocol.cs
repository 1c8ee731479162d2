/*
 * Base framing for device protocols: the defaults here throw from EncodePacket, accept any buffer
 * in DecodePacket, leave data unchanged in FilterNoises, and return the packet as is from
 * GetPacketData. It also supplies a XOR checksum, a byte-pattern search, and a shared noise filter
 * that trims leading bytes so a reply begins at a 0x01 marker or a known reply token.
 */
using System;
using System.Text;

namespace TorleTor
{
    public abstract class Protocol
    {
        /// <summary>
        /// Marker runs and tokens for BRIRARIAFilterNoises. Tokens are tried in list order, so
        /// "BAUD OK" is chosen before the "OK" inside it.
        /// </summary>
        private readonly byte[] BRIRARIAPattern3 = new byte[] {1, 1, 1};
        private readonly byte[] BRIRARIAPattern2 = new byte[] {1, 1};
        private readonly string[] BRIRARIAValidResponses = new string[]
            {
                "PERSIAN", "ENGLISH", "ARABIC", "SOLAR", "CHRIST", "ENABLE", "DISABLE", "BAUD OK", "INF OK", "ADR OK",
                "LNG OK", "CALENDAR OK", "DLS OK", "RPT OK", "YES", "NO", "VAL OK", "PASS OK", "IDN OK", "VER OK",
                "STB OK", "PFS OK", "NORMAL", "RESERVE", "RESERVE OK", "PR1FISH OK", "FREES OK", "PCFAIL OK", "INHIBIT",
                "ONLINE", "ANYWAY", "PXRID OK", "ID35", "ID6H", "ID8", "OK",
                "!", "G", "B", "Y", "N", "R", "E", "F", "I"
            };

        private Hardware _owner;
        /// <summary>
        /// دستگاهی که از روال جاری استفاده می کند
        /// </summary>
        public Hardware Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        /// <summary>
        /// انکور کردن پکت
        /// </summary>
        /// <param name="Command">دستور</param>
        public virtual byte[] EncodePacket(string Command)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// XORs bytes into a start value of 0x01, leaving out the last byte and stopping before a
        /// byte followed by 0x0D. For {0x41, 0x42, 0x0D} the result is 0x01^0x41 = 0x40, with 0x42
        /// left out, and a buffer of 0 or 1 bytes returns 0x01.
        /// </summary>
        public byte CalculateCheckSum(byte[] buf)
        {
            byte initialValue = 0x01;
            for (int i = 0; i < buf.Length - 1; i++)
            {
                if (buf[i + 1] == 0x0d)
                {
                    return initialValue;
                }
                initialValue = (byte)(initialValue ^ buf[i]);
            }
            return initialValue;
        }
        
        /// <summary>
        /// دیکد کردن پکت
        /// </summary>
        /// <param name="Buf">آدرس بافر اطلاعات</param>
        /// <returns></returns>
        public virtual bool DecodePacket(ref byte[] Buf)
        {
            return true;
        }

        /// <summary>
        /// Returns the first index at or after Offset where searchPattern fits within the first
        /// length bytes, or -1 if there is none.
        /// </summary>
        protected int FindPatternIndex(byte[] buffer, int Offset, int length, byte[] searchPattern)
        {
            int i = Offset;
            bool found = false;
            while (i <= length - searchPattern.Length)
            {
                found = true;
                int j = 0;
                for (; j < searchPattern.Length; j++)
                {
                    if (buffer[i + j] != searchPattern[j])
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
                i++;
            }
            if (found)
            {
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Aligns the reply in place and shrinks dataLength by the bytes dropped. One or two
        /// leading 0x01 bytes followed by other data are removed first. Then the first 01 01 01,
        /// else 01 01, else single 01 found after index 0 is moved to the front. Example: {0x33,
        /// 0x01, 0x41} becomes {0x01, 0x41} with length 2.
        /// </summary>
        protected virtual void BRIRARIAFilterNoises(byte[] Buf, ref int dataLength, bool Is485)
        {
            if (dataLength > 1 && Buf[0] == 1 && Buf[1] != 1)
            {
                dataLength--;
                Array.Copy(Buf, 1, Buf, 0, dataLength);
            }
            else if (dataLength > 2 && Buf[0] == 1 && Buf[1] == 1 && Buf[2] != 1)
            {
                dataLength = dataLength - 2;
                Array.Copy(Buf, 2, Buf, 0, dataLength);
            }
            int index = FindPatternIndex(Buf, 0, dataLength, BRIRARIAPattern3);
            if (index > 0)
            {
                dataLength -= index;
                Array.Copy(Buf, index, Buf, 0, dataLength);
                return;
            }
            index = FindPatternIndex(Buf, 0, dataLength, BRIRARIAPattern2);
            if (index > 0)
            {
                dataLength -= index;
                Array.Copy(Buf, index, Buf, 0, dataLength);
                return;
            }
            index = Array.IndexOf(Buf, (byte)1, 0, dataLength);
            if (index > 0)
            {
                dataLength -= index;
                Array.Copy(Buf, index, Buf, 0, dataLength);
                return;
            }
            // Reached when data already starts with 0x01: a further 01 01 01 run beginning after
            // index 0 is moved to the front.
            index = FindPatternIndex(Buf, 1, dataLength, BRIRARIAPattern3);
            if (index > 0)
            {
                dataLength -= index;
                Array.Copy(Buf, index, Buf, 0, dataLength);
                return;
            }
            index = Array.IndexOf(Buf, (byte)1, 0, dataLength);
            if (index >= 0) return;
            // With no 0x01 anywhere, the first listed token present decides the alignment.
            bool isResponse = false;
            for (int j = 0; j < BRIRARIAValidResponses.Length; j++)
            {
                index = FindPatternIndex(Buf, 0, dataLength, Encoding.GetEncoding(1252).GetBytes(BRIRARIAValidResponses[j]));
                if (index >= 0)
                {
                    isResponse = true;
                    if (index > 0)
                    {
                        dataLength -= index;
                        Array.Copy(Buf, index, Buf, 0, dataLength);
                    }
                    break;
                }
            }
            if (isResponse) return;
            // With Is485 set, data holding neither a marker nor a token is discarded.
            if (Is485)
            {
                dataLength = 0;
            }
        }

        public virtual void FilterNoises(byte[] Buf, ref int dataLength)
        {
        }
        public virtual string GetPacketData(string packet)
        {
            return packet;
        }
    }
}
