/*
 * Configures and queries a network device server through text commands, in two independent ways.
 * The static Login, Logout, SendCommand and GetResult work over a caller's Connection; they frame
 * each command between an ASCII 02 and a carriage return and retry failed sends. The instance
 * methods need Connect first. They send unframed code page 1252 text to UDP port 32767 over the
 * shared _udpClient, then wait for a reply, and most setters succeed only when it is exactly "A".
 * Pars and TryPars build an instance from a slash-separated status reply, such as those
 * TibboDSManager collects from broadcasts.
 */
using System.Windows.Forms;
using System;
using System.Threading;
using TorleTor;
using System.Drawing.Imaging;
using System.Net;
using System.Net.Sockets;

namespace TorleTor
{
    public class TibboDS
    {
        /// <summary>
        /// Number of 50 ms polls GetResult makes before treating silence as the end of a reply,
        /// about half a second.
        /// </summary>
        private const int MaxRetryCout = 10;

        private const string LoginCommand = "L";
        private const string LogoutCommand = "O";

        /// <summary>
        /// Every instance setter, both Login methods and the instance Logout succeed only when the
        /// reply equals this exactly.
        /// </summary>
        private const string OkReply = "A";
        private const string RejectedReply = "R";
        private const string DeniedReply = "D";

        // data query UDP protocol use raw UDP
        private UdpClient _udpClient;

        #region Properties

        /// <summary>
        /// Set from the constructor argument as given; no format is checked.
        /// </summary>
        public string MACAddress { get; set; }

        public int DataPortNumber { get; set; }

        public DSProgrammingMode ProgrammingMode { get; set; }

        public DSErrorStatus ErrorStatus { get; set; }

        public DSIPAddressStatus IPAddressStatus { get; set; }

        public DSDataConnectionStatus DataConnectionStatus { get; set; }

        public DSOverflowState EthernetToSerialBufferOverflowState { get; set; }

        public DSOverflowState SerialToEthernetBufferOverflowState { get; set; }

        public string OwnerName { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// Not set by Pars; TibboDSManager fills it from the sender address of the reply.
        /// </summary>
        public string IPAddress { get; set; }

        #endregion

        public TibboDS(string macAddress)
        {
            MACAddress = macAddress;
        }

        #region Public Methods

        /// <summary>
        /// Wraps the command as ASCII 02, command, carriage return, and resends after any
        /// exception. It rethrows once the failure count equals connection.RetryCount, so a
        /// RetryCount of 3 allows three attempts. With 0 or less the counts never match, and
        /// sending repeats until one succeeds.
        /// </summary>
        private static void SendCommand(Connection connection, string command)
        {
            // must start with character with ASCII 02
            command = ((char)2) + command + "\r";

            int retryCount = 0;
            while (true)
            {
                try
                {
                    connection.SendCommandWithoutEncoding(command);
                }
                catch
                {
                    retryCount++;
                    if (retryCount == connection.RetryCount)
                    {
                        throw;
                    }
                    else
                    {
                        // retry
                        continue;
                    }
                }
                break;
            }
        }

        private static string GetResult(Connection connection, int resultLength)
        {
            // Reads two more characters than the payload and drops the first and last: with
            // resultLength 1, a three-character reply with 'A' in the middle yields "A". If the
            // returned string is shorter than two characters, Substring throws.
            string result = connection.GetResultWithoutDecoding(resultLength + 2);
            // remove starting character with ASCII 02 and after characters of reply
            result = result.Substring(1, result.Length - 2);
            return result;
        }

        /// <summary>
        /// Null becomes empty and anything past six characters is dropped, so "abcdefgh" sends
        /// "Labcdef". Returns false for any reply other than "A". Any exception, including a send
        /// that used up its retries, is replaced by TibboDSLoginException without the original.
        /// </summary>
        public static bool Login(Connection connection, string loginPassword)
        {
            try
            {
                if (loginPassword == null)
                    loginPassword = string.Empty;

                if (loginPassword.Length > 6)
                {
                    loginPassword = loginPassword.Substring(0, 6);
                }

                string command = LoginCommand + loginPassword;
                SendCommand(connection, command);
                string reply = GetResult(connection, 1);
                if (reply == OkReply)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                throw new TibboDSLoginException();
            }
        }

        public static void Logout(Connection connection)
        {
            // Sends "O" without waiting for a reply; a send failure after the retries propagates.
            SendCommand(connection, LogoutCommand);
        }

        /// <summary>
        /// While the current socket reports Connected, returns true at once and ignores ipAddress,
        /// keeping the old target. Otherwise any old client is closed and a new one targets port
        /// 32767. Any exception, such as a name that cannot be resolved, leaves _udpClient null and
        /// returns false.
        /// </summary>
        public bool Connect(string ipAddress)
        {
            try
            {
                if (_udpClient != null && _udpClient.Client.Connected)
                    return true;

                Disconnect();
                _udpClient = new UdpClient();
                // For UDP this only fixes the default peer and exchanges no packet, so success
                // does not show that the device is reachable.
                _udpClient.Connect(ipAddress, 32767);

                return true;
            }
            catch
            {
                Disconnect();
                return false;
            }
        }

        /// <summary>
        /// Does nothing when already disconnected; afterwards every instance command returns false
        /// or an empty string until Connect succeeds.
        /// </summary>
        public void Disconnect()
        {
            if (_udpClient != null)
            {
                _udpClient.Close();
                _udpClient = null;
            }
        }

        /// <summary>
        /// Sends raw code page 1252 bytes, with none of the ASCII 02 and carriage return framing
        /// that the static overload adds. Returns false when not connected or when the send throws.
        /// </summary>
        private bool SendCommand(string command)
        {
            if (_udpClient != null && _udpClient.Client.Connected)
            {
                try
                {
                    byte[] buffer = System.Text.Encoding.GetEncoding(1252).GetBytes(command);
                    _udpClient.Send(buffer, buffer.Length);
                    return true;
                }
                catch
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the received datagram decoded as code page 1252. It returns an empty string when
        /// not connected, when nothing arrives within about half a second (10 polls 50 ms apart),
        /// or on any exception. DoEvents runs between polls, so the calling thread's window
        /// messages are processed while it waits.
        /// </summary>
        private string GetResult()
        {
            if (_udpClient != null && _udpClient.Client.Connected)
            {
                try
                {
                    IPEndPoint distantEP = new IPEndPoint(System.Net.IPAddress.Any, 0);
                    bool canceled = false;
                    byte[] distantHostReply = null;

                    // After each datagram the wait starts again, so only the last datagram before
                    // about half a second of silence is returned, and every call takes at least
                    // that long.
                    while (!canceled)
                    {
                        int retryCout = 0;
                        while (_udpClient.Available == 0)
                        {
                            if (_udpClient.Available == 0)
                            {
                                retryCout++;
                                if (retryCout >= MaxRetryCout)
                                {
                                    canceled = true;
                                    break;
                                }
                            }
                            System.Threading.Thread.Sleep(50);
                            System.Windows.Forms.Application.DoEvents();
                        }

                        if (!canceled)
                            distantHostReply = _udpClient.Receive(ref distantEP);
                    }

                    if (distantHostReply != null)
                        return System.Text.Encoding.GetEncoding(1252).GetString(distantHostReply);
                    else
                        return string.Empty;
                }
                catch
                {
                    return string.Empty;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Same password handling as the static Login, but over UDP. A failed send skips the wait
        /// and returns false, and no exception is converted.
        /// </summary>
        public bool Login(string loginPassword)
        {
            if (loginPassword == null)
                loginPassword = string.Empty;

            if (loginPassword.Length > 6)
            {
                loginPassword = loginPassword.Substring(0, 6);
            }

            string command = LoginCommand + loginPassword;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        /// <summary>
        /// Unlike the static Logout, waits for and requires an "A" reply.
        /// </summary>
        public bool Logout()
        {
            return this.SendCommand(LogoutCommand) && this.GetResult() == OkReply;
        }

        /// <summary>
        /// loginPassword must not be null: unlike Login, null is not turned into an empty string,
        /// so .Length throws. Up to six characters are sent after "SPW".
        /// </summary>
        public bool SetPassword(string loginPassword)
        {
            if (loginPassword.Length > 6)
            {
                loginPassword = loginPassword.Substring(0, 6);
            }

            string command = "SPW" + loginPassword;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        /// <summary>
        /// Values above 99 are capped and sent unpadded in decimal: 5 sends "SCT5" and 250 sends
        /// "SCT99".
        /// </summary>
        public bool SetConnectionTimeout(uint timeout)
        {
            if (timeout > 99)
                timeout = 99;

            string command = "SCT" + timeout;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        /// <summary>
        /// This and the other enum setters below append the enum's integer value in decimal, so a
        /// value of 2 sends "STP2"; no range check is made.
        /// </summary>
        public bool SetTransportProtocol(TorleTor.TransportProtocolMode transportProtocolMode)
        {
            string command = "STP" + (int)transportProtocolMode;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        public bool SetRoutingMode(TorleTor.RoutingMode routingMode)
        {
            string command = "SRM" + (int)routingMode;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        /// <summary>
        /// The boolean setters send 1 for true and 0 for false, so true sends "SSF1".
        /// </summary>
        public bool SetSourceIPFiltering(bool enable)
        {
            int index = enable ? 1 : 0;
            string command = "SSF" + index;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        public bool SetDataLogin(bool enable)
        {
            int index = enable ? 1 : 0;
            string command = "SDL" + index;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        public bool SetSerialInterface(TorleTor.SerialInterfaceMode serialInterfaceMode)
        {
            string command = "SSI" + (int)serialInterfaceMode;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        public bool SetFlowControl(bool enable)
        {
            int index = enable ? 1 : 0;
            string command = "SFC" + index;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        public bool SetDTRMode(TorleTor.DTRMode dtrMode)
        {
            string command = "SDT" + (int)dtrMode;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        /// <summary>
        /// Expects "A" followed by decimal digits and casts the number to BaudrateMode, so "A5"
        /// gives value 5. An empty reply, any other first character or a failed send all return
        /// B300, which cannot be told apart from a real B300. A bare "A", or non-digits after it,
        /// makes int.Parse throw.
        /// </summary>
        public TorleTor.BaudrateMode GetBaudrate()
        {
            if (this.SendCommand("GBR"))
            {
                string result = this.GetResult();
                if (!string.IsNullOrEmpty(result))
                {
                    if (result[0] + "" == OkReply)
                    {
                        return (TorleTor.BaudrateMode)(int.Parse(result.Substring(1, result.Length - 1)));
                    }
                }
                return TorleTor.BaudrateMode.B300;
            }
            return TorleTor.BaudrateMode.B300;
        }

        public bool SetBaudrate(TorleTor.BaudrateMode baudrateMode)
        {
            string command = "SBR" + (int)baudrateMode;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        public bool SetParity(TorleTor.ParityMode parityMode)
        {
            string command = "SPR" + (int)parityMode;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        public bool SetBitsPerByte(TorleTor.BitsPerByteMode bitsPerByteMode)
        {
            string command = "SBB" + (int)bitsPerByteMode;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        /// <summary>
        /// Clamped to 1–255: 0 sends "SML1" and 300 sends "SML255".
        /// </summary>
        public bool SetMaximumPacketLength(uint length)
        {
            if (length > 255)
                length = 255;
            if (length < 1)
                length = 1;

            string command = "SML" + length;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        /// <summary>
        /// Capped at 255 with no lower bound, so 0 sends "SMD0".
        /// </summary>
        public bool SetMaximumIntercharacterDelay(uint delay)
        {
            if (delay > 255)
                delay = 255;

            string command = "SMD" + delay;

            return this.SendCommand(command) && this.GetResult() == OkReply;
        }

        public bool Reset()
        {
            // Counts as success only when the send works and no datagram comes back within the
            // wait; an "A" reply makes it return false.
            return this.SendCommand("E") && this.GetResult() == string.Empty;
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Splits on '/' and needs at least six fields. Field 1 is the decimal data port, fields 2
        /// and 3 hold status flag characters, field 4 is the owner name and field 5 the device
        /// name. Too few fields, short flag fields or a non-numeric port throw.
        /// </summary>
        public static TibboDS Pars(string data)
        {
            string[] fields = data.Split('/');
            // The first character of field 0 is dropped and the rest becomes the MAC address.
            TibboDS tibboDS = new TibboDS(fields[0].Substring(1, fields[0].Length - 1));

            tibboDS.DataPortNumber = int.Parse(fields[1]);

            // fields[2][0] is never read; chars 1 to 4 give programming mode, error status, IP
            // status and data connection status. For example "xS*IC" gives Serial,
            // NoErrorsDetected, ObtainedViaDHCP and TCPConnectionEstablishedOrBeingClosed. An
            // unlisted character gets the same value as '*'.
            switch (fields[2][1])
            {
                case '*':
                    tibboDS.ProgrammingMode = DSProgrammingMode.None;
                    break;
                case 'S':
                    tibboDS.ProgrammingMode = DSProgrammingMode.Serial;
                    break;
                case 'U':
                    tibboDS.ProgrammingMode = DSProgrammingMode.OutOfBandUDP;
                    break;
                case 'T':
                    tibboDS.ProgrammingMode = DSProgrammingMode.InbandTCPOrCommandPhaseTCP;
                    break;
                default:
                    tibboDS.ProgrammingMode = DSProgrammingMode.None;
                    break;
            }

            switch (fields[2][2])
            {
                case '*':
                    tibboDS.ErrorStatus = DSErrorStatus.NoErrorsDetected;
                    break;
                case 'E':
                    tibboDS.ErrorStatus = DSErrorStatus.RunningInTheErrorMode;
                    break;
                case 'N':
                    tibboDS.ErrorStatus = DSErrorStatus.EthernetPortFailure;
                    break;
                default:
                    tibboDS.ErrorStatus = DSErrorStatus.NoErrorsDetected;
                    break;
            }

            switch (fields[2][3])
            {
                case '*':
                    tibboDS.IPAddressStatus = DSIPAddressStatus.NotObtainedYet;
                    break;
                case 'I':
                    tibboDS.IPAddressStatus = DSIPAddressStatus.ObtainedViaDHCP;
                    break;
                case 'M':
                    tibboDS.IPAddressStatus = DSIPAddressStatus.FixedSetManually;
                    break;
                default:
                    tibboDS.IPAddressStatus = DSIPAddressStatus.NotObtainedYet;
                    break;
            }

            switch (fields[2][4])
            {
                case '*':
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.Closed;
                    break;
                case 'A':
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.SendingARPOrEstablishingPPPLink;
                    break;
                case 'C':
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.TCPConnectionEstablishedOrBeingClosed;
                    break;
                case 'F':
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.LinkServerLoginFailed;
                    break;
                case 'O':
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.BeingEstablished;
                    break;
                case 'U':
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.UDPConnectionEstablished;
                    break;
                case 'R':
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.ResetByRemoteHost;
                    break;
                case 'L':
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.LinkServerLoginInProgress;
                    break;
                default:
                    tibboDS.DataConnectionStatus = DSDataConnectionStatus.Closed;
                    break;
            }

            // Chars 0 and 1 of fields[3] are the two buffer overflow flags; only 'E' and 'S'
            // respectively mean an overflow.
            switch (fields[3][0])
            {
                case '*':
                    tibboDS.EthernetToSerialBufferOverflowState = DSOverflowState.NoOverflow;
                    break;
                case 'E':
                    tibboDS.EthernetToSerialBufferOverflowState = DSOverflowState.OverflowDetected;
                    break;
                default:
                    tibboDS.EthernetToSerialBufferOverflowState = DSOverflowState.NoOverflow;
                    break;
            }

            switch (fields[3][1])
            {
                case '*':
                    tibboDS.SerialToEthernetBufferOverflowState = DSOverflowState.NoOverflow;
                    break;
                case 'S':
                    tibboDS.SerialToEthernetBufferOverflowState = DSOverflowState.OverflowDetected;
                    break;
                default:
                    tibboDS.SerialToEthernetBufferOverflowState = DSOverflowState.NoOverflow;
                    break;
            }

            // Device owner name
            tibboDS.OwnerName = fields[4];

            // Device name
            tibboDS.DeviceName = fields[5];

            // Fields after index 5 are ignored, and since '/' splits the fields, a name containing
            // one is cut short.
            return tibboDS;
        }

        /// <summary>
        /// Turns any exception from Pars into false with a null result; TibboDSManager relies on
        /// this to skip unparsable replies.
        /// </summary>
        public static bool TryPars(string data, out TibboDS tibboDS)
        {
            try
            {
                tibboDS = TibboDS.Pars(data);
                return true;
            }
            catch
            {
                tibboDS = null;
                return false;
            }
        }
        #endregion
    }
}
