/*
 * Tests reach devices through serial ports. Devices.SerialPort joins a numbered port to a TCP
 * address where a ClockStandIn, ModemStandIn, GpsBusStandIn or ChargerStandIn is served. The
 * client classes then open that port by number. Each test uses its own port number and address so
 * no two tests share a line, and the using block removes the join when the test ends. Checks
 * compare what the client reads or sets with the fields of the object being served.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using DeviceStandIn;
using TorleTor;
using Xunit;

namespace TorleTor.Tests
{
    /// <summary>Devices on serial ports: pseudo-terminals joined to the stand-ins.</summary>
    public class SerialTests
    {
        [Fact]
        public void ClockAnswersOverASerialPort()
        {
            string ip;
            // The clock is given two records; they should come back as IDs 1234 and 5678, in that
            // order.
            Devices.Clock(out ip, "00001234 03 15 08 30 04 03 A", "5678 03 15 09 15 13 02 A");
            using (Devices.SerialPort(21, ip, 1001))
            {
                var clock = new Clock(ConnectionFactory.CreateSerialConnection(21, 9600, Parity.None, 1500, 1000, 0), ProtocolType.RS232, 1, ProtocolType.Suprema);

                Assert.True(clock.TestConnection());
                Assert.Equal("TA100", clock.GetModel());
                var ids = new List<long>();
                // Reads one record with GetRecord, then moves past it with NextRecord, until
                // IsEmpty reports no records left.
                while (!clock.IsEmpty())
                {
                    ids.Add(clock.GetRecord().ID);
                    clock.NextRecord();
                }
                Assert.Equal(new long[] { 1234, 5678 }, ids);
                // Disconnect runs before the using block removes the port join.
                clock.Disconnect();
            }
        }

        [Fact]
        public void ClockAnswersThroughAModemAndABusyLineIsReported()
        {
            string ip;
            TibboStandIn tibbo;
            ClockStandIn device = Devices.Clock(out ip, out tibbo, "00001234 03 15 08 30 04 03 A");
            var modem = new ModemStandIn { Out = System.IO.TextWriter.Null };
            // Dialling a number in Busy gets a busy answer from the modem.
            modem.Busy.Add("5550000");
            // ServeModem puts the modem in front of the clock and its tibbo on port 1002, which
            // the serial port below is joined to.
            Program.ServeModem(modem, device, tibbo, System.Net.IPAddress.Parse(ip), 1002);
            using (Devices.SerialPort(22, ip, 1002))
            {
                // This connection dials 5551234 before any clock traffic.
                var clock = new Clock(ConnectionFactory.CreateModemConnection(22, 9600, Parity.None, 1500, 1000, 50, "5551234", false),
                                      ProtocolType.RS485, 1, ProtocolType.Suprema);

                Assert.True(clock.TestConnection(true, false));
                Assert.Equal(1234, clock.GetRecord().ID);
                clock.Disconnect();
                // The modem hangs up some time after Disconnect. The loop polls HangUps up to 40
                // times, 50 ms apart, so for at most 2 s, before the checks.
                for (int i = 0; i < 40 && modem.HangUps == 0; i++) System.Threading.Thread.Sleep(50);
                Assert.False(modem.OnLine);
                // Only the one number was dialled for the whole exchange.
                Assert.Equal(new[] { "5551234" }, modem.Dialled);
                Assert.Equal(1, modem.HangUps);

                var busy = new Clock(ConnectionFactory.CreateModemConnection(22, 9600, Parity.None, 1500, 1000, 50, "5550000", true),
                                     ProtocolType.RS485, 1, ProtocolType.Suprema);
                // The first clock call dials the busy number and throws ModemException with this
                // message.
                Assert.Equal("Line is busy", Assert.Throws<ModemException>(() => busy.IsEmpty()).Message);
            }
        }

        [Fact]
        public void GpsTrackersAreFoundSetAndRead()
        {
            string ip = Devices.NextAddress();
            var bus = new GpsBusStandIn { Out = System.IO.TextWriter.Null };
            // Two trackers share the bus: 1 starts with Delay 5, and 7 holds two GPS records built
            // by RecordFileTests.Gps.
            bus.Trackers[1] = new Tracker { Id = 1, Delay = 5 };
            bus.Trackers[7] = new Tracker { Id = 7 };
            bus.Trackers[7].Records.Add(RecordFileTests.Gps("00000007083035412345051234567030525"));
            bus.Trackers[7].Records.Add(RecordFileTests.Gps("00000007084535412345051234567030525"));
            Program.Accept(System.Net.IPAddress.Parse(ip), 1001, bus.Serve);
            using (Devices.SerialPort(23, ip, 1001))
            {
                var gps = new GPSConfig(23);

                // Both tracker IDs are found, in ascending order.
                Assert.Equal(new short[] { 1, 7 }, gps.FindActiveDevices(0));
                // Later calls still address this tracker as 7 after its ID is set to 0x123.
                Assert.True(gps.SetDeviceId(7, 0x123));
                Assert.Equal(0x123, gps.GetDeviceId(7));
                Assert.True(gps.SetDeviceDelay(7, 30));
                Assert.Equal(5, gps.GetDeviceDelay(1));
                Assert.False(gps.SetDeviceTag(7, 1270000)); // 70000 needs five hex digits
                // The tag reads back as the same decimal string that was set.
                Assert.True(gps.SetDeviceTag(7, 1200345));
                Assert.Equal("1200345", gps.GetDeviceTag(7));
                Assert.True(gps.SetDeviceVersion(7, 3));
                Assert.Equal(3, gps.GetDeviceVersion(7));
                // One call sets the delay on every tracker on the bus, and GetAllDevicesDelay
                // reads it back.
                gps.SetAllDevicesDelay(9);
                Assert.Equal(new[] { 9, 9 }, bus.Trackers.Values.Select(t => t.Delay));
                Assert.Equal(9, gps.GetAllDevicesDelay());

                gps.ShutdownDevice(1);
                // Each command must return true and set its own flag or counter on tracker 7. The
                // shutdown reaches tracker 1.
                Assert.True(gps.ResetDevice(7) && gps.RTCReset(7) && gps.Deselect(7) && gps.DeviceProgramMode(7) && gps.DeviceDisableGPS(7));
                Tracker seven = bus.Trackers[7];
                Assert.True(seven.Resets == 1 && seven.ClockResets == 1 && seven.ProgramMode && !seven.GpsOn && bus.Trackers[1].ShutDown);

                // After ReadRecord, DeviceNextRecord and GetRecord, tracker 7 has no record left
                // for ReadRecord, which returns null.
                Assert.Equal(new DateTime(2025, 5, 3, 8, 30, 0), gps.ReadRecord(7).DateTime);
                Assert.True(gps.DeviceNextRecord(7));
                Assert.Equal(new DateTime(2025, 5, 3, 8, 45, 0), gps.GetRecord(7).DateTime);
                Assert.Null(gps.ReadRecord(7));
            }
        }

        [Fact]
        public void BusTicketChargerGivesItsRecordsAndDate()
        {
            string ip = Devices.NextAddress();
            var charger = new ChargerStandIn { Out = System.IO.TextWriter.Null, Now = new DateTime(2025, 5, 3, 8, 30, 0) };
            // The charger loads its one record from a file written by Devices.WriteFile.
            charger.LoadRecords(Devices.WriteFile("1234 4444 77 500 99 02 13 14 07"));
            Program.Accept(System.Net.IPAddress.Parse(ip), 1001, charger.Serve);
            using (Devices.SerialPort(24, ip, 1001))
            {
                var bus = new BusTicketCharger(24);

                Assert.False(bus.IsEmpty());
                // GetRecord is typed for any record; here it is cast to BusChargeRecord to reach
                // the charge fields.
                var record = (BusChargeRecord)bus.GetRecord();
                Assert.Equal(new long[] { 1234, 4444, 77, 500 }, new[] { record.ID, record.ChargeCardId, record.SellerId, record.ChargeValue });
                // ToString prints the fields and the date in this fixed layout.
                Assert.Equal("Ticket Id:1234,Charge Card Id:4444, Seller Id:77,Charge Value :500,DateTime:20/05/02,14:07", record.ToString());
                bus.NextRecord();
                Assert.True(bus.IsEmpty());
                // GetDateTime returns the charger's Now.
                Assert.Equal(new DateTime(2025, 5, 3, 8, 30, 0), bus.GetDateTime());
            }

            // The records of 1403 (year 03), and one whose month and day cannot be.
            BusChargeRecord later, bad;
            Assert.True(BusChargeRecord.TryParse(ClockRulesTests.Record("00005678" + "00004444" + "00000077" + "000001F4" + "0302130830"), out later));
            Assert.Equal(new DateTime(2024, 5, 2, 8, 30, 0), later.DateTime);
            // TryParse returns false, rather than throwing, when the record's month and day cannot
            // form a date.
            Assert.False(BusChargeRecord.TryParse(ClockRulesTests.Record("00005678" + "00004444" + "00000077" + "000001F4" + "0313400830"), out bad));
        }

        [Fact]
        public void ParkingMeterChargerGivesItsRecords()
        {
            string ip = Devices.NextAddress();
            // Parkometer makes the charger answer with text records like the two below.
            var charger = new ChargerStandIn { Out = System.IO.TextWriter.Null, Parkometer = true };
            charger.Records.Add("D:1404/02/13T:08:30:15S:12345M:77CC:50000L:1000#");
            charger.Records.Add("D:1404/02/14T:23:59:00S:222M:78CC:20000L:0#");
            Program.Accept(System.Net.IPAddress.Parse(ip), 1001, charger.Serve);
            using (Devices.SerialPort(25, ip, 1001))
            {
                // Opened as a plain serial connection at 115200 baud, with no device number.
                var meter = new ParkometerCardCharger(ConnectionFactory.CreateSerialConnection(25, 115200, Parity.None, 1500, 1000, 0));
                var lines = new List<string>();
                while (!meter.IsEmpty())
                {
                    lines.Add(meter.GetRecord().ToString());
                    meter.NextRecord();
                }

                Assert.Equal(2, lines.Count);
                Assert.StartsWith("Ticket Id:12345,", lines[0]);
                // ToString prints the record's date in this layout.
                Assert.Equal("Ticket Id:222, Seller Id:78,Charge Value :20000,Old Value :0,DateTime:2025/05/04,23:59:00", lines[1]);
                ParkometerChargeRecord bad;
                // A record whose month and day are out of range makes TryParse return false.
                Assert.False(ParkometerChargeRecord.TryParse("D:1404/13/40T:08:30:15S:1M:2CC:3L:4#", out bad));
            }
        }
    }
}
