using System;
using System.IO;
using System.Threading;
using DeviceStandIn;
using TorleTor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorleTor.Tests
{
    /// <summary>Starts device stand-ins, each on a loopback address of its own.</summary>
    internal static class Devices
    {
        private static int _next = 1;

        public static string NextAddress()
        {
            return "127.0.1." + Interlocked.Increment(ref _next);
        }

        /// <summary>A clock stand-in with the given records file lines, its date 2024-03-20 10:00.</summary>
        public static ClockStandIn Clock(out string ip, out TibboStandIn module, params string[] records)
        {
            ip = NextAddress();
            var clock = new ClockStandIn { Out = TextWriter.Null };
            clock.Now = new DateTime(2024, 3, 20, 10, 0, 0);
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, records);
            clock.LoadRecords(path);
            module = Program.ServeClock(clock, System.Net.IPAddress.Parse(ip), 1001);
            return clock;
        }

        public static ClockStandIn Clock(out string ip, params string[] records)
        {
            TibboStandIn module;
            return Clock(out ip, out module, records);
        }

        public static Connection Tcp(string ip)
        {
            return ConnectionFactory.CreateTCPIPConnection(ip, 1001, 0, 1500, 1000);
        }
    }
}
