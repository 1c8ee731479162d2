/*
 * Frames commands for an addressed terminal as two address bytes, then each command character
 * mapped into 0x80–0xBF, then a checksum byte in 0xC0–0xFF. Replies go through the shared noise
 * filter in its discard mode, with the data logged before and after filtering. GetPacketData
 * extracts the payload from a text packet once its XOR checksum character matches.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace TorleTor
{
    public class RS485 : Protocol
    {
        private int _address;
        /// <summary>
        /// شماره‌ی ترمینال
        /// </summary>
        public int Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public RS485()
        {
            _address = 1;
        }

        public RS485(int trtNumber)
        {
            _address = trtNumber;
        }
        /// <summary>
        /// Maps the first character c to ((c - 0x20) &amp; 0x3F) | 0x80, so 'A' (0x41) becomes
        /// 0xA1.
        /// </summary>
        protected byte MultiCmd(string command)
        {
            var cmdCode = (byte)command[0];
            return (byte)((cmdCode - 0x20 & 0x3F) | 0x80);
        }

        /// <summary>
        /// Keeps the low six bits of the XOR and sets the top two. The encoder calls it while the
        /// final slot is still 0, so that slot adds nothing.
        /// </summary>
        protected byte MultiCheckSum(byte[] buffer)
        {
            int xor = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                xor ^= buffer[i];
            }
            xor = (xor & 0x3F) | 0xC0;
            return (byte)xor;
        }

        public override byte[] EncodePacket(string command)
        {
            // Appends "^" unless the command starts with 'T', is one character long, or starts
            // with OM, OR, DM or WREL.
            if (command[0] != 'T' && (command.Length > 1) && !command.StartsWith("OM") && !command.StartsWith("OR") && !command.StartsWith("DM") && !command.StartsWith("WREL")) command += "^";
            var data = new byte[command.Length + 3];
            // The address's decimal digits are parsed as hex, so Address 12 gives 0x12. Values
            // above 99 do not fit a byte, and Convert throws OverflowException.
            data[0] = Convert.ToByte("0x" + Convert.ToString(Address), 16);
            data[1] = (byte)(0x40 | data[0]);
            for (int i = 0; i < command.Length; ++i)
            {
                data[i + 2] = MultiCmd(command.Substring(i, 1));
            }
            // Address 1 with "A" gives {0x01, 0x41, 0xA1, 0xE1}.
            data[command.Length + 2] = MultiCheckSum(data);
            return data;
        }

        public override bool DecodePacket(ref byte[] buffer)
        {
            int xor = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                xor ^= buffer[i];
            }
            xor = (xor & 0x3F) | 0xC0;
            return true;
        }

        public override void FilterNoises(byte[] Buf, ref int dataLength)
        {
            Logger.Log("Debug", TraceEventType.Information, 1, "RS485 BFN=" + Encoding.GetEncoding(1252).GetString(Buf, 0, dataLength < 50 ? dataLength : 50));
            BRIRARIAFilterNoises(Buf, ref dataLength, true);
            Logger.Log("Debug", TraceEventType.Information, 1, "RS485 AFN=" + Encoding.GetEncoding(1252).GetString(Buf, 0, dataLength < 50 ? dataLength : 50));
        }

        /// <summary>
        /// The last character is the checksum and must equal the XOR of the others cut to a byte,
        /// with a zero XOR replaced by 0x40. For "AB" the expected checksum character is 0x03.
        /// </summary>
        public static bool IsValidPacket(string packet)
        {
            var rcvCheckSum = (byte)packet[packet.Length - 1];
            var calcCheckSum = 0;
            for (int i = 0; i < packet.Length - 1; i++)
            {
                calcCheckSum = (byte)(calcCheckSum ^ packet[i]);
            }
            if (calcCheckSum == 0) calcCheckSum += 0x40;
            return (calcCheckSum == rcvCheckSum);
        }

        public override string GetPacketData(string packet)
        {
            // The payload lies after three leading characters and before the checksum and one
            // final character. An 8-character packet is checked over positions 3–6 and returns
            // positions 3–5.
            if (string.IsNullOrEmpty(packet) || packet.Length < 5) return String.Empty;
            if (packet.StartsWith("") &&
                IsValidPacket(packet.Substring(3, packet.Length - 4)))
            {
                return packet.Substring(3, packet.Length - 5);
            }
            return String.Empty;
        }
    }
}
