/*
 * Tests exercise TibboDS, TibboDSManager and TCP connections against the TibboStandIn that
 * Devices.Clock places in front of a clock, each on a fresh address. They cover discovery and
 * state reports, settings that need a login, a password-protected module in a clock's connection
 * path, and a Connection's baud rate. Results are checked against the module's Settings, Password,
 * Resets and LoggedIn fields.
 */
using System.Linq;
using System.Net;
using DeviceStandIn;
using TorleTor;
using Xunit;

namespace TorleTor.Tests
{
    /// <summary>The Tibbo DS network module in front of the clock, against its stand-in.</summary>
    public class TibboTests
    {
        private static TibboStandIn Module(out string ip)
        {
            TibboStandIn module;
            Devices.Clock(out ip, out module);
            return module;
        }

        [Fact]
        public void ModuleIsFoundWithItsState()
        {
            string ip;
            TibboStandIn module = Module(out ip);
            module.Owner = "Office";

            // ActiveDevices finds exactly one module at the address, and GetTibboDSState reports
            // the same fields; the loop checks both.
            TibboDS found = TibboDSManager.ActiveDevices(IPAddress.Parse(ip)).Single();
            TibboDS state = TibboDSManager.GetTibboDSState(IPAddress.Parse(ip));

            foreach (TibboDS ds in new[] { found, state })
            {
                Assert.Equal(ip, ds.IPAddress);
                Assert.Equal("0.36.119.80.35.217", ds.MACAddress);
                Assert.Equal(1001, ds.DataPortNumber);
                Assert.Equal("Office", ds.OwnerName);
                Assert.Equal("DS01", ds.DeviceName);
                Assert.Equal(DSProgrammingMode.None, ds.ProgrammingMode);
                Assert.Equal(DSIPAddressStatus.FixedSetManually, ds.IPAddressStatus);
                Assert.Equal(DSDataConnectionStatus.Closed, ds.DataConnectionStatus);
            }
        }

        [Fact]
        public void SettingsAreSetAfterLogin()
        {
            string ip;
            TibboStandIn module = Module(out ip);
            // The TibboDS is built from the module's Mac before it connects.
            var ds = new TibboDS(module.Mac);

            Assert.True(ds.Connect(ip));
            // Settings are refused before a login.
            Assert.False(ds.SetConnectionTimeout(5));
            Assert.False(ds.Login("wrong"));
            Assert.True(ds.Login(""));
            Assert.True(ds.SetConnectionTimeout(150));
            Assert.True(ds.SetTransportProtocol(TransportProtocolMode.TCP));
            Assert.True(ds.SetRoutingMode(RoutingMode.Server));
            Assert.True(ds.SetSourceIPFiltering(true));
            Assert.True(ds.SetDataLogin(false));
            Assert.True(ds.SetSerialInterface(SerialInterfaceMode.FullDuplex));
            Assert.True(ds.SetFlowControl(true));
            Assert.True(ds.SetDTRMode(DTRMode.Idle));
            Assert.True(ds.SetBaudrate(BaudrateMode.B19200));
            Assert.True(ds.SetParity(ParityMode.Even));
            Assert.True(ds.SetBitsPerByte(BitsPerByteMode.B8));
            Assert.True(ds.SetMaximumPacketLength(200));
            Assert.True(ds.SetMaximumIntercharacterDelay(10));
            Assert.Equal(BaudrateMode.B19200, ds.GetBaudrate());
            // The stored values are read back raw from Settings by key.
            Assert.Equal(new[] { "99", "1", "4", "200", "10" },
                         new[] { "SCT", "STP", "SBR", "SML", "SMD" }.Select(k => module.Settings[k]));
            // The new password is kept through Reset and is the one the next Login accepts.
            Assert.True(ds.SetPassword("abc"));
            Assert.Equal("abc", module.Password);
            Assert.True(ds.Reset());
            Assert.Equal(1, module.Resets);
            Assert.True(ds.Login("abc"));
            Assert.True(ds.Logout());
            // Logout clears the module's LoggedIn flag.
            Assert.False(module.LoggedIn);
            ds.Disconnect();
        }

        [Fact]
        public void ProtectedModuleLetsTheClockAnswerAfterItsLogin()
        {
            string ip;
            TibboStandIn module = Module(out ip);
            module.Protected = true;
            module.Password = "secret";

            // The connection carries login data with NetworkModuleType.Tibbo. With these arguments
            // the clock answers through the protected module.
            var clock = new Clock(ConnectionFactory.CreateTCPIPConnection(ip, 1001, 0, 1500, 1000, true, "admin", "secret7", NetworkModuleType.Tibbo),
                                  ProtocolType.RS485, 1, ProtocolType.Suprema);
            Assert.True(clock.TestConnection());
            Assert.Equal("TA100", clock.GetModel());

            // Differs from the connection above only in its password argument. GetModel then
            // throws TibboDSLoginException instead of reaching the clock.
            var intruder = new Clock(ConnectionFactory.CreateTCPIPConnection(ip, 1001, 0, 1500, 1000, true, "admin", "guess", NetworkModuleType.Tibbo),
                                     ProtocolType.RS485, 1, ProtocolType.Suprema);
            Assert.Throws<TibboDSLoginException>(() => intruder.GetModel());
        }

        [Fact]
        public void ConnectionBaudRateIsReadAndSetThroughTheModule()
        {
            string ip;
            TibboStandIn module = Module(out ip);
            Connection connection = Devices.Tcp(ip);

            // Connection.BaudRate is read from the module's settings.
            Assert.Equal(9600, connection.BaudRate);
            // 20000 is not kept as given. Setting it stores "4" under SBR, resets the module once,
            // and reads back as 19200.
            connection.BaudRate = 20000;
            Assert.Equal("4", module.Settings["SBR"]);
            Assert.Equal(1, module.Resets);
            Assert.Equal(19200, connection.BaudRate);
        }
    }
}
