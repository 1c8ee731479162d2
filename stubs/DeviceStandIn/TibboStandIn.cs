// A stand-in for the Tibbo DS network module in front of a device: no such module exists on these
// machines. It answers the UDP commands of port 32767 from its state in memory.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace DeviceStandIn
{
    public class TibboStandIn
    {
        public readonly object Sync = new object();
        public string Mac = "0.36.119.80.35.217";
        public int DataPort;
        public string Owner = "owner";
        public string DeviceName = "DS01";
        public string Password = "";
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string> { { "SBR", "3" } };
        public int Resets;

        /// <summary>A protected module lets a device's traffic pass only after the in-band login.</summary>
        public bool Protected;
        public bool LoggedIn;
        public int DataConnections;

        private static readonly int[] BaudRates = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200, 150, 300, 600, 28800 };

        /// <summary>The serial baud rate toward the device.</summary>
        public int BaudRate
        {
            get { lock (Sync) return BaudRates[int.Parse(Settings["SBR"])]; }
        }
        private readonly UdpClient _udp;

        public TibboStandIn(IPAddress address, int dataPort)
        {
            DataPort = dataPort;
            _udp = new UdpClient(new IPEndPoint(address, 32767));
        }

        public void Run()
        {
            while (true)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = _udp.Receive(ref from);
                }
                catch (Exception)
                {
                    return;
                }
                string reply = Handle(Terminal.Cp1252.GetString(data));
                if (reply != null)
                {
                    byte[] bytes = Terminal.Cp1252.GetBytes(reply);
                    _udp.Send(bytes, bytes.Length, from);
                }
            }
        }

        public string Handle(string cmd)
        {
            lock (Sync)
            {
                // Status: programming (U while logged in over UDP), no error, manual IP, data link (C while a host is connected).
                if (cmd == "X")
                    return "A" + Mac + "/" + DataPort + "/*" + (LoggedIn ? 'U' : '*') + "*M" + (DataConnections > 0 ? 'C' : '*') + "/**/" + Owner + "/" + DeviceName;
                if (cmd.StartsWith("L"))
                {
                    LoggedIn = cmd.Substring(1) == Password;
                    return LoggedIn ? "A" : "D";
                }
                if (!LoggedIn) return "D";
                if (cmd == "O")
                {
                    LoggedIn = false;
                    return "A";
                }
                if (cmd == "GBR") return "A" + Settings["SBR"];
                if (cmd == "E")
                {
                    // It restarts at once, with no answer.
                    Resets++;
                    LoggedIn = false;
                    Console.WriteLine("network module restarted");
                    return null;
                }
                if (cmd.StartsWith("SPW"))
                {
                    Password = cmd.Substring(3);
                    return "A";
                }
                if (cmd.Length > 3 && cmd[0] == 'S')
                {
                    Settings[cmd.Substring(0, 3)] = cmd.Substring(3);
                    Console.WriteLine("network module " + cmd.Substring(0, 3) + " = " + cmd.Substring(3));
                    return "A";
                }
                return "C";
            }
        }
    }
}
