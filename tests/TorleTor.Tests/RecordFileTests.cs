/*
 * Parses records read from files and text rather than from a device: bus and GPS memory-card
 * files, where a bad line is skipped or gives null, and FaceId user and event text. Gps and Bus
 * build valid lines by adding the body's XOR checksum, so the tests can put good records next to
 * broken ones in the same file.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using TorleTor;
using Xunit;

namespace TorleTor.Tests
{
    public class RecordFileTests
    {
        // A record body with its XOR (over the body) as two hex digits, behind a 3-char header.
        internal static string Gps(string body)
        {
            // XOR of every character of the body, starting from 0: a body whose characters XOR to
            // 0x3A ends in "3A".
            return "@@@" + body + body.Aggregate(0, (x, c) => x ^ c).ToString("X2");
        }

        // A bus record: body, its XOR as a character, then the unchecked last character.
        private static string Bus(string body)
        {
            // Here the checksum is the XOR value itself as one character, not hex, and the
            // trailing ~ is left out of the check.
            return "@@@" + body + (char)body.Aggregate(0, (x, c) => x ^ c) + "~";
        }

        [Fact]
        public void BusMemoryCardGivesEachRecordThenNull()
        {
            // In order: a good record, a line that is no record, a good one, one with month 13 and
            // day 40, and a good one that is read through GetRecord.
            string path = Devices.WriteFile(Bus("000012349902130830" + "0000F4010700"), "@@@garbage", Bus("000077770302130830" + "0000F4010700"),
                                            Bus("000088880313400830" + "0000F4010700"), Bus("000056789801021715" + "0000E8030200"));
            var card = new BusMMC { FileName = path };

            BusMMCRecord first = card.GetBusRecord();
            Assert.Equal(1234, first.ID);
            Assert.Equal(new DateTime(2020, 5, 2, 8, 30, 0), first.DateTime); // 1399/02/13
            Assert.Equal(500, first.TicketValue);
            Assert.Equal(7, first.ClockNo);
            // The line that is no record gives null and is used up, so the next call moves on to
            // the following line.
            Assert.Null(card.GetBusRecord());
            Assert.Equal(new DateTime(2024, 5, 2, 8, 30, 0), card.GetBusRecord().DateTime); // 1403/02/13
            Assert.Null(card.GetBusRecord()); // month 13, day 40
            // GetRecord returns the text form, with the date as yy/MM/dd in the Christian
            // calendar; at the end of the file it returns an empty string.
            Assert.Equal("ID:5678,DateTime:19/03/22,17:15,TicketValue:1000,ClockNo:2", card.GetRecord());
            Assert.Equal(string.Empty, card.GetRecord());
        }

        [Fact]
        public void GpsMemoryCardAndFileGiveTheSameRecordsAndTheirDistance()
        {
            string path = Devices.WriteFile(Gps("00000001083035412345051234567030525"), "not a record", Gps("00000001171536412345051234567030525"));
            var card = new GPSMMC { FileName = path };

            // Minutes are read with a decimal point whatever the culture.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            GPSRecord first = card.GetGPSRecord();
            Thread.CurrentThread.CurrentCulture = culture;
            Assert.Equal(1, first.ID);
            Assert.Equal(new DateTime(2025, 5, 3, 8, 30, 0), first.DateTime);
            Assert.Equal(35.68724, first.Geolocation.North.RealAngel, 4);
            Assert.Equal(51.39095, first.Geolocation.East.RealAngel, 4);
            // GetRecord on the line that is no record gives an empty string, and the next
            // GetGPSRecord still reads the second good line.
            Assert.Equal(string.Empty, card.GetRecord());
            GPSRecord second = card.GetGPSRecord();
            Assert.Equal("ID:1,GeoLocation:36*41'14.070\",51*23'27.402\",DateTime:25/05/03,17:15", second.ToString());
            // Null at the end of the file.
            Assert.Null(card.GetGPSRecord());

            // LoadFromFile skips the bad line and gives the same two raw records.
            GPSRecord[] fromFile = GPSRecord.LoadFromFile(path);
            Assert.Equal(new[] { first.RawData, second.RawData }, fromFile.Select(r => r.RawData));
            // The two points should be one degree of arc apart on a sphere of radius 6371, that is
            // 6371 × π / 180 ≈ 111.195, compared to three decimals.
            Assert.Equal(6371 * Math.PI / 180, GeoLocation.GetSurfaceDistanceBetween(first.Geolocation, second.Geolocation), 3);
        }

        [Fact]
        public void FaceIdUserAndEventsParse()
        {
            // prvg_admin maps to CommonAdministrator, an empty calid gives CalculateID -1, and
            // each face_data line adds one entry.
            FaceIdUserInfo user = FaceIdUserInfo.Parse("id=\"7\" name=\"Sara\" calid=\"\" card_num=\"123\" authority=\"prvg_admin\" check_type=\"card&face\" opendoor_type=\"face\" \r\nface_data=\"AAA\"\r\nface_data=\"BBB\"");
            Assert.Equal(FaceIdAuthority.CommonAdministrator, user.Authority);
            Assert.Equal(-1, user.CalculateID);

            // Parse must read back ToString's text with every field the same.
            FaceIdUserInfo again = FaceIdUserInfo.Parse(user.ToString());
            Assert.Equal(7, again.Id);
            Assert.Equal(FaceIdAuthority.CommonAdministrator, again.Authority);
            Assert.Equal("Sara", again.UserName);
            Assert.Equal("123", again.CardNumber);
            // card&face becomes the two flags combined.
            Assert.Equal(FaceIdCheckmethodType.Card | FaceIdCheckmethodType.Face, again.CheckmethodType);
            Assert.Equal(FaceIdCheckmethodType.Face, again.OpenDoorType);
            Assert.Equal(new[] { "AAA", "BBB" }, again.FaceData);

            FaceIdRecord face = FaceIdRecord.Parse("<Event time=\"2024-03-15 08:30:00\" id=\"1234\" name=\"Ali\" type=\"face\">");
            Assert.Equal(1234, face.ID);
            Assert.Equal(new DateTime(2024, 3, 15, 8, 30, 0), face.DateTime);
            Assert.Equal("Ali", face.UserName);
            Assert.Equal(FaceIdCheckmethodType.Face, face.FaceIdCheckmethodType);

            // The dev_id attribute is accepted, and the event's IOType stays None.
            FaceIdRecord card = FaceIdRecord.Parse("<Event time=\"2024-03-16 17:05:00\" dev_id=\"3\" id=\"99\" name=\"Reza\" type=\"card\">");
            Assert.Equal(99, card.ID);
            Assert.Equal(FaceIdCheckmethodType.Card, card.FaceIdCheckmethodType);
            Assert.Equal(IOType.None, card.IOType);
            // Empty text throws InvalidRecordException rather than returning null.
            Assert.Throws<InvalidRecordException>(() => FaceIdRecord.Parse(""));
        }
    }
}
