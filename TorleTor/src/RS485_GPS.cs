/*
 * A variant of the addressed framing that builds the address from Owner.Adress16 and appends no
 * suffix. It leaves replies unfiltered and decodes them in place by undoing the character mapping
 * and checking the checksum byte.
 */
namespace TorleTor
{
    public class RS485_GPS : RS485
    {
        public override byte[] EncodePacket(string command)
        {
            var data = new byte[command.Length + 3];
            // The address is split into high and low six-bit parts, with the low part tagged by
            // 0x40, so Adress16 = 70 gives 0x01 and 0x46.
            data[0] = (byte)((Owner.Adress16 >> 6) & 0x3F);
            data[1] = (byte)((Owner.Adress16 & 0x3F) | 0x40);
            for (int i = 0; i < command.Length; ++i)
            {
                data[i + 2] = MultiCmd(command.Substring(i, 1));
            }
            data[command.Length + 2] = MultiCheckSum(data);
            
            return data;
        }

        /// <summary>
        /// Replies in this framing carry no 01 bytes or tokens: RS485's noise filter would drop them.
        /// </summary>
        public override void FilterNoises(byte[] Buf, ref int dataLength)
        {
        }

        /// <summary>
        /// Stops at the first byte with both top bits set and takes it as the checksum, which is
        /// compared with the XOR of the original bytes before it. 10xxxxxx bytes become (b &amp;
        /// 0x3F) + 0x20, and other bytes keep their low six bits; the length is unchanged. Example:
        /// {0x01, 0x46, 0xA1, 0xE6} becomes {0x01, 0x06, 0x41, 0xE6} and returns true.
        /// </summary>
        public override bool DecodePacket(ref byte[] buffer)
        {
            byte rcvdChecksum = 0;
            var i = 0;
            for (; i < buffer.Length; i++)
            {
                if ((buffer[i] & 0xC0) == 0xC0) break;
                
                rcvdChecksum ^= buffer[i];
                
                if((buffer[i] & 0x80) == 0x80)
                {
                    buffer[i] = (byte)((buffer[i] & 0x3F) + 0x20);
                    continue;
                }
                
                if ((((buffer[i] & 0xC0) == 0) || ((buffer[i] & 0x40) == 0x40)))
                {
                    buffer[i] = (byte)(buffer[i] & 0x3F);
                    continue;
                }
            }
            rcvdChecksum = (byte)((rcvdChecksum & 0x3F) | 0xC0);

            if (i < buffer.Length && rcvdChecksum == buffer[i]) return true;
            return false;
        }
    }
}
