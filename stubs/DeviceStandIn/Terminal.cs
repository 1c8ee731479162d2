// A stand-in for the clock hardware: the frames the clock sends and the terminal character set it
// shows, written from what the library sends and reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DeviceStandIn
{
    public static class Terminal
    {
        public static readonly Encoding Cp1252 = Encoding.GetEncoding(1252);

        private static byte Xor(string x)
        {
            return (byte)x.Aggregate(0, (k, c) => k ^ (byte)c);
        }

        private static byte[] Frame(string x, byte k, bool cr)
        {
            var bytes = new byte[] { 1, 1, 1 }.Concat(Cp1252.GetBytes(x)).Concat(new[] { k });
            return (cr ? bytes.Concat(new byte[] { 0x0D }) : bytes).ToArray();
        }

        /// <summary>F(x): the clock's framed reply; a zero XOR is sent as 0x40.</summary>
        public static byte[] F(string x)
        {
            byte k = Xor(x);
            return Frame(x, k == 0 ? (byte)0x40 : k, true);
        }

        /// <summary>R(x): a record, with the plain XOR.</summary>
        public static byte[] R(string x)
        {
            return Frame(x, Xor(x), true);
        }

        /// <summary>C(x): a PC-check record pushed to the host, no CR.</summary>
        public static byte[] C(string x)
        {
            byte k = Xor(x);
            return Frame(x, k == 0 || k == 0x0A || k == 0x0D || k == 0x1A ? (byte)(k + 0x40) : k, false);
        }

        /// <summary>B(x): plain text and CR.</summary>
        public static byte[] B(string x)
        {
            return Cp1252.GetBytes(x + "\r");
        }

        /// <summary>The RS485 framings' checksum byte (11xxxxxx): the XOR of the bytes before it.</summary>
        public static byte Checksum(IEnumerable<byte> bytes)
        {
            return (byte)(0xC0 | (bytes.Aggregate(0, (x, b) => x ^ b) & 0x3F));
        }

        /// <summary>The RS485 framings' 6-bit characters back to text.</summary>
        public static string SixBit(IEnumerable<byte> bytes)
        {
            return new string(bytes.Select(b => (char)((b & 0x3F) + 0x20)).ToArray());
        }

        /// <summary>Hex nibbles ('0'..'?') back to characters.</summary>
        public static string FromNibbles(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i + 1 < s.Length; i += 2)
                sb.Append((char)(((s[i] - 0x30) << 4) | (s[i + 1] - 0x30)));
            return sb.ToString();
        }

        // Terminal code points 0x80.. and the letters they show (each letter has one to four shapes).
        private static readonly string Letters =
            "0123456789???آئءااببپپتتثثججچچححخخدذرزژسسششصصضضط" + // 0x80-0xAF
            new string('?', 0x30) +                                  // 0xB0-0xDF
            "ظععععغغغغففققککگگل?لممننوهههییی?";                      // 0xE0-0xFF

        /// <summary>Terminal text back to the text a person reads (right to left, digit runs kept).</summary>
        public static string ToText(string terminal)
        {
            var sb = new StringBuilder();
            foreach (char c in terminal)
                sb.Append(c >= 0x80 && c - 0x80 < Letters.Length ? Letters[c - 0x80] : c);
            return Reverse(sb.ToString());
        }

        private static string Reverse(string text)
        {
            var sb = new StringBuilder();
            for (int i = text.Length - 1; i >= 0; i--)
            {
                int end = i;
                while (i >= 0 && char.IsDigit(text[i]) && text[i] < 0x80) i--;
                if (end != i)
                {
                    sb.Append(text, i + 1, end - i);
                    i++;
                    continue;
                }
                sb.Append(text[i]);
            }
            return sb.ToString();
        }

        /// <summary>A field sent as nibbles of terminal text.</summary>
        public static string NibbleText(string s)
        {
            return ToText(FromNibbles(s)).Trim();
        }
    }
}
