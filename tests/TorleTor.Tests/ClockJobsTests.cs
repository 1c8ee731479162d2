/*
 * Runs the demo's jobs end to end. Each test starts a ClockStandIn on a fresh loopback address
 * through Devices.Clock, opens a TCP connection to it with Devices.Tcp, and wraps that connection
 * in a Clock or RestaurantClock at address 1. It then checks either what the library reads back or
 * what the device logged in Received. Records reach the device as text lines it loads, and its
 * date is 2024-03-20 10:00, so every asserted year and date follows from those. The PC-check tests
 * present a card and wait until GetPCCheck reports it, and only then answer with SetPCCheck or
 * SetReservePcCheck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using DeviceStandIn;
using TorleTor;
using Xunit;

namespace TorleTor.Tests
{
    /// <summary>The demo's jobs, through Clock and RestaurantClock over TCP/IP to the clock stand-in.</summary>
    public class ClockJobsTests
    {
        /// <summary>
        /// Loaded into the device in this order and expected back in the same order; the second
        /// line has an unpadded four-digit ID, which must still read as 5678.
        /// </summary>
        private static readonly string[] Records =
        {
            "00001234 03 15 08 30 04 03 A",
            "5678 03 15 09 15 13 02 A",
            "00004321 03 16 10 00 00 00 A",
        };

        /// <summary>
        /// Both framings run over the same TCP link, and the answers must not depend on which one
        /// Clock uses.
        /// </summary>
        [Theory]
        [InlineData(ProtocolType.RS232)]
        [InlineData(ProtocolType.RS485)]
        public void TestConnectionShowsModelFirmwareAndDate(ProtocolType protocol)
        {
            string ip;
            // Every call gives a new address, so no test ever sees another test's records or log.
            Devices.Clock(out ip, Records);
            // Address 1 is the TRT address the PC-check test later finds echoed in
            // check.TRTAddress.
            var clock = new Clock(Devices.Tcp(ip), protocol, 1, ProtocolType.Suprema);

            Assert.True(clock.TestConnection());
            Assert.Equal("TA100", clock.GetModel());
            Assert.Equal("V: 2.80", clock.GetFirmwareVersion());
            // This is exactly the date Devices.Clock gave the device, to the second.
            Assert.Equal(new DateTime(2024, 3, 20, 10, 0, 0), clock.GetDateTime());
            // An abort ends the read it meets; later reads run in full.
            clock.AbortRead();
            Assert.Equal("TA100", clock.GetModel());
        }

        [Fact]
        public void TwoConnectionsToOneClockShareItsLine()
        {
            string ip;
            Devices.Clock(out ip, Records);
            Connection line = Devices.Tcp(ip);
            // The Clock instance is built only for its effect on line and is not kept; the
            // commands below go straight through the raw Connection.
            new Clock(line, ProtocolType.RS485, 1, ProtocolType.Suprema);

            // A raw command sent outside Clock's methods; its reply is read only after a second
            // connection has been opened.
            line.SendCommand("X");
            // A second connection to the same address opens while the first is still waiting; the
            // first connection's reply must still arrive on line.
            Devices.Tcp(ip).Connect();
            // GetResult reads up to the carriage return; Contains allows other text around the
            // model name.
            Assert.Contains("TA100", line.GetResult("\r"));
        }

        [Theory]
        [InlineData(ProtocolType.RS232)]
        [InlineData(ProtocolType.RS485)]
        public void GetRecordsReadsEachRecordOldestFirstUntilEmpty(ProtocolType protocol)
        {
            string ip;
            Devices.Clock(out ip, Records);
            var clock = new Clock(Devices.Tcp(ip), protocol, 1, ProtocolType.Suprema);

            var read = new List<ClockRecord>();
            // GetRecord reads the record at the read pointer without moving it, and NextRecord
            // releases it; the loop stops when IsEmpty reports that no record is left.
            while (!clock.IsEmpty())
            {
                read.Add((ClockRecord)clock.GetRecord());
                clock.NextRecord();
            }

            // The records come out in load order, oldest first, and the unpadded ID reads the same
            // as the padded ones.
            Assert.Equal(new long[] { 1234, 5678, 4321 }, read.Select(r => r.ID));
            // The record line carries no year, so the 24 in yy/MM/dd comes from the device's 2024
            // date.
            Assert.Equal("ID:1234,DateTime:24/03/15 08:30", read[0].ToString());
            // The first two records differ in the two pairs after the time, so these flags and IO
            // types are read from those pairs.
            Assert.True(read[0].FingerPrint);
            Assert.Equal(IOType.Enter, read[0].IOType);
            Assert.True(read[1].IsLeaveOfAbsence && read[1].IsMission && read[1].AbsenceType == 1);
            Assert.Equal(IOType.Exit, read[1].IOType);
        }

        [Fact]
        public void PreviewListsRecordsBetweenThePointersAndKeepsThem()
        {
            string ip;
            ClockStandIn device = Devices.Clock(out ip, Records);
            var clock = new Clock(Devices.Tcp(ip), ProtocolType.RS485, 1, ProtocolType.Suprema);
            // One read and release moves the read pointer from 0 to 1, so the preview starts at
            // the second record.
            clock.GetRecord();
            clock.NextRecord();

            int readPointer = clock.GetReadPointer();
            int writePointer = clock.GetWritePointer();
            List<string> bad;
            // Dump takes a start pointer and a count, here 3 - 1 = 2 records, and fills bad
            // through its out parameter.
            List<ClockRecord> preview = clock.Dump(readPointer, writePointer - readPointer, out bad);

            Assert.Equal(new[] { 1, 3 }, new[] { readPointer, writePointer });
            Assert.Equal(new long[] { 5678, 4321 }, preview.Select(r => r.ID));
            Assert.Empty(bad);
            // Dump leaves the pointers where they were: the clock is not empty, and the next
            // GetRecord still returns the 5678 record.
            Assert.False(clock.IsEmpty());
            Assert.Equal(5678, clock.GetRecord().ID);
        }

        /// <summary>
        /// Presents the card, then polls GetPCCheck up to 30 times with no pause and returns the
        /// newest record from the first non-empty answer. If no check arrives, it throws so the
        /// test fails instead of hanging.
        /// </summary>
        private static PCCheckRecord WaitForCheck(Clock clock, ClockStandIn device, long card)
        {
            device.PresentCard(card);
            for (int i = 0; i < 30; i++)
            {
                PCCheckRecord[] records = clock.GetPCCheck();
                if (records.Length > 0) return records[records.Length - 1];
            }
            throw new Exception("no PC check came");
        }

        [Fact]
        public void PcCheckAnswersReachTheClockWithTheirMessages()
        {
            string ip;
            ClockStandIn device = Devices.Clock(out ip);
            var clock = new Clock(Devices.Tcp(ip), ProtocolType.RS485, 1, ProtocolType.Suprema);

            // The check carries the card ID, the clock's TRT address 1, and the device's date;
            // only the date part is compared.
            PCCheckRecord check = WaitForCheck(clock, device, 4451742);
            Assert.Equal(4451742, check.ID);
            Assert.Equal(1, check.TRTAddress);
            Assert.Equal(new DateTime(2024, 3, 20, 10, 0, 0).Date, check.DateTime.Date);
            // true accepts the pending check, and both text lines, one Latin and one Persian, must
            // reach the device unchanged.
            Assert.True(clock.SetPCCheck(true, "Welcome 12", "سلام علی"));
            Assert.Equal("accepted: \"Welcome 12\" \"سلام علی\"", device.Received.Last());

            // The returned record is not needed here; the call only makes sure the check has
            // arrived before it is answered.
            WaitForCheck(clock, device, 102030);
            Assert.True(clock.SetPCCheck(false, "Card 102030", "کارت نامعتبر"));
            Assert.Equal("denied: \"Card 102030\" \"کارت نامعتبر\"", device.Received.Last());
        }

        [Fact]
        public void NetworkModuleIsFoundAtItsAddress()
        {
            string ip;
            Devices.Clock(out ip);

            // ActiveDevices searches at the given address and must find exactly one module: the
            // one Program.ServeClock started together with the clock.
            TibboDS module = TibboDSManager.ActiveDevices(IPAddress.Parse(ip)).Single();

            Assert.Equal(ip, module.IPAddress);
            Assert.Equal("0.36.119.80.35.217", module.MACAddress);
            Assert.Equal("DS01", module.DeviceName);
        }

        /// <summary>
        /// Each call opens a new TCP connection; RS485 is used unless the test asks for another
        /// protocol.
        /// </summary>
        private static RestaurantClock Restaurant(string ip, ProtocolType protocol = ProtocolType.RS485)
        {
            return new RestaurantClock(Devices.Tcp(ip), protocol, 1, ProtocolType.Suprema);
        }

        [Fact]
        public void RestaurantClockTestsItsConnection()
        {
            string ip;
            Devices.Clock(out ip);
            RestaurantClock clock = Restaurant(ip, ProtocolType.RS232);

            Assert.True(clock.TestConnection());
            Assert.Equal("TA100", clock.GetModel());
        }

        [Fact]
        public void ValidListReachesTheClockWithMealAccess()
        {
            string ip;
            ClockStandIn device = Devices.Clock(out ip);

            // A RestaurantValidList takes a card number and then five meal flags; the form with
            // only a card allows all five meals, as the expected log shows.
            Assert.True(Restaurant(ip).SendValidCards(new List<RestaurantValidList>
            {
                new RestaurantValidList("4451742", true, true, true, false, true),
                new RestaurantValidList("102030", false, false, false, false, false),
                new RestaurantValidList("123456", true, false, false, true, false),
                new RestaurantValidList("18955674"),
            }));

            // The device logs one line per card in sending order, listing the meals whose flag is
            // true: true, true, true, false, true gives 1,2,3,5.
            Assert.Equal(new[] { "valid card 4451742 meals 1,2,3,5", "valid card 102030 meals none", "valid card 123456 meals 1,4",
                                 "valid card 18955674 meals 1,2,3,4,5" }, device.Received);
        }

        [Fact]
        public void DayMealsReachTheClock()
        {
            string ip;
            ClockStandIn device = Devices.Clock(out ip);
            // A day's data starts with five empty meals, and only meal 1 is filled here.
            var day = new RestaurantDayMealsData("رستوران نمونه", DayOfWeek.Saturday);
            day.MealsData[0].MealName = "وعده 1";
            day.MealsData[0].Food1Name = "چلوکباب";
            day.MealsData[0].Dessert2Name = "دوغ";
            day.MealsData[0].StartTime = "11:30";
            day.MealsData[0].EndTime = "13:30";

            Assert.True(Restaurant(ip, ProtocolType.RS232).SendDayMealsData(day));

            // The company name is logged first and the day second; Saturday goes out as day 7.
            Assert.Equal("company: رستوران نمونه", device.Received[0]);
            Assert.Equal("day 7 (Saturday)", device.Received[1]);
            // Each meal is logged as seven lines: its name, three foods, two desserts and its time
            // span; names never set go out empty.
            Assert.Equal(new[] { "  meal 1 name: وعده 1", "  meal 1 food 1: چلوکباب", "  meal 1 food 2: ", "  meal 1 food 3: ",
                                 "  meal 1 dessert 1: ", "  meal 1 dessert 2: دوغ", "  meal 1 time: 11:30-13:30" }, device.Received.Skip(2).Take(7));
            // Times never set go out as 00:00, so meal 5, the last one, ends the log with
            // 00:00-00:00.
            Assert.Equal("  meal 5 time: 00:00-00:00", device.Received.Last());
        }

        [Fact]
        public void WeekReserveListReachesTheClock()
        {
            string ip;
            ClockStandIn device = Devices.Clock(out ip);
            // A card, five meal-access flags and a repeat count of 2; only meals 1 and 2 are
            // allowed, which matches the "meals 1,2" in the log.
            var person = new RestaurantPersonWeekReserveData("4451742", true, true, false, false, false, 2);
            person[DayOfWeek.Monday].Meal1.AllowReserve = true;
            person[DayOfWeek.Monday].Meal1.ReservedFood = ReservedFood.Food2;
            person[DayOfWeek.Monday].Meal1.Dessert1Reserved = true;

            Assert.True(Restaurant(ip).SendWeekReserveList(new List<RestaurantPersonWeekReserveData> { person }));

            // One log line per person, with the week starting on Sunday and two entries per day;
            // StartsWith is used because the remaining days follow.
            Assert.StartsWith("reserve card 4451742 meals 1,2 repeat 2: Sun no food / no food; Mon food 2+dessert 1 / no food;",
                              device.Received.Single());
        }

        [Fact]
        public void ReservePcCheckAcceptsWithTheReservationAndDeniesOthers()
        {
            string ip;
            ClockStandIn device = Devices.Clock(out ip);
            RestaurantClock clock = Restaurant(ip);

            WaitForCheck(clock, device, 4451742);
            // Besides the two texts, the accepted line lists the reservation: Food1 with the first
            // dessert adds "food 1, dessert 1".
            Assert.True(clock.SetReservePcCheck(true, "کاربر نمونه", "ناهار", new ReserveData(false, ReservedFood.Food1, true, false)));
            Assert.Equal("accepted: \"کاربر نمونه\" \"ناهار\", food 1, dessert 1", device.Received.Last());

            WaitForCheck(clock, device, 1111);
            // A denial passes no reservation, and only the two texts are logged.
            Assert.True(clock.SetReservePcCheck(false, "خطا", "کارت غیر مجاز", null));
            Assert.Equal("denied: \"خطا\" \"کارت غیر مجاز\"", device.Received.Last());
        }
    }
}
