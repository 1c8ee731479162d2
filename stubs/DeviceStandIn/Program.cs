// A stand-in for the hardware the library drives (no device exists on these machines):
//   DeviceStandIn.exe clock [--address 127.0.0.1] [--port 1001] [--trt 1] [--records FILE] [--solar]
// plays a clock (with its fingerprint module) on TCP and the Tibbo DS module in front of it on UDP
// port 32767 of the same address;
//   DeviceStandIn.exe sensor [--address 127.0.0.1] [--port 1001]
// plays a fingerprint module alone the same way;
//   DeviceStandIn.exe access [--address 127.0.0.1] [--port 1001] [--unit 1] [--records FILE]
// plays an access-control unit at RS485 address --unit;
//   DeviceStandIn.exe gps --trackers 1,7 [--address 127.0.0.1] [--port 1001] [--records FILE]
// a bus of GPS trackers; bus-charger / parkometer [--address] [--port] [--records FILE] the two
// chargers. A clock also takes --modem PORT [--busy NUMBER]: a modem in front of it on that port.
// Console lines: "card N" presents a card (to the clock or the door unit), "finger N" puts finger
// N on the module's sensor, "noise parity|checksum" spoils the unit's next frame; "quit" ends.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            var options = new Dictionary<string, string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--")) continue;
                bool flag = i + 1 >= args.Length || args[i + 1].StartsWith("--");
                options[args[i].Substring(2)] = flag ? "" : args[++i];
            }
            string mode = args.Length > 0 ? args[0] : "";
            var modes = new[] { "clock", "sensor", "access", "gps", "bus-charger", "parkometer" };
            if (Array.IndexOf(modes, mode) < 0)
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe " + string.Join("|", modes) +
                                        " [--address A] [--port P] [--records FILE] [--trt N] [--solar] [--modem PORT] [--busy NUMBER] [--unit N] [--trackers A,B]");
                return 2;
            }

            string value;
            IPAddress address = IPAddress.Parse(options.TryGetValue("address", out value) ? value : "127.0.0.1");
            int port = options.TryGetValue("port", out value) ? int.Parse(value) : 1001;
            var clock = new ClockStandIn { Solar = options.ContainsKey("solar") };
            FingerprintModule module = clock.Fpm;
            var unit = new AccessControlStandIn();
            if (mode == "sensor")
            {
                Serve(null, module, address, port);
                Console.WriteLine("fingerprint module at " + address + ":" + port + "; network module on UDP " + address + ":32767");
            }
            else if (mode == "access")
            {
                if (options.TryGetValue("unit", out value)) unit.Address = int.Parse(value);
                if (options.TryGetValue("records", out value)) unit.LoadRecords(value);
                Accept(address, port, unit.Serve);
                Console.WriteLine("access-control unit " + unit.Address + " at " + address + ":" + port + ", " + unit.Records.Count + " records");
            }
            else if (mode == "gps")
            {
                var bus = new GpsBusStandIn();
                foreach (string tracker in (options.TryGetValue("trackers", out value) ? value : "1").Split(','))
                    bus.Trackers[int.Parse(tracker)] = new Tracker { Id = int.Parse(tracker) };
                if (options.TryGetValue("records", out value)) bus.LoadRecords(value);
                Accept(address, port, bus.Serve);
                Console.WriteLine("GPS trackers " + string.Join(",", bus.Trackers.Keys) + " at " + address + ":" + port);
            }
            else if (mode != "clock")
            {
                var charger = new ChargerStandIn { Parkometer = mode == "parkometer" };
                if (options.TryGetValue("records", out value)) charger.LoadRecords(value);
                Accept(address, port, charger.Serve);
                Console.WriteLine(mode + " at " + address + ":" + port + ", " + charger.Records.Count + " records");
            }
            else
            {
                if (options.TryGetValue("trt", out value)) clock.Address = int.Parse(value);
                if (options.TryGetValue("records", out value)) clock.LoadRecords(value);
                TibboStandIn tibbo = ServeClock(clock, address, port);
                Console.WriteLine("clock at " + address + ":" + port + " (RS485 address " + clock.Address + "), " +
                                  clock.Memory.Count + " records; network module on UDP " + address + ":32767");
                if (options.TryGetValue("modem", out value))
                {
                    var modem = new ModemStandIn();
                    if (options.ContainsKey("busy")) modem.Busy.Add(options["busy"]);
                    ServeModem(modem, clock, tibbo, address, int.Parse(value));
                    Console.WriteLine("modem in front of the clock at " + address + ":" + value);
                }
            }

            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                long number = 0;
                bool numbered = words.Length == 2 && long.TryParse(words[1], out number);
                if (numbered && words[0] == "card" && mode == "clock")
                    clock.PresentCard(number);
                else if (numbered && words[0] == "card" && mode == "access")
                    unit.PresentCard(number);
                else if (numbered && words[0] == "finger" && mode != "access")
                    module.PutFinger((int)number);
                else if (words.Length == 2 && words[0] == "noise" && mode == "access")
                    unit.Noise = words[1];
                else if (words.Length > 0)
                    Console.WriteLine("commands: card N, finger N, noise parity|checksum, quit");
            }
            if (line == null) Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Serves the clock on TCP and its network module on UDP; returns the network module.</summary>
        public static TibboStandIn ServeClock(ClockStandIn clock, IPAddress address, int port)
        {
            return Serve(clock, clock.Fpm, address, port);
        }

        /// <summary>Serves a clock and its fingerprint module, or the module alone (clock null).</summary>
        public static TibboStandIn Serve(ClockStandIn clock, FingerprintModule fpm, IPAddress address, int port)
        {
            var module = new TibboStandIn(address, port);
            if (clock != null) clock.Module = module;
            Background(module.Run);
            Accept(address, port, socket => new ClockSession(clock, fpm, module, socket).Run());
            return module;
        }

        /// <summary>Serves a modem in front of the clock on TCP.</summary>
        public static void ServeModem(ModemStandIn modem, ClockStandIn clock, TibboStandIn tibbo, IPAddress address, int port)
        {
            Accept(address, port, socket => modem.Serve(socket, new ClockSession(clock, clock.Fpm, tibbo, socket)));
        }

        /// <summary>Serves a device of one kind per connection on TCP.</summary>
        public static void Accept(IPAddress address, int port, Action<Socket> serve)
        {
            var listener = new TcpListener(address, port);
            listener.Start();
            Background(() =>
            {
                while (true)
                {
                    Socket socket = listener.AcceptSocket();
                    socket.NoDelay = true;
                    Background(() => serve(socket));
                }
            });
        }

        /// <summary>One host connection: each whole frame the device takes off the input is answered.</summary>
        public static void ServeFrames(Socket socket, Func<List<byte>, Action<byte[]>, bool> feed)
        {
            var input = new List<byte>();
            var buffer = new byte[1024];
            Action<byte[]> send = data => socket.Send(data);
            try
            {
                int n;
                while ((n = socket.Receive(buffer)) > 0)
                {
                    for (int i = 0; i < n; i++) input.Add(buffer[i]);
                    while (feed(input, send)) { }
                }
            }
            catch (Exception)
            {
            }
            socket.Close();
        }

        private static void Background(ThreadStart start)
        {
            new Thread(start) { IsBackground = true }.Start();
        }
    }
}
