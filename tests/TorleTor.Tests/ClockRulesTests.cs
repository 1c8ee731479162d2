/*
 * Checks the parsing and protocol rules that Clock's jobs rely on, mostly without a device. It
 * covers how a record's year is chosen from the reading date and the calendar, how the protocol
 * classes trim noise and refuse short or broken packets, and which exception each kind of bad
 * record raises. Two tests do connect: one where a bad record keeps throwing until it is released,
 * and one where a bare TcpListener answers every packet with ERR.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DeviceStandIn;
using TorleTor;
using Xunit;

namespace TorleTor.Tests
{
    /// <summary>The rules the clock's jobs rest on: record years, bad records, refused replies.</summary>
    public class ClockRulesTests
    {
        /// <summary>
        /// The text is passed through Terminal.R and read back as a code-page-1252 string, the form
        /// the Parse methods below take.
        /// </summary>
        internal static string Record(string x)
        {
            return Terminal.Cp1252.GetString(Terminal.R(x));
        }

        [Fact]
        public void RecordTakesTheClockYearOrTheOneBeforeAcrossNewYearOrTheClockCentury()
        {
            // A record with no year in it, for month 12, day 20, at 17:00.
            string december = Record("00001234122017001302B");

            // Read on 2024-01-05, a December record cannot be later than the clock's date, so it
            // takes the year before, 2023; read on 2024-12-25, it keeps 2024.
            Assert.Equal(new DateTime(2023, 12, 20, 17, 0, 0), ClockRecord.Parse(december, new DateTime(2024, 1, 5), DateType.Christ, false).DateTime);
            Assert.Equal(new DateTime(2024, 12, 20, 17, 0, 0), ClockRecord.Parse(december, new DateTime(2024, 12, 25), DateType.Christ, false).DateTime);
            // Solar: month 12 (Esfand) read in month 1 (Farvardin) 1403 belongs to 1402.
            Assert.Equal(new DateTime(2024, 3, 10, 17, 0, 0), ClockRecord.Parse(december, new DateTime(2024, 3, 25), DateType.Solar, false).DateTime);
            // A long record holds a two-digit year: the century is the clock's.
            Assert.Equal(new DateTime(2023, 12, 20, 17, 0, 0), ClockRecord.Parse(Record("0000001234" + "23122017001302B" + "00000000"), new DateTime(2024, 1, 5), DateType.Christ, false).DateTime);
            Assert.Equal(new DateTime(2024, 3, 10, 17, 0, 0), ClockRecord.Parse(Record("0000001234" + "02122017001302B" + "00000000"), new DateTime(2024, 3, 25), DateType.Solar, false).DateTime);
        }

        [Fact]
        public void RepliesAreCutFromTheirNoiseAndShortOnesRefused()
        {
            byte[] reply = Terminal.Cp1252.GetBytes("OOK");
            int length = reply.Length;
            // FilterNoises works on the buffer in place and shortens length, turning OOK into OK.
            new RS485().FilterNoises(reply, ref length);
            Assert.Equal("OK", Terminal.Cp1252.GetString(reply, 0, length));

            // A reply with no packet data gives an empty string, not an exception.
            Assert.Equal(string.Empty, new RS485().GetPacketData("OK"));
            byte[] truncated = { 0x41, 0x42 };
            // Two bytes are too few to decode: DecodePacket returns false.
            Assert.False(new RS485_GPS().DecodePacket(ref truncated));
            // An @ followed by twelve NUL characters is refused as a record.
            Assert.Throws<InvalidRecordException>(() => SensorRecordEx.Parse("@" + new string('\0', 12)));
            // PC-check records may come one a line: the piece after the last CR is no record.
            Assert.Single(PCCheckRecord.Parse(1, Terminal.Cp1252.GetString(Terminal.C("01000012340320100000" + "03")) + "\r", new DateTime(2024, 3, 20), DateType.Christ));
        }

        [Fact]
        public void BadRecordsThrowAndTheThirdBadReadReleasesTheRecord()
        {
            // Replacing A with B breaks the record as a whole; month 13 gives a readable record
            // with bad data, which raises the other exception type.
            Assert.Throws<InvalidRecordException>(() => ClockRecord.Parse(Record("00001234031508300403A").Replace('A', 'B')));
            Assert.Throws<InvalidDataInRecordException>(() => ClockRecord.Parse(Record("00001234131508300403A")));

            string ip;
            // The first record has month 13; Clock keeps throwing on it, and after the third
            // failure it releases it and reads the next record.
            Devices.Clock(out ip, "9999 13 15 08 30 00 00 A", "1234 03 15 08 30 04 03 A");
            var clock = new Clock(Devices.Tcp(ip), ProtocolType.RS485, 1, ProtocolType.Suprema);
            for (int i = 0; i < 3; i++)
                Assert.Throws<InvalidDataInRecordException>(() => clock.GetRecord());
            Assert.Equal(1234, clock.GetRecord().ID);
        }

        [Fact]
        public void DayMealsAreRefusedWhenTheClockAnswersOtherwise()
        {
            // A listener on a fresh address at port 1001, the port Devices.Tcp connects to, that
            // answers every received chunk with Terminal.F("ERR").
            string ip = Devices.NextAddress();
            var listener = new TcpListener(IPAddress.Parse(ip), 1001);
            listener.Start();
            new Thread(() =>
            {
                Socket socket = listener.AcceptSocket();
                var buffer = new byte[256];
                while (socket.Receive(buffer) > 0) socket.Send(Terminal.F("ERR"));
            }) { IsBackground = true }.Start();
            var clock = new RestaurantClock(Devices.Tcp(ip), ProtocolType.RS485, 1, ProtocolType.Suprema);

            // An answer other than the expected one makes SendDayMealsData return false instead of
            // throwing.
            Assert.False(clock.SendDayMealsData(new RestaurantDayMealsData("A", DayOfWeek.Monday)));
        }
    }
}
