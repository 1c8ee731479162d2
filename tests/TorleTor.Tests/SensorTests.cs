/*
 * Tests drive TorleTor's Sensor against a FingerprintModule served over TCP. The module is reached
 * either through a Clock that hands the module's line to the PC, or served alone on its own
 * address. Each test builds a fresh device on a new address through the helpers below, so no state
 * carries from one test to the next. The module's Users, Parameters and LastImage are read
 * directly to check what each client call changed. Scans only have something to read after
 * PutFinger places a finger; without one, Identify waits until it is cancelled.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using DeviceStandIn;
using TorleTor;
using Xunit;

namespace TorleTor.Tests
{
    /// <summary>The fingerprint module, through the clock and on its own, against the stand-in.</summary>
    public class SensorTests
    {
        /// <summary>
        /// Overload for tests that never use the device's address; the ip out value is dropped.
        /// </summary>
        private static Clock ConnectedClock(out ClockStandIn device, out FingerprintModule module)
        {
            string ip;
            return ConnectedClock(out device, out module, out ip);
        }

        /// <summary>
        /// Serves a ClockStandIn on a fresh address and connects a Clock to it over TCP with the
        /// RS485 and Suprema protocols. It asserts that ConnectToSensor succeeded, so every caller
        /// starts with the module line already handed to the PC. Callers drive the returned clock's
        /// Sensor property.
        /// </summary>
        private static Clock ConnectedClock(out ClockStandIn device, out FingerprintModule module, out string ip)
        {
            device = Devices.Clock(out ip);
            module = device.Fpm;
            var clock = new Clock(Devices.Tcp(ip), ProtocolType.RS485, 1, ProtocolType.Suprema);
            Assert.True(clock.ConnectToSensor());
            return clock;
        }

        private static Sensor Module(out FingerprintModule module, ProtocolType protocol = ProtocolType.Suprema)
        {
            // A new address per call keeps modules from different tests apart, although they all
            // listen on port 1001.
            string ip = Devices.NextAddress();
            // Out set to TextWriter.Null keeps the module's log out of the test output.
            module = new FingerprintModule { Out = System.IO.TextWriter.Null };
            // With null as the first argument, only the fingerprint module is served, with no
            // clock in front of it. The Sensor built next talks to it directly with the chosen
            // protocol.
            Program.Serve(null, module, IPAddress.Parse(ip), 1001);
            return new Sensor(Devices.Tcp(ip), protocol);
        }

        /// <summary>
        /// Places finger number finger before EnrollByScan so the scan reads it. Later, placing the
        /// same number matches this user in Identify and Verify, and a different number does not.
        /// </summary>
        private static SensorRecord Enroll(Sensor sensor, FingerprintModule module, int id, int finger, EnrollOptions option = EnrollOptions.Add_New)
        {
            module.PutFinger(finger);
            return sensor.EnrollByScan(id, option);
        }

        [Fact]
        public void ClockHandsItsLineToTheSensorAndTakesItBack()
        {
            ClockStandIn device;
            FingerprintModule module;
            string ip;
            Clock clock = ConnectedClock(out device, out module, out ip);

            // Both sides must agree after connecting: the device reports FpmToPc and the clock its
            // PcToFPM flag.
            Assert.True(device.FpmToPc && clock.PcToFPM);
            Assert.Equal("SFM3030 V1.8", clock.Sensor.SensorVersion);
            // Raw parameter bytes the module holds once the clock has connected to it.
            Assert.Equal(0x3A, module.Parameters[0x62]);
            Assert.Equal(0x31, module.Parameters[0x6C]);
            Assert.Equal(0x30, module.Parameters[0x65]);
            Assert.False(clock.Sensor.IsBusy());

            Assert.True(clock.DisconnectFromSensor());
            Assert.False(device.FpmToPc);
            // Giving the line back does not close the clock's own connection, which still answers.
            Assert.True(clock.TestConnection());

            // A second client on RS232 toggles the same switch directly. true sets FpmToPc and
            // false clears it, with no ConnectToSensor call.
            var rs232 = new Clock(Devices.Tcp(ip), ProtocolType.RS232, 1, ProtocolType.Suprema);
            Assert.True(rs232.SwitchFPMBetweenMainboardAndPC(true));
            Assert.True(device.FpmToPc);
            Assert.True(rs232.SwitchFPMBetweenMainboardAndPC(false));
            Assert.False(device.FpmToPc);
            Assert.Equal("TA100", rs232.GetModel());
        }

        [Fact]
        public void EnrollByScanTemplateAndImage()
        {
            ClockStandIn device;
            FingerprintModule module;
            Sensor sensor = ConnectedClock(out device, out module).Sensor;

            SensorRecord enrolled = Enroll(sensor, module, 12, 1);
            Assert.Equal(ScanState.Success, enrolled.ScanState);
            Assert.Equal(12, enrolled.ID);
            // Returns Exist_ID for the taken ID 12 even though no finger was placed first.
            Assert.Equal(ScanState.Exist_ID, sensor.EnrollByScan(12, EnrollOptions.Add_New).ScanState);
            // With Auto_ID the 0 passed is not kept: with only 12 in use, the module assigns ID 1.
            Assert.Equal(1, Enroll(sensor, module, 0, 2, EnrollOptions.Auto_ID).ID);

            byte[] template = sensor.GetUserTemplate(12, 0);
            Assert.Equal(ScanState.Success, sensor.EnrollByTemplate(30, template, EnrollOptions.Add_New).ScanState);
            // The template read from user 12 and enrolled under 30 is stored byte for byte the
            // same.
            Assert.Equal(module.Users[12].Templates[0], module.Users[30].Templates[0]);

            var bitmap = new Bitmap(FingerprintModule.Width, FingerprintModule.Height);
            // A gray ellipse on a bitmap of the module's Width by Height is enough for
            // EnrollByImage to succeed in both Gray and Binary formats.
            using (Graphics g = Graphics.FromImage(bitmap)) g.FillEllipse(Brushes.Gray, 10, 10, 60, 40);
            Assert.Equal(ScanState.Success, sensor.EnrollByImage(40, EnrollOptions.Add_New, bitmap, TorleTor.ImageFormat.Gray).ScanState);
            Assert.Equal(ScanState.Success, sensor.EnrollByImage(41, EnrollOptions.Add_New, bitmap, TorleTor.ImageFormat.Binary).ScanState);
            // The order is part of the assertion: Users.Keys come out in ascending ID order.
            Assert.Equal(new[] { 1, 12, 30, 40, 41 }, module.Users.Keys);
        }

        [Fact]
        public void IdentifyAndVerifyMatchTheFingerOnly()
        {
            FingerprintModule module;
            Sensor sensor = Module(out module);
            Enroll(sensor, module, 12, 1);
            Enroll(sensor, module, 2345, 2);

            // Only the placed finger decides the result: finger 2 was enrolled as 2345, so
            // Identify returns that ID.
            module.PutFinger(2);
            SensorRecord identified = sensor.Identify();
            Assert.Equal(ScanState.Success, identified.ScanState);
            Assert.Equal(2345, identified.ID);
            module.PutFinger(1);
            Assert.Equal(ScanState.Success, sensor.Verify(12).ScanState);
            // Finger 3 was never enrolled, so Verify gives Not_Matched and Identify gives
            // Not_Found. The finger is placed again before each scan.
            module.PutFinger(3);
            Assert.Equal(ScanState.Not_Matched, sensor.Verify(12).ScanState);
            module.PutFinger(3);
            Assert.Equal(ScanState.Not_Found, sensor.Identify().ScanState);
            // VerifybyTemplate compares the given bytes with user 12's stored template, with no
            // finger placed. Another user's template gives Not_Matched.
            Assert.Equal(ScanState.Success, sensor.VerifybyTemplate(12, module.Users[12].Templates[0]).ScanState);
            Assert.Equal(ScanState.Not_Matched, sensor.VerifybyTemplate(12, module.Users[2345].Templates[0]).ScanState);
        }

        [Fact]
        public void UsersAndTemplatesAreListed()
        {
            FingerprintModule module;
            Sensor sensor = Module(out module);
            Assert.True(sensor.IsEmpty());
            Enroll(sensor, module, 12, 1);
            // Continue adds a second template to the existing user 12 instead of creating a new
            // user.
            Enroll(sensor, module, 12, 4, EnrollOptions.Continue);
            Enroll(sensor, module, 2345, 2);
            // These fields are written straight into the module so the test can see that
            // GetUserIDList reports them.
            module.Users[2345].SecurityLevel = 3;
            module.Users[2345].AdministrationLevel = 1;
            module.Users[2345].SubID = 10;

            var users = sensor.GetUserIDList();
            Assert.Equal(new[] { 12, 2345 }, users.Select(u => u.UserId));
            // users[1] is 2345 because the list is in ascending ID order.
            Assert.Equal(new byte[] { 3, 1, 10 }, new[] { users[1].SecurityLevel, users[1].AdministrationLevel, users[1].SubID });
            Assert.Equal(2, sensor.GetUserTemplatesCount(12));
            // An unknown user gives a count of 0, not an error.
            Assert.Equal(0, sensor.GetUserTemplatesCount(99));
            // Counts templates, not users: 12 holds two and 2345 one, so 3.
            Assert.Equal(3, sensor.GetEnrolledFingerprintTemplatesCount());
            // Free space is Capacity minus the 3 enrolled templates.
            Assert.Equal(FingerprintModule.Capacity - 3, sensor.GetAvailableFingerprintTemplatesCount());
            Assert.Equal(module.Users[12].Templates, sensor.GetUserTemplates(12));
            Assert.Equal(module.Users[12].Templates[1], sensor.GetUserTemplate(12, 1));
            Assert.False(sensor.IsEmpty());
        }

        [Fact]
        public void DeletesReachTheModule()
        {
            FingerprintModule module;
            Sensor sensor = Module(out module);
            Enroll(sensor, module, 12, 1);
            Enroll(sensor, module, 12, 4, EnrollOptions.Continue);
            Enroll(sensor, module, 12, 5, EnrollOptions.Continue);
            Enroll(sensor, module, 2345, 2);
            Enroll(sensor, module, 7, 3);
            // Takes the bytes of user 12's third template before any delete shifts the indices.
            byte[] last = module.Users[12].Templates[2];

            // One delete by index 0 and one by the bytes of the last template remove fingers 1 and
            // 5. Only the template of finger 4 is left.
            Assert.Equal(ScanState.Success, sensor.DeleteTemplate(12, 0).ScanState);
            Assert.Equal(ScanState.Success, sensor.DeleteTemplate(12, last).ScanState);
            Assert.Single(module.Users[12].Templates);
            Assert.Equal(ScanState.Success, sensor.DeleteByID(2345).ScanState);
            Assert.Equal(new[] { 7, 12 }, sensor.GetUserIDList().Select(u => u.UserId));
            module.PutFinger(3);
            // DeleteByScan matches placed finger 3 to user 7, removes it and returns its ID.
            SensorRecord byScan = sensor.DeleteByScan();
            Assert.Equal(7, byScan.ID);
            Assert.Equal(new[] { 12 }, module.Users.Keys);
            Assert.Equal(ScanState.Success, sensor.DeleteAllTemplates().ScanState);
            Assert.True(sensor.IsEmpty());
        }

        [Fact]
        public void ImageComesInTheModulesSizeAndFormat()
        {
            FingerprintModule module;
            Sensor sensor = Module(out module);
            // The format is set before the scan so the captured image is Gray4Bit.
            Assert.True(sensor.SetImageFormat(TorleTor.ImageFormat.Gray4Bit));
            module.PutFinger(5);
            // Identify is only here to make the module capture an image; its result is not
            // checked.
            sensor.Identify();

            byte[] image = sensor.GetFingerPrintImage();
            TorleTor.ImageFormat format;
            // ConvertToBitmap is static. It reads the format from the image bytes and reports it
            // through format.
            Bitmap bitmap = Sensor.ConvertToBitmap(image, out format);

            Assert.Equal(module.LastImage, image);
            Assert.Equal(new Size(FingerprintModule.Width, FingerprintModule.Height), bitmap.Size);
            Assert.Equal(TorleTor.ImageFormat.Gray4Bit, format);
        }

        [Fact]
        public void ModuleSettingsAreKept()
        {
            FingerprintModule module;
            Sensor sensor = Module(out module);
            sensor.Prepare();

            // A timeout of 5 is accepted and 25 is refused.
            Assert.True(sensor.SetUserInputTimeout(5));
            Assert.False(sensor.SetUserInputTimeout(25));
            Assert.True(sensor.SetRotateImageState(true));
            Assert.True(sensor.SetRotation(40));
            // Raw parameter bytes the module holds after the three calls above.
            Assert.Equal(new[] { 0x35, 0x31, 0x33 }, new[] { module.Parameters[0x62], module.Parameters[0x77], module.Parameters[0x78] });
            Assert.True(sensor.SetFreeScanState(true));
            Assert.True(sensor.GetFreeScanState());
            Assert.True(sensor.SetEnrollMode(SensorEnrollMode.TwoTemplates));
            Assert.Equal(SensorEnrollMode.TwoTemplates, sensor.GetEnrollMode());
            Assert.True(sensor.SetImageFormat(TorleTor.ImageFormat.Gray));
            Assert.Equal(TorleTor.ImageFormat.Gray, sensor.GetImageFormat());
            // Setting the ImageFormat property alone sends nothing. ApplySettings writes it to the
            // module, checked here through parameter 0x6C.
            sensor.ImageFormat = TorleTor.ImageFormat.Binary;
            sensor.ApplySettings();
            Assert.Equal(0x31, module.Parameters[0x6C]);

            // The new rate reaches module.BaudRate, and the sensor still gets answers over the
            // same connection afterwards.
            Assert.True(sensor.SetBaudRate(57600));
            Assert.Equal(57600, module.BaudRate);
            Assert.False(sensor.IsBusy());
            int restarts = module.Restarts;
            // Restart makes the module count exactly one more restart.
            sensor.Restart();
            Assert.Equal(restarts + 1, module.Restarts);
            Assert.True(sensor.SetBaudRate(9600));
            Assert.False(sensor.IsBusy());
        }

        [Fact]
        public void CancelEndsAScanThatWaitsForAFinger()
        {
            FingerprintModule module;
            Sensor sensor = Module(out module);
            // A second thread cancels after one second. Identify, with no finger placed, waits
            // until then.
            new Thread(() =>
            {
                Thread.Sleep(1000);
                sensor.CancelOperation();
            }).Start();

            // The exception is TorleTor's own OperationCanceledException, not the System one.
            // Afterwards IsBusy is false, so the module is free again.
            Assert.Throws<TorleTor.OperationCanceledException>(() => sensor.Identify());
            Assert.False(sensor.IsBusy());
        }

        [Fact]
        public void BioProtocolDrivesTheModule()
        {
            FingerprintModule module;
            // The same module, driven with the Bio protocol, gives the same version string and the
            // same enroll and identify results.
            Sensor sensor = Module(out module, ProtocolType.Bio);
            sensor.Prepare();

            Assert.Equal("SFM3030 V1.8", sensor.SensorVersion);
            Assert.Equal(ScanState.Success, Enroll(sensor, module, 12, 1).ScanState);
            module.PutFinger(1);
            Assert.Equal(12, sensor.Identify().ID);
        }
    }
}
