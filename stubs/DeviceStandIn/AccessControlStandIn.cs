// A stand-in for the access-control door unit (RS485_AccessControl framing, ../shared/WIRE.md
// sections 2.3 and 5): no such unit exists on these machines. Its keys, records, status register,
// address and date-time live in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace DeviceStandIn
{
    public class AccessControlStandIn : DeviceTime
    {
        public readonly object Sync = new object();
        public TextWriter Out = Console.Out;
        public int Address = 1;
        public int Status = 511;

        /// <summary>Keys by slot (1..): 8-digit card ID and its two 9-character stamps.</summary>
        public readonly SortedDictionary<int, string> Keys = new SortedDictionary<int, string>();
        public readonly Dictionary<string, string> Passwords = new Dictionary<string, string>();

        /// <summary>Access records, 19 characters each: ID(8), status(3), MMDDHHmm.</summary>
        public readonly List<string> Records = new List<string>();
        private int _lastRead;

        /// <summary>A fault the line puts on the next frame: "parity" or "checksum".</summary>
        public string Noise;


        /// <summary>Records file: one a line, "card status month day hour minute".</summary>
        public void LoadRecords(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 6)
                    Records.Add(f[0].PadLeft(8, '0') + f[1].PadLeft(3, '0') + string.Concat(f.Skip(2)));
            }
        }

        /// <summary>A card shown at the door: the unit records it.</summary>
        public void PresentCard(long card)
        {
            lock (Sync) Records.Add(card.ToString("00000000") + "001" + Now.ToString("MMddHHmm", CultureInfo.InvariantCulture));
            Out.WriteLine("card " + card + " recorded");
        }

        /// <summary>The unit's reply frame: 01 01 01, each character + 0x60, checksum, B4.</summary>
        public static byte[] Reply(string payload)
        {
            var frame = new List<byte> { 1, 1, 1 };
            frame.AddRange(payload.Select(c => (byte)(c + 0x60)));
            frame.Add(Terminal.Checksum(frame));
            frame.Add(0xB4);
            return frame.ToArray();
        }

        /// <summary>Takes one frame off the input and answers it; false when incomplete.</summary>
        public bool Feed(List<byte> input, Action<byte[]> send)
        {
            while (input.Count > 0 && (input[0] > 0x0F || input.Count > 1 && (input[1] & 0xF0) != 0x40)) input.RemoveAt(0);
            int end = input.FindIndex(b => (b & 0xC0) == 0xC0);
            if (input.Count < 2 || end < 0) return false;
            byte[] frame = input.GetRange(0, end + 1).ToArray();
            input.RemoveRange(0, end + 1);
            lock (Sync)
            {
                if (((frame[1] & 0x0F) << 4 | frame[0]) != Address) return true;
                string noise = Noise;
                Noise = null;
                if (noise == "checksum") frame[end] ^= 0x01;
                if (noise == "parity") send(Reply("1"));
                else if (frame[end] != Terminal.Checksum(frame.Take(end))) send(Reply("2"));
                else send(Reply(Handle(Terminal.SixBit(frame.Skip(2).Take(end - 2)))));
            }
            return true;
        }

        private static string Stamp(DateTime t)
        {
            return t.ToString("MMdd", CultureInfo.InvariantCulture) + ((int)(t.DayOfWeek + 1) % 7 + 1) + t.ToString("HHmm", CultureInfo.InvariantCulture);
        }

        private string Handle(string cmd)
        {
            int slot;
            switch (cmd[0])
            {
                case 'D':
                    return (Keys.Count == 0 ? 0 : Keys.Keys.Max()).ToString("000") + Records.Count.ToString("000") + Status.ToString("000");
                case 'I':
                    Status = int.Parse(cmd.Substring(1));
                    Out.WriteLine("status register " + Status);
                    return "0";
                case 'E':
                    Address = int.Parse(cmd.Substring(1));
                    Out.WriteLine("address " + Address);
                    return "0";
                case 'G':
                    return Stamp(Now);
                case 'F':
                    DateTime set = DateTime.ParseExact(Now.Year + cmd.Substring(1, 4) + cmd.Substring(6, 4), "yyyyMMddHHmm", CultureInfo.InvariantCulture);
                    Now = set;
                    Out.WriteLine("date and time set to " + set.ToString("MM-dd HH:mm", CultureInfo.InvariantCulture));
                    return "0";
                case 'A':
                    slot = 1;
                    while (Keys.ContainsKey(slot)) slot++;
                    Keys[slot] = cmd.Substring(1);
                    Out.WriteLine("key " + slot + ": card " + long.Parse(cmd.Substring(1, 8)));
                    return slot.ToString("000");
                case 'B':
                    slot = int.Parse(cmd.Substring(1));
                    string key;
                    return Keys.TryGetValue(slot, out key) ? key : "3";
                case 'J':
                    return Keys.Remove(int.Parse(cmd.Substring(1))) ? "0" : "3";
                case 'C':
                    Keys.Clear();
                    Out.WriteLine("all keys deleted");
                    return "0";
                case 'K':
                    if (!Keys.Values.Any(k => k.StartsWith(cmd.Substring(1, 8)))) return "3";
                    Passwords[cmd.Substring(1, 8)] = cmd.Substring(9).TrimEnd('?');
                    return "0";
                case 'H':
                    _lastRead = Math.Min(2, Records.Count);
                    return (Records.Count.ToString("000") + string.Concat(Records.Take(2))).PadRight(43, '0');
                case 'M':
                    Records.RemoveRange(0, _lastRead);
                    _lastRead = 0;
                    return "0";
            }
            return "3";
        }

        public void Serve(Socket socket)
        {
            Program.ServeFrames(socket, Feed);
        }
    }
}
