/*
 * Helpers that start a ClockStandIn with its network module on a new loopback address, write
 * record files, connect over TCP to port 1001, and link a pseudo-terminal to a TCP port through
 * socat. Addresses come from a shared counter, and tests run one after another under the assembly
 * attribute below.
 */
using System;
using System.Diagnostics;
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
            // Interlocked keeps two callers from getting the same address.
            return "127.0.1." + Interlocked.Increment(ref _next);
        }

        /// <summary>A temporary file holding the given lines.</summary>
        public static string WriteFile(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            return path;
        }

        /// <summary>A clock stand-in with the given records file lines, its date 2024-03-20 10:00.</summary>
        public static ClockStandIn Clock(out string ip, out TibboStandIn module, params string[] records)
        {
            ip = NextAddress();
            var clock = new ClockStandIn { Out = TextWriter.Null };
            clock.Now = new DateTime(2024, 3, 20, 10, 0, 0);
            // An empty records array still writes an empty file, so the device starts with no
            // records.
            clock.LoadRecords(WriteFile(records));
            // ServeClock serves the device at port 1001 on this address and returns its module.
            module = Program.ServeClock(clock, System.Net.IPAddress.Parse(ip), 1001);
            return clock;
        }

        public static ClockStandIn Clock(out string ip, params string[] records)
        {
            TibboStandIn module;
            return Clock(out ip, out module, records);
        }

        /// <summary>A pseudo-terminal linked as COM{port} in the current folder and joined to a stand-in's TCP port.</summary>
        public static IDisposable SerialPort(int port, string ip, int tcpPort)
        {
            string link = Path.Combine(Environment.CurrentDirectory, "COM" + port);
            // An old link is removed first so that the wait below sees only the new one.
            File.Delete(link);
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + link + " tcp:" + ip + ":" + tcpPort) { UseShellExecute = false });
            // The wait is at most 50 × 100 ms = 5 s, and it returns even if the link never
            // appears.
            for (int i = 0; i < 50 && !File.Exists(link); i++) Thread.Sleep(100);
            return new Stopper(socat, link);
        }

        private class Stopper : IDisposable
        {
            private readonly Process _process;
            private readonly string _link;

            public Stopper(Process process, string link)
            {
                _process = process;
                _link = link;
            }

            public void Dispose()
            {
                // socat is stopped and waited for before the link is deleted.
                _process.Kill();
                _process.WaitForExit();
                File.Delete(_link);
            }
        }

        public static Connection Tcp(string ip)
        {
            // Port 1001 with a 1500 ms read timeout; the 0 and the 1000 are passed as they stand.
            return ConnectionFactory.CreateTCPIPConnection(ip, 1001, 0, 1500, 1000);
        }
    }
}
