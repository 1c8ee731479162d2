/*
 * Drives AccessControl over TCP against an in-memory AccessControlStandIn and checks both what the
 * client returns and the state the unit ends in. Each test calls Connect, which starts a unit at
 * the next address from Devices, loads its records from the given lines and hands back a client
 * for that unit. The tests then call the client and read the unit's public fields, such as Status,
 * Keys, Passwords and Records, to confirm that each command reached the unit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using DeviceStandIn;
using TorleTor;
using Xunit;

namespace TorleTor.Tests
{
    /// <summary>The access-control unit, through AccessControl over TCP/IP against the stand-in.</summary>
    public class AccessControlTests
    {
        /// <summary>
        /// The unit and the client share the address 37, so the client's frames are answered by
        /// this unit. The unit is returned through out so that the test can inspect its state after
        /// each call.
        /// </summary>
        private static AccessControl Connect(out AccessControlStandIn unit, params string[] records)
        {
            string ip = Devices.NextAddress();
            unit = new AccessControlStandIn { Address = 37, Out = TextWriter.Null };
            unit.LoadRecords(Devices.WriteFile(records));
            Program.Accept(IPAddress.Parse(ip), 1001, unit.Serve);
            return new AccessControl(Devices.Tcp(ip), 37);
        }

        [Fact]
        public void StatusAddressAndConnection()
        {
            AccessControlStandIn unit;
            AccessControl door = Connect(out unit, "12345 1 05 03 08 30");

            Assert.True(door.TestConnection());
            Assert.False(door.IsEmpty());
            door.SetStatus(true, false, true);
            StatusData status = door.GetStatus();
            Assert.Equal(1, status.RecordCount);
            Assert.True(status.HasRelayBoard && !status.HasDoorSensor && status.HasAcknowledge);
            Assert.Equal(506, unit.Status);

            door.SetAddress(12);
            Assert.Equal(12, unit.Address);
        }

        [Fact]
        public void DateTimeIsReadAndSet()
        {
            AccessControlStandIn unit;
            AccessControl door = Connect(out unit);
            var set = new DateTime(DateTime.Now.Year, 5, 3, 8, 30, 0);

            door.SetDateTime(set);
            // The unit's clock keeps running after SetDateTime, so its time may be up to five
            // seconds past the time that was set.
            Assert.InRange(unit.Now - set, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            Assert.Equal(set, door.GetDateTime());
        }

        [Fact]
        public void KeysAreWrittenReadAndDeleted()
        {
            AccessControlStandIn unit;
            AccessControl door = Connect(out unit);
            int year = DateTime.Now.Year;
            var key = new AccessControlKey
            {
                ID = 4451742,
                DateRange = new DateRange { Start = new DateTime(year, 3, 1), End = new DateTime(year, 9, 30) },
                TimeRange = new TimeRange { Start = new DateTime(year, 1, 1, 7, 0, 0), End = new DateTime(year, 1, 1, 19, 30, 0) },
                DayOfWeekRange = new DayOfWeekRange { Start = DayOfWeekPersian.Saturday, End = DayOfWeekPersian.Wednesday },
            };

            // WriteKey returns the slot the key went into: 1 for the first key, then 2. ReadKey(1)
            // and DeleteKey(1) use the same slot numbers, which leaves only slot 2 in unit.Keys.
            Assert.Equal(1, door.WriteKey(key));
            Assert.Equal(2, door.WriteKey(1234));
            AccessControlKey read = door.ReadKey(1);
            Assert.Equal(4451742, read.ID);
            Assert.Equal(key.DateRange.End, read.DateRange.End);
            Assert.Equal(key.TimeRange.Start, read.TimeRange.Start);
            Assert.Equal(DayOfWeekPersian.Wednesday, read.DayOfWeekRange.End);
            Assert.Equal(2, door.GetStatus().LastKeyNo);

            door.ChangePassword(4451742, 42);
            // The unit stores the password under the key ID padded to eight digits, so 4451742
            // becomes "04451742".
            Assert.Equal("42", unit.Passwords["04451742"]);
            door.DeleteKey(1);
            Assert.Equal(new[] { 2 }, unit.Keys.Keys);
            door.DeleteAllKeys();
            Assert.Empty(unit.Keys);
        }

        [Fact]
        public void RecordsAreReadTwoAtATimeAndReleased()
        {
            AccessControlStandIn unit;
            AccessControl door = Connect(out unit, "12345 1 05 03 08 30", "222 2 05 03 09 00", "333 1 05 04 10 15");
            var ids = new List<long>();

            // GetRecord reads the current record and NextRecord releases it. After three releases
            // the unit's list is empty, and the test then expects GetRecord to give ID 0.
            for (int i = 0; i < 3; i++)
            {
                Record record = door.GetRecord();
                ids.Add(record.ID);
                door.NextRecord();
            }

            Assert.Equal(new long[] { 12345, 222, 333 }, ids);
            Assert.Empty(unit.Records);
            Assert.Equal(0, door.GetRecord().ID);
            Assert.True(door.IsEmpty());
        }

        [Fact]
        public void DumpingRaisesEachRecordWithTheCountLeft()
        {
            AccessControlStandIn unit;
            AccessControl door = Connect(out unit, "12345 1 05 03 08 30", "222 2 05 03 09 00");
            // The test expects the presented card to arrive last, after the two loaded records.
            // Each record is raised with the number left after it: 2, 1, 0.
            unit.PresentCard(777);
            door.SetStatus(true, true, true);
            var seen = new List<string>();
            door.NewRecordRecieved += (sender, record, count) => seen.Add(record.ID + "/" + count);

            Assert.True(door.StartDumping());

            Assert.Equal(new[] { "12345/2", "222/1", "777/0" }, seen);
            Assert.Equal(508, unit.Status);
            // The first dump emptied the unit, so the test expects a second StartDumping to return
            // false.
            Assert.False(door.StartDumping());
        }

        [Fact]
        public void BadRecordIsKeptRaw()
        {
            AccessControlStandIn unit;
            // The first and last lines carry the fields 13 40, which the test expects to come back
            // raw. The raw form is the ID padded to eight digits, the type to three, then the
            // fields. For example, "12345 1 13 40 08 30" becomes "00012345" + "001" + "1340" +
            // "0830". The records in between keep BadRecord null and their parsed ID.
            AccessControl door = Connect(out unit, "12345 1 13 40 08 30", "222 2 05 03 09 00", "333 1 05 04 10 15", "444 1 13 40 08 30");
            var records = new List<AccessControlRecord>();
            for (int i = 0; i < 4; i++)
            {
                records.Add((AccessControlRecord)door.GetRecord());
                door.NextRecord();
            }

            Assert.Equal(new[] { "0001234500113400830", null, null, "0000044400113400830" }, records.Select(r => r.BadRecord));
            Assert.Equal(333, records[2].ID);
        }

        [Fact]
        public void ErrorCodesReachTheCaller()
        {
            AccessControlStandIn unit;
            AccessControl door = Connect(out unit);

            unit.Noise = "parity";
            Assert.Throws<ParityError>(() => door.DeleteAllKeys());
            unit.Noise = "checksum";
            Assert.Throws<CheckSumError>(() => door.GetStatus());
            // Noise is still "checksum" here. The test expects ReadKey of slot 9, which was never
            // written, to raise UnknownError.
            Assert.Throws<UnknownError>(() => door.ReadKey(9));
        }
    }
}
