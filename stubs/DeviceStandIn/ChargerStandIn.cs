// A stand-in for the bus ticket charger and the parking-meter card charger (RS232, ../shared/WIRE.md
// section 7): no such device exists on these machines. Charge records and the date-time live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;

namespace DeviceStandIn
{
    public class ChargerStandIn : DeviceTime
    {
        public readonly object Sync = new object();
        public TextWriter Out = Console.Out;

        /// <summary>True for the parking-meter charger, false for the bus ticket charger.</summary>
        public bool Parkometer;
        public readonly List<string> Records = new List<string>();


        /// <summary>
        /// Records file, one a line. Bus: "card chargeCard seller value yy MM dd HH mm" (value in
        /// decimal, date Solar). Parking meter: the record as the charger shows it,
        /// "D:1404/02/13T:08:30:15S:12345M:77CC:50000L:1000#".
        /// </summary>
        public void LoadRecords(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (Parkometer && f.Length == 1)
                    Records.Add(f[0]);
                else if (!Parkometer && f.Length == 9)
                    Records.Add(long.Parse(f[0]).ToString("00000000") + long.Parse(f[1]).ToString("00000000") + long.Parse(f[2]).ToString("00000000") +
                                long.Parse(f[3]).ToString("X8") + string.Concat(f.Skip(4)));
            }
        }

        private byte[] Handle(char cmd)
        {
            switch (cmd)
            {
                case 'A':
                    return Terminal.Cp1252.GetBytes(Records.Count == 0 ? "1" : "0");
                case 'C':
                    if (Records.Count == 0) return null;
                    if (Parkometer) return Terminal.Cp1252.GetBytes(Records[0].PadRight(70));
                    return Terminal.R(Records[0]);
                case 'I':
                    if (Records.Count > 0) Records.RemoveAt(0);
                    Out.WriteLine("record released, " + Records.Count + " left");
                    return Terminal.Cp1252.GetBytes("G");
                case 'E':
                    return Terminal.Cp1252.GetBytes("\x01\x01\x01" + Date(true) + "\r");
            }
            return null;
        }

        /// <summary>Takes one command off the input and answers it: one letter sent as one byte (letter - 0x40).</summary>
        public bool Feed(List<byte> input, Action<byte[]> send)
        {
            if (input.Count == 0) return false;
            byte b = input[0];
            input.RemoveAt(0);
            if (b == 0 || b >= 0x20) return true;
            byte[] reply;
            lock (Sync) reply = Handle((char)(b + 0x40));
            if (reply != null) send(reply);
            return true;
        }

        public void Serve(Socket socket)
        {
            Program.ServeFrames(socket, Feed);
        }
    }
}
