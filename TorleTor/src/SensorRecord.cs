/*
 * Decodes fixed-layout binary sensor replies into SensorRecord objects. Text input is turned into
 * bytes through code page 1252. ParseRecord then reads command, parameter, size and scan state at
 * fixed offsets, taking four-byte values as little-endian through
 * ReverseBytesOrderAndConvertToHexString. Parse throws on empty or malformed input, and TryParse
 * reports the same failures as false with a null result.
 */
using System;
using System.Text;

namespace TorleTor
{
    public class SensorRecord : Record
    {
        private byte _command;
        private int _size;
        private int _param;
        private ScanState _scanState;
       
        public byte Command
        {
            get { return _command; }
            set { _command = value; }
        }

        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public int Param
        {
            get { return _param; }
            set { _param = value; }
        }

        public ScanState ScanState
        {
            get { return _scanState; }
            set { _scanState = value; }
        }

        /// <summary>
        /// Gets or sets Quality.
        /// </summary>
        public int Quality
        {
            // Quality shares storage with Size, so setting one changes the other.
            get { return Size; }
            set { Size = value; }
        }

        public static SensorRecord Parse(string s)
        {
            if (s == null || s == string.Empty)
            {
                throw new InvalidRecordException("");
            }

            var sArray = Encoding.GetEncoding(1252).GetBytes(s);
            // Input longer than 13 bytes is checked block by block, and any full 13-byte block
            // that fails throws out of Parse. Bytes past the last full block are not checked, and
            // the returned record comes from the offsets in the first block.
            if (sArray.Length > 13)
            {
                SensorRecord[] sr = new SensorRecord[sArray.Length / 13];
                byte[] oneRecByte = new byte[13];
                for (int i = 0; i < sArray.Length / 13; i++)
                {
                    Array.Copy(sArray, i * 13, oneRecByte, 0, 13);
                    sr[i] = ParseRecord(oneRecByte);
                }
            }

            return ParseRecord(sArray);
        }

        public static SensorRecord Parse(byte[] s)
        {
            if (s == null || s.Length == 0)
            {
                throw new InvalidRecordException("");
            }

            return ParseRecord(s);
        }

        private static SensorRecord ParseRecord(byte[] sArray)
        {
            try
            {
                SensorRecord sr = new SensorRecord();
                // Offsets: byte 1 is the command, bytes 2–5 the parameter, bytes 6–9 the size and
                // byte 10 the scan state. An array shorter than 11 bytes throws and is reported as
                // InvalidDataInRecordException.
                sr.Command = sArray[1];

                try
                {
                    // The same eight hex digits are read here as decimal, so ID is set only when
                    // they contain no letters A–F; otherwise the error is ignored and ID keeps its
                    // default.
                    sr.ID = Convert.ToInt32(ReverseBytesOrderAndConvertToHexString(sArray, 5));    
                }
                catch (Exception)
                {
                }
                
                // Bytes 2–5 form a little-endian value: 01 02 00 00 becomes "00000201" and then
                // 513. A top byte of 0x80 or more gives a negative int.
                sr.Param = Convert.ToInt32(ReverseBytesOrderAndConvertToHexString(sArray, 5), 16);
                sr.Size = Convert.ToInt32(ReverseBytesOrderAndConvertToHexString(sArray, 9), 16);
                sr.ScanState = (ScanState)sArray[10];
                return sr;
            }
            catch
            {
                throw new InvalidDataInRecordException(Encoding.ASCII.GetString(sArray));
            }
        }

        /// <summary>
        /// Builds uppercase hex from result[index] down to result[index - 3], two digits per byte,
        /// so the byte at the highest index comes first; index must be at least 3.
        /// </summary>
        public static string ReverseBytesOrderAndConvertToHexString(byte[] result, int index)
        {
            string hexResult = string.Empty;

            for (int i = index; i > index - 4; i--)
            {
                string tmp = Convert.ToString(Convert.ToByte(result.GetValue(i)), 16);
                if (tmp.Length < 2)
                {
                    hexResult += "0" + tmp;
                }
                else
                {
                    hexResult += tmp;
                }
            }

            return hexResult.ToUpper();
        }

        /// <summary>
        /// Any exception from Parse, including one for empty input, gives false and a null result.
        /// </summary>
        public static bool TryParse(string s, out SensorRecord result)
        {
            result = new SensorRecord();
            try
            {
                result = SensorRecord.Parse(s);
            }
            catch (Exception)
            {
                result = null;
                return false;
            }

            return true;
        }

        public static bool TryParse(byte[] s, out SensorRecord result)
        {
            result = new SensorRecord();
            try
            {
                result = SensorRecord.Parse(s);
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
