/*
 * Frames commands as packets with a fixed header, an additive checksum and a footer, and checks
 * incoming packets by the same checksum. EncodePacket turns a hex string into bytes, two
 * characters per byte. DecodePacket recomputes the sum over the first 11 bytes and compares it
 * with byte 11.
 */
using System;


namespace TorleTor
{
    public class ProtocolSuprema : Protocol
    {
      

        public override bool DecodePacket(ref byte[] buffer)
        {
            // A buffer shorter than header, ten body bytes, checksum and footer is rejected before
            // any indexing.
            if (buffer.Length < 13)
            {
                
                return false;
            }
            byte csum = 0;
            // The byte accumulator wraps on overflow, so the sum is already modulo 256; for
            // example 0x40 + 0xC0 gives 0.
            for (int i = 0; i < 11; i++)
            {
                csum += buffer[i];
            }
            if (csum % 256 != buffer[11])
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// adds header to a command, adds checksum and footer
        //Header =0x40
        //CheckSum = [all bytes]%256
        //Footer = 0x0a
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public override byte[] EncodePacket(string command)
        {
            //every 2 character is 1 byte
            byte[] packet = new byte[command.Length / 2 + 3];
            //header
            packet[0] = 0x40;
            // The command must hold at least 20 hex characters, or Substring throws.
            packet[1] = Convert.ToByte(command.Substring(0, 2), 16);
            packet[2] = Convert.ToByte(command.Substring(2, 2), 16);
            packet[3] = Convert.ToByte(command.Substring(4, 2), 16);
            packet[4] = Convert.ToByte(command.Substring(6, 2), 16);
            packet[5] = Convert.ToByte(command.Substring(8, 2), 16);
            packet[6] = Convert.ToByte(command.Substring(10, 2), 16);
            packet[7] = Convert.ToByte(command.Substring(12, 2), 16);
            packet[8] = Convert.ToByte(command.Substring(14, 2), 16);
            packet[9] = Convert.ToByte(command.Substring(16, 2), 16);
            packet[10] = Convert.ToByte(command.Substring(18, 2), 16);

            byte chk = 0;
            for (int i = 0; i < 11; i++)
            {
                chk += packet[i];
            }

            chk =Convert.ToByte( chk % 256);
            packet[11] = chk;             

            packet[12] = 0x0a;

            // Hex pairs beyond the first 20 characters are placed after the footer, from byte 13
            // onward, and are outside the checksum; a 24-character command gives a 15-byte packet.
            if (command.Length > 20)
            {
                int ctr = 13;
                for (int i = 20; i < command.Length; i+=2)
                {
                    packet[ctr++] = Convert.ToByte(command.Substring(i, 2), 16);
                }
            }

            return packet;
        }
        
    }
}
