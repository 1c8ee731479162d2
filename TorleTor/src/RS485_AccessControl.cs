/*
 * Frames access-control commands for the RS485 link and unwraps replies in place. EncodePacket
 * prefixes two address bytes and appends MultiCheckSum. DecodePacket always returns true and
 * rewrites the buffer only when a reply passes its checks.
 */
using System;
using System.Collections.Generic;

namespace TorleTor
{
    public class RS485_AccessControl : RS485
    {
        public RS485_AccessControl()
            : base(1)
        {
        }

        public RS485_AccessControl(int trtNumber)
            : base(trtNumber)
        {
        }

        public override byte[] EncodePacket(string command)
        {
            byte[] b = new byte[command.Length + 3];

            // The address is split into nibbles, so 0x23 gives 0x03 then 0x42. The checksum byte
            // is computed over the whole array while its own slot is still zero.
            b[0] = (byte)((15 & this.Address));
            b[1] = (byte)(64 | (this.Address >> 4));

            for (int i = 0; i < command.Length; i++)
            {
                b[i + 2] = MultiCmd(command.Substring(i, 1));
            }
            b[command.Length + 2] = MultiCheckSum(b);
            return b;
        }

        public override bool DecodePacket(ref byte[] buffer)
        {
            // A buffer that does not start with three 1 bytes, lacks 0xB4, or fails the checksum
            // is left untouched.
            if (!(buffer[0] == 1 & buffer[1] == 1 & buffer[2] == 1))
            {
                return true;
            }
            bool endFound = false;
            int endIndex = 0;
            // The loop keeps going after a match, so the last 0xB4 marks the end.
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == 0xb4)
                {
                    endFound = true;
                    endIndex = i;
                }
            }
            if (!endFound)
            {
                return true;
            }
            byte[] payload = new byte[endIndex - 3];
            for (int j = 0; j < (endIndex - 3); j++)
            {
                payload[j] = buffer[j + 3];
            }
            // XOR seeded with 1 over the bytes from index 3 up to the end marker; its low six bits
            // must be zero.
            int checksum = 1;
            for (int k = 0; k < payload.Length; k++)
            {
                checksum ^= payload[k];
            }
            checksum &= 0x3f;
            if (checksum != 0)
            {
                return true;
            }
            for (int m = 0; m < payload.Length; m++)
            {
                payload[m] = (byte)(payload[m] - 0x60);
            }
            Array.Clear(buffer, 0, buffer.Length);
            // The payload bytes, each lowered by 0x60, are copied to the start of the cleared
            // buffer except for the final one; the rest stays zero.
            for (int n = 0; n < (payload.Length - 1); n++)
            {
                buffer[n] = payload[n];
            }
            return true;
        }
    }
}
