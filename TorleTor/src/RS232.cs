/*
 * Frames commands for the serial link and strips the end byte from replies. A multi-character
 * command is sent with one end byte added, and a single character becomes a control code.
 * FilterNoises hands received bytes to the shared BRIRARIA filter.
 */
using System.Text;

namespace TorleTor
{
    public class RS232 : Protocol
    {
        public override byte[] EncodePacket(string command)
        {
            // One extra byte holds the end byte, except for one-character commands; an empty
            // command gets a zero-length array and then throws IndexOutOfRangeException at
            // command[0].
            var packet = new byte[command.Length + (command.Length > 1 ? 1 : 0)];

            if (command.Length == 1)
            {
                // Subtracting 64 gives a control code: 'A' (0x41) becomes 0x01.
                packet[0] = (byte)(Encoding.GetEncoding(1252).GetBytes(command)[0] - 64); //'@';
            }
            else
            {
                for (int i = 0; i < command.Length; i++)
                {
                    // The cast keeps only the low 8 bits of each char.
                    packet[i] = (byte)command[i];
                }

                // Commands starting with 'T' end with 0x14; all others end with a carriage return.
                if (command[0] == 'T')
                {
                    packet[packet.Length - 1] = 0x14;
                }
                else
                {
                    packet[packet.Length - 1] = 0x0d;
                }
            }

            return packet;
        }

        public override void FilterNoises(byte[] Buf, ref int dataLength)
        {
            Logger.Log("Debug", System.Diagnostics.TraceEventType.Information, 1, "RS232 BFN=" + Encoding.GetEncoding(1252).GetString(Buf, 0, dataLength < 50 ? dataLength : 50));
            BRIRARIAFilterNoises(Buf, ref dataLength, false);
            Logger.Log("Debug", System.Diagnostics.TraceEventType.Information, 1, "RS232 AFN=" + Encoding.GetEncoding(1252).GetString(Buf, 0, dataLength < 50 ? dataLength : 50));
        }

        public override string GetPacketData(string packet)
        {
            if (string.IsNullOrEmpty(packet))
            {
                return string.Empty;
            }
            else if (packet.Length == 1)
            {
                return packet;
            }
            else
            {
                // Drops the last character; a one-character packet is returned whole.
                return packet.Substring(0, packet.Length - 1);
            }
        } 
    }
}
