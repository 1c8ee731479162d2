// A stand-in for a bus of GPS trackers (RS485_GPS framing, ../shared/WIRE.md sections 2.4 and 6):
// no tracker exists on these machines. Each tracker's ID, delay, tag, version and track points
// live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace DeviceStandIn
{
    public class Tracker
    {
        public int Id, Delay, Tag, Version = 1;
        public bool GpsOn = true, ProgramMode, ShutDown;
        public int Resets, ClockResets;
        public readonly List<string> Records = new List<string>();
    }

    public class GpsBusStandIn
    {
        public const int Broadcast = 4095;

        public readonly object Sync = new object();
        public TextWriter Out = Console.Out;
        public readonly SortedDictionary<int, Tracker> Trackers = new SortedDictionary<int, Tracker>();

        /// <summary>Records file: one a line, "address record", the record in the form GPSRecord parses.</summary>
        public void LoadRecords(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                Tracker tracker;
                if (f.Length == 2 && Trackers.TryGetValue(int.Parse(f[0]), out tracker)) tracker.Records.Add(f[1]);
            }
        }

        /// <summary>A frame from a tracker: its address in two bytes, 6-bit characters, checksum.</summary>
        public static byte[] Frame(int address, string data)
        {
            var frame = new List<byte> { (byte)((address >> 6) & 0x3F), (byte)(0x40 | (address & 0x3F)) };
            frame.AddRange(data.Select(c => (byte)(((c - 0x20) & 0x3F) | 0x80)));
            frame.Add(Terminal.Checksum(frame));
            return frame.ToArray();
        }

        /// <summary>Takes one host frame off the input and answers it; false when incomplete.</summary>
        public bool Feed(List<byte> input, Action<byte[]> send)
        {
            while (input.Count > 1 && ((input[0] & 0xC0) != 0 || (input[1] & 0xC0) != 0x40)) input.RemoveAt(0);
            int end = input.FindIndex(b => (b & 0xC0) == 0xC0);
            if (input.Count < 2 || end < 0) return false;
            byte[] frame = input.GetRange(0, end + 1).ToArray();
            input.RemoveRange(0, end + 1);
            int address = (frame[0] & 0x3F) << 6 | (frame[1] & 0x3F);
            string cmd = Terminal.SixBit(frame.Skip(2).Take(end - 2));
            lock (Sync)
            {
                if (frame[end] != Terminal.Checksum(frame.Take(end))) return true;
                if (address == Broadcast && cmd == "B")
                {
                    foreach (var t in Trackers) send(Frame(t.Key, t.Value.Id.ToString("X3")));
                    return true;
                }
                string reply = null;
                foreach (var t in Trackers.Where(t => address == Broadcast || t.Key == address).ToList())
                {
                    string answer = Handle(t.Key, t.Value, cmd);
                    if (reply == null && answer != null) send(Frame(t.Key, reply = answer));
                }
            }
            return true;
        }

        private string Handle(int address, Tracker t, string cmd)
        {
            Out.WriteLine("tracker " + address + ": " + cmd);
            switch (cmd)
            {
                case "PRR": return t.Id.ToString("X3");
                case "PRE": return t.Delay.ToString("X2");
                case "PRU": return (t.Tag / 100000).ToString("X2") + (t.Tag % 100000).ToString("X4");
                case "PRV": return t.Version.ToString("X2");
                case "O": t.Resets++; return "O";
                case "F": t.GpsOn = false; return "O";
                case "ZERO": t.ClockResets++; return "Z";
                case "D": return "G";
                case "WPRO": t.ProgramMode = true; return "W";
                case "PRO": t.ShutDown = true; return null;
                case "C": return t.Records.Count == 0 ? "N" : "C" + t.Records[0];
                case "I":
                    if (t.Records.Count == 0) return "N";
                    t.Records.RemoveAt(0);
                    return "O";
            }
            if (cmd.StartsWith("PRS")) t.Id = Convert.ToInt32(cmd.Substring(3), 16);
            else if (cmd.StartsWith("PRD")) t.Delay = Convert.ToInt32(cmd.Substring(3), 16);
            else if (cmd.StartsWith("PRT")) t.Tag = Convert.ToInt32(cmd.Substring(3, 2), 16) * 100000 + Convert.ToInt32(cmd.Substring(5), 16);
            else if (cmd.StartsWith("PRL")) t.Version = Convert.ToInt32(cmd.Substring(3), 16);
            else return null;
            return cmd.StartsWith("PRL") ? "L" : "O";
        }

        public void Serve(Socket socket)
        {
            Program.ServeFrames(socket, Feed);
        }
    }
}
