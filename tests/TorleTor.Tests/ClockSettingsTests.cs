/*
 * Covers Clock's setting, schedule, message, card and photo jobs against a ClockStandIn. Each
 * setter is checked twice: once by reading it back through Clock, and once through the device's
 * own state (Settings, Address, Schedules, Messages or Received). Connect builds the device and a
 * TCP connection with a chosen read timeout, and also returns the network module, so a baud-rate
 * change can be seen on both sides. Some setters clamp or refuse values. The photo test sets the
 * device's SpoiledImages to force block retries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DeviceStandIn;
using TorleTor;
using Xunit;

namespace TorleTor.Tests
{
    /// <summary>Clock's jobs beyond the demo, through Clock over TCP/IP to the clock stand-in.</summary>
    public class ClockSettingsTests
    {
        /// <summary>
        /// The read timeout defaults to 1500 ms, the same as Devices.Tcp; the port and the other
        /// arguments match it too.
        /// </summary>
        private static Clock Connect(out ClockStandIn device, out TibboStandIn module, int readTimeout = 1500, params string[] records)
        {
            string ip;
            device = Devices.Clock(out ip, out module, records);
            return new Clock(ConnectionFactory.CreateTCPIPConnection(ip, 1001, 0, readTimeout, 1000), ProtocolType.RS485, 1, ProtocolType.Suprema);
        }

        private static Clock Connect(out ClockStandIn device)
        {
            TibboStandIn module;
            return Connect(out device, out module);
        }

        [Fact]
        public void DateTimeCalendarAndDaylightSaving()
        {
            ClockStandIn device;
            Clock clock = Connect(out device);
            var set = new DateTime(2025, 5, 3, 8, 30, 0);

            // SetDateTime returns nothing, so the check is that the device's clock lands within
            // five seconds after the time that was set.
            clock.SetDateTime(set);
            Assert.InRange(device.Now - set, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            Assert.True(clock.SetCalendarType(DateType.Solar));
            Assert.Equal(DateType.Solar, clock.GetCalendarType());
            // After the switch to solar, the same DateTime still reads back, and Clock's DateType
            // follows the clock's calendar.
            Assert.Equal(set, clock.GetDateTime());
            Assert.Equal(DateType.Solar, clock.DateType);
            Assert.True(clock.SetCalendarType(DateType.Christ));
            Assert.Equal(DateType.Christ, clock.GetCalendarType());
            Assert.True(clock.SetDayLightSaving(true));
            Assert.True(clock.GetDayLightSaving());
        }

        [Fact]
        public void SerialBaudRateProtocolAndAddress()
        {
            ClockStandIn device;
            TibboStandIn module;
            Clock clock = Connect(out device, out module, 500);

            Assert.Equal("10203040", clock.GetSerial());
            Assert.Equal(9600, clock.GetBaudRate());
            // Setting the rate already in use returns false.
            Assert.False(clock.SetBaudRate(9600));
            Assert.True(clock.SetBaudRate(57600));
            // The device stores the new rate under RBDR, FindBaudRate finds it, and the network
            // module's serial side follows the change.
            Assert.Equal("57600", device.Settings["RBDR"]);
            Assert.Equal(57600, clock.FindBaudRate());
            Assert.Equal(57600, module.BaudRate);
            Assert.Equal(57600, clock.GetBaudRate());

            Assert.Equal(ProtocolType.RS485, clock.GetProtocolType());
            Assert.True(clock.SetProtocolType(ProtocolType.RS232));
            // SetProtocolType also replaces Clock's Protocol object with the matching class.
            Assert.IsType<RS232>(clock.Protocol);
            Assert.Equal(ProtocolType.RS232, clock.GetProtocolType());
            Assert.True(clock.SetProtocolType(ProtocolType.RS485));

            Assert.True(clock.SetTRT(5));
            // Both the device and Clock take the new address, so later commands still reach the
            // device.
            Assert.Equal(5, device.Address);
            Assert.Equal(5, clock.TRTAdress);
            Assert.Equal(5, clock.GetTRT());
        }

        [Fact]
        public void ConfigurationParametersAreKept()
        {
            ClockStandIn device;
            Clock clock = Connect(out device);

            Assert.True(clock.SetLanguage("English"));
            // The language comes back in upper case.
            Assert.Equal("ENGLISH", clock.GetLanguage());
            Assert.True(clock.SetReapetCheck(12));
            Assert.Equal(12, clock.GetReapetCheck());
            Assert.True(clock.SetReapetCheckRestaurant(false));
            Assert.False(clock.GetReapetCheckRestaurant());
            Assert.True(clock.SetValidityCheck(true));
            Assert.True(clock.GetValidityCheck());
            Assert.True(clock.SetPCCheckType(PCCheckType.InhibitRecording));
            Assert.Equal(PCCheckType.InhibitRecording, clock.GetPCCheckType());
            Assert.True(clock.SetIdFromat(ClockIdFormat.ID8));
            Assert.Equal(ClockIdFormat.ID8, clock.GetIdFromat());
            // With no setup password set, it reads back as empty; setting an empty one clears it
            // again.
            Assert.Equal(string.Empty, clock.GetSetupPassword());
            Assert.True(clock.SetSetupPassword("4321"));
            Assert.Equal("4321", clock.GetSetupPassword());
            Assert.True(clock.SetSetupPassword(""));
            Assert.Equal(string.Empty, clock.GetSetupPassword());
            Assert.True(clock.SetIndentifyState(false));
            Assert.False(clock.GetIndentifyState());
            Assert.True(clock.SetVerifyState(false));
            Assert.False(clock.GetVerifyState());
            Assert.True(clock.SetStandbyWait(15));
            Assert.Equal(15, clock.GetStandbyWait());
            Assert.True(clock.SetPrintReceipt(true));
            Assert.True(clock.GetPrintReceipt());
            Assert.True(clock.SetReserveState(true));
            // The getters for these two states return numbers, both 1 here.
            Assert.Equal(1, clock.GetReserveState());
            Assert.True(clock.SetPrint1ReceiptState(false));
            Assert.Equal(1, clock.GetPrint1ReceiptState());
            Assert.True(clock.SetFreeScanState(true));
            Assert.True(clock.GetFreeScanState());
            Assert.True(clock.SetPCCheckState(true));
            Assert.True(clock.GetPCCheckState());

            clock.GotoProgramMode();
            clock.Reset();
            clock.IsEmpty();
            // The device logs GotoProgramMode and Reset; IsEmpty adds nothing to Received, so the
            // log still ends with these two.
            Assert.Equal(new[] { "program mode", "reset" }, device.Received.Skip(device.Received.Count - 2));
        }

        [Fact]
        public void SettersRefuseWhatTheClockCannotTake()
        {
            ClockStandIn device;
            Clock clock = Connect(out device);

            // Both a seven-character password and 000000 throw ArgumentException.
            Assert.Throws<ArgumentException>(() => clock.SetSetupPassword("1234567"));
            Assert.Throws<ArgumentException>(() => clock.SetSetupPassword("000000"));
            // Day of week 8 is out of range and throws.
            Assert.Throws<Briraria_OutOfRangeException>(() => clock.SendAlarms(true, new Alarms { DayOfWeek = 8, Times = new List<string>() }));
            Assert.True(clock.SetStandbyWait(45));
            // A standby wait above the limit is clamped: 45 reads back as 20.
            Assert.Equal(20, clock.GetStandbyWait());
            Assert.True(clock.SetTRT(40));
            // Address 40 is clamped to 32.
            Assert.Equal(32, device.Address);
        }

        [Fact]
        public void SchedulesReachTheClock()
        {
            ClockStandIn device;
            Clock clock = Connect(out device);

            // Times that are not HH:mm, such as "bad", are dropped.
            Assert.True(clock.SendAlarms(true, new Alarms { DayOfWeek = 2, Duration = 5, Times = new List<string> { "07:30", "12:00", "bad" } }));
            Assert.True(clock.SendAlarms(false, new Alarms { DayOfWeek = 6, Duration = 10, Times = new List<string>() }));
            Assert.True(clock.SendEnableReaderRanges(new List<TimeRangeString> { new TimeRangeString("07:00", "09:00") }));
            Assert.True(clock.SendInOutRanges(new List<TimeRangeString> { new TimeRangeString("06:30", "18:00"), new TimeRangeString("20:00", "22:00") }));

            // Alarms fill eight slots, with unused ones shown as --:--, followed by on or off and
            // a two-digit duration; reader ranges have eight slots and in/out ranges four, with
            // unused ones shown as --.
            Assert.Equal("07:30 12:00 --:-- --:-- --:-- --:-- --:-- --:-- on 05 s", device.Schedules["alarms 2"]);
            Assert.Equal("off 10 s", device.Schedules["alarms 6"]);
            Assert.Equal("07:00-09:00 -- -- -- -- -- -- --", device.Schedules["reader ranges"]);
            Assert.Equal("06:30-18:00 20:00-22:00 -- --", device.Schedules["in/out ranges"]);
        }

        [Fact]
        public void SpecialMessagesReachTheClockAndAreCleared()
        {
            ClockStandIn device;
            Clock clock = Connect(out device);

            Assert.True(clock.SendSpecialMessage("1234", "HELLO 12"));
            Assert.True(clock.SendSpecialMessage("4451742", "سلام\nعلی"));
            // Messages are stored by numeric card, and Persian text and newlines come through
            // unchanged.
            Assert.Equal("HELLO 12", device.Messages[1234]);
            Assert.Equal("سلام\nعلی", device.Messages[4451742]);
            // A word of one letter that joins to the next, at the start of the message.
            Assert.True(clock.SendSpecialMessage("5", "ع ی"));
            Assert.True(clock.SendSpecialMessage("6", "ی ع"));
            // Only the second of these two messages is checked, and it must read back exactly as
            // it was sent.
            Assert.Equal("ی ع", device.Messages[6]);
            Assert.True(clock.ClearAllSpecialMessages());
            Assert.Empty(device.Messages);
        }

        [Theory]
        [InlineData(3)]
        [InlineData(31)]
        [InlineData(70)]
        public void ValidCardsReachTheClockInBlocks(int count)
        {
            ClockStandIn device;
            Clock clock = Connect(out device);
            // The cards are 1001 up to 1000 + count.
            List<string> cards = Enumerable.Range(1, count).Select(i => (1000 + i).ToString()).ToList();

            // Whatever the count, every card must reach the device once and in order, one log line
            // each.
            Assert.True(clock.SendValidCards(cards));

            Assert.Equal(Enumerable.Range(1, count).Select(i => "valid card " + (1000 + i)), device.Received);
        }

        [Fact]
        public void RecordsComeWithTheirPhotosAndForeachReleasesEach()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            byte[] photo = Enumerable.Range(0, 1300).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "photo.jpg"), photo);
            string records = Path.Combine(folder, "records.txt");
            // The file name after the first record names its photo, which the device reads from
            // the same folder; the second record has no photo.
            File.WriteAllLines(records, new[] { "1234 03 15 08 30 00 03 A photo.jpg", "5678 03 15 09 15 13 02 A" });
            var device = new ClockStandIn { Out = TextWriter.Null, Now = new DateTime(2024, 3, 20, 10, 0, 0) };
            device.LoadRecords(records);
            string ip = Devices.NextAddress();
            Program.ServeClock(device, System.Net.IPAddress.Parse(ip), 1001);
            // With All, GetRecord also fetches each record's photo.
            var clock = new Clock(Devices.Tcp(ip), ProtocolType.RS485, 1, ProtocolType.Suprema) { GetRecordIoImagesState = ClockGetIoImagesState.All };

            // A bad block is read again; a photo still bad at the last try is none.
            device.SpoiledImages = 1;
            ClockRecord first = (ClockRecord)clock.GetRecord();
            // Despite one spoiled block, the whole 1300-byte photo still matches.
            Assert.Equal(photo, first.ImageData.ToArray());
            device.SpoiledImages = 3;
            // GetRecord does not advance, so this reads the first record again, and this time its
            // photo is given up.
            Assert.Null(((ClockRecord)clock.GetRecord()).ImageData);

            clock.GetRecordIoImagesState = ClockGetIoImagesState.None;
            var ids = new List<long>();
            IEnumerator<Record> records1 = clock.GetEnumerator();
            while (records1.MoveNext()) ids.Add(records1.Current.ID);
            Assert.Equal(new long[] { 1234, 5678 }, ids);
            Assert.True(clock.IsEmpty());
        }
    }
}
