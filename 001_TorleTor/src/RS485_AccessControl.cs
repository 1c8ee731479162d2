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
            byte[] b = new byte[command.Length + 3 + (command.Length > 1 ? 0 : 0)];

            // The address is split across two header bytes: the low 4 bits go in byte 0, and the
            // high bits are ORed with 64 in byte 1. Address 0x25 gives 0x05, 0x42.
            b[0] = (byte)((15 & this.Address));
            b[1] = (byte)(64 | (this.Address >> 4));

            for (int i = 0; i < command.Length; i++)
            {
                b[i + 2] = MultiCmd(command.Substring(i, 1));
            }
            // The checksum goes in the last byte; the array has exactly 2 header bytes, one byte
            // per command character, and 1 checksum byte.
            b[command.Length + 2] = MultiCheckSum(b);
            return b;
        }

        public override bool DecodePacket(ref byte[] buffer)
        {
            // A reply is decoded only when it starts with three 1 bytes and contains 0xB4. The
            // payload sits between byte 3 and the last 0xB4. Other buffers are left untouched, and
            // true is always returned.
            if (!(buffer[0] == 1 & buffer[1] == 1 & buffer[2] == 1))
            {
                return true;
            }
            bool flag = false;
            int num2 = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                if (buffer[i] == 0xb4)
                {
                    flag = true;
                    num2 = i;
                }
            }
            if (!flag)
            {
                return true;
            }
            byte[] buffer2 = new byte[num2 - 3];
            for (int j = 0; j < (num2 - 3); j++)
            {
                buffer2[j] = buffer[j + 3];
            }
            int num4 = 1;
            for (int k = 0; k < buffer2.Length; k++)
            {
                num4 ^= buffer2[k];
            }
            // The XOR of the payload, seeded with 1 and masked to 6 bits, must be zero for the
            // bytes to be decoded.
            num4 &= 0x3f;
            if (num4 != 0)
            {
                return true;
            }
            for (int m = 0; m < buffer2.Length; m++)
            {
                // Each payload byte is offset by 0x60 on the wire. The final byte, the checksum,
                // is not copied back into the buffer.
                buffer2[m] = (byte)(buffer2[m] - 0x60);
            }
            byte[] buffer3 = new byte[buffer.Length];
            buffer3.CopyTo(buffer, 0);
            for (int n = 0; n < (buffer2.Length - 1); n++)
            {
                buffer[n] = buffer2[n];
            }
            return true;
        }
    }
}
