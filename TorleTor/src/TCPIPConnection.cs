/*
 * Connects to a clock over TCP and shares one socket among all connection objects that name the
 * same host. A static list of PortData entries, guarded by SocketsListLock, holds each shared
 * socket with its three command locks and a count of the connections using it. Connect reuses or
 * replaces an entry, and Disconnect closes the socket only when its last user leaves. Write sends
 * large buffers in paced chunks, and Read never waits for data. For Tibbo network modules the
 * class also logs in to check a password and reads or sets the serial baud rate through TibboDS.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TorleTor
{
    public class TCPIPConnection : Connection
    {
        /// <summary>
        /// Writes of this many bytes or more are split into chunks of this size.
        /// </summary>
        private const int MaxPacketSize = 512;
        private static readonly Object SocketsListLock = new Object();
        /// <summary>
        /// Shared by every instance. Entries are keyed by the host string exactly as given, so two
        /// spellings of one address get separate sockets.
        /// </summary>
        private static readonly List<PortData> SocketsList = new List<PortData>();
        private Socket _socket;
        private string _host;
        private int _port;
        /// <summary>
        /// Cached baud rate of the Tibbo module; 0 means it has not been read or was not
        /// recognized.
        /// </summary>
        private int _baudRate;

        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                _port = value;
            }
        }

        /// <summary>
        /// Host name or address; it is also the key into the shared socket list.
        /// </summary>
        public string IP
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
            }
        }

        public NetworkModuleType NetworkModuleType { get; set; }
        /// <summary>
        /// IsProtected together with a Tibbo module makes Connect check Password by logging in to
        /// the module.
        /// </summary>
        public bool IsProtected { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TCPIPConnection"/> class.
        /// </summary>
        public TCPIPConnection()
        {
            // Defaults: 3000 ms read timeout, 1000 ms write timeout, and the local host on port
            // 1001.
            ReadTimeout = 3000;
            WriteTimeout = 1000;
            _host = "127.0.0.1";
            _port = 1001;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TCPIPConnection"/> class.
        /// </summary>
        /// <param name="ip">نام یا آدرس کنترلر                </param>
        /// <param name="port">پورت کنترلر در صورت نت نبودن نیازی به مقدار دهی ندارد</param>
        /// <param name="readTimeOut">میزان انتظار در روند خواندن اطلاعات از کنترلر                </param>
        /// <param name="writeTimeOut">میزان انتظار در روند نوشن اطلاعات در کنترلر</param>
        public TCPIPConnection(string ip, int port, int readTimeOut, int writeTimeOut)
        {
            ReadTimeout = readTimeOut;
            WriteTimeout = writeTimeOut;
            _host = ip;
            _port = port;
            Log("Debug",
                TraceEventType.Information,
                1,
                "Create TCPIP connention with this properties in TCPIPConnection class constructor: " + Environment.NewLine
                + "Host Name: " + _host + Environment.NewLine
                + "BaudRate: " + _port.ToString() + Environment.NewLine
                + "ReadTimeout: " + ReadTimeout + Environment.NewLine
                + "WriteTimeout: " + writeTimeOut + Environment.NewLine);
        }

        /// <summary>
        /// بررسی می کند که برای یک رشته ساکت آدرس در حال حاضر ساکتی در لیست موجود هست یا خیر
        /// </summary>
        private static PortData GetFromActiveSocketsList(string remoteHost)
        {
            // Returns the first entry whose host string equals remoteHost, or null; it only looks
            // the entry up and does not test the socket.
            lock (SocketsListLock)
            {
                PortData portData = null;
                for (int i = 0; i < SocketsList.Count; i++)
                {
                    if (SocketsList[i].Data == remoteHost)
                    {
                        portData = SocketsList[i];
                        break;
                    }
                }

                return portData;
            }
        }

        /// <summary>
        /// فعال وجود دارد لیست از این  IP بسته شده و ساکت در مورد
        /// </summary>
        private static void RemoveFromActiveSocketsList(string remoteHost)
        {
            // Closes the first matching socket and removes its entry, even while other connection
            // objects still hold it.
            lock (SocketsListLock)
            {
                for (int i = 0; i < SocketsList.Count; i++)
                {
                    if (SocketsList[i].Data == remoteHost)
                    {
                        ((Socket)SocketsList[i].Port).Close();
                        SocketsList.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// تلاش برای وصل شدن به سوکت
        /// </summary>
        private Socket ConnectSocket()
        {
            // The first attempt lets the socket resolve the host itself over IPv4; any failure
            // falls through to the DNS lookup below.
            var newSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            try
            {
                newSocket.Connect(_host, _port);
                if (!newSocket.Connected)
                {
                    newSocket.Close();
                    newSocket = null;
                }
            }
            catch (Exception)
            {
                // ممکن است خطایی که در سول آدرس بافته شود
                newSocket.Close();
                newSocket = null;
            }

            if (newSocket == null)
            {
                // Each resolved address is tried in order with a socket of its family. A Connect
                // that throws here is not caught, so the exception leaves the method and later
                // addresses are not tried. If no address connects, the method returns null.
                IPHostEntry ipHostInfo = Dns.GetHostEntry(_host);
                foreach (IPAddress address in ipHostInfo.AddressList)
                {
                    var remoteEP = new IPEndPoint(address, _port);
                    var tempSocket = new Socket(remoteEP.AddressFamily, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    tempSocket.Connect(remoteEP);

                    if (tempSocket.Connected)
                    {
                        newSocket = tempSocket;
                        break;
                    }
                    tempSocket.Close();
                }
            }

            return newSocket;
        }

        /// <summary>
        /// ایجاد یک پورت داده جدید و افزودن آن به لسیت پورت های داده فعال
        /// </summary>
        private PortData CreateNewSocket()
        {
            // If ConnectSocket returns null, setting ReceiveTimeout throws NullReferenceException,
            // which Connect logs and swallows.
            _socket = ConnectSocket();
            // A 1 ms receive timeout keeps Receive from blocking; Read also receives only when
            // bytes are already waiting.
            _socket.ReceiveTimeout = 1;
            _socket.SendTimeout = WriteTimeout;
            _socket.ReceiveBufferSize = ReadBufferSize;
            _socket.SendBufferSize = WriteBufferSize;
            // NoDelay sends short command packets at once instead of holding them to be combined.
            _socket.NoDelay = true;

            // The new entry gets fresh lock objects and starts uninitialized; it is keyed by IP,
            // the same string the lookups use.
            var port = new PortData(new Object(), new Object(), new Object(), _socket, IP, false);
            lock (SocketsListLock)
            {
                SocketsList.Add(port);
            }

            return port;
        }

        /// <summary>
        /// تلاش برای ایجاد یک سوکت جدید و برقراری ارتباط با ساعت
        /// </summary>
        private void CreateAndConnectSocket()
        {
            //به روز رسانی پورت در مورد ایجاد ارتباط با تابع
            PortData pData = GetFromActiveSocketsList(IP);
            // _socket must be set before the check below, because IsSocketConnected probes
            // _socket.
            _socket = pData == null ? null : (Socket)pData.Port;
            // An entry whose socket fails the probe, or whose socket points at a different port of
            // the same host, is closed and dropped, and a fresh one is made.
            if (pData != null && (!IsSocketConnected() || ((IPEndPoint)_socket.RemoteEndPoint).Port != _port))
            {
                RemoveFromActiveSocketsList(IP);
                pData = null;
            }

            //ایجاد یک پورت داده جدید
            if (pData == null) pData = CreateNewSocket();
            _portData = pData;
            // Registers this object as a user of the entry; Disconnect removes it and closes the
            // socket when the count reaches zero.
            _portData.AddActiveConnections(this);

            // Copies the entry's locks, so every object on this socket serializes its commands on
            // the same lock objects.
            _sendCommandLock = pData.SendCommandLock;
            _getResultLock = pData.GetResultLock;
            _sendCommandAndGetResultLock = pData.SendCommandAndGetResultLock;

            //به روز رسانی مشخصه های اتصال به ساعت در مورد استفاده از اتصالات فعال
            Initialized = pData.Initialized;
        }

        /// <summary>
        /// تعیین آن که سوکت فعلی که به ساعت وصل است هنوز فعال هست یا خیر
        /// </summary>
        /// <returns></returns>
        private bool IsSocketConnected()
        {
            try
            {
                // Socket.Connected reflects only the last socket operation, so the live check also
                // sends data.
                if (_socket.Connected == false)
                {
                    return false;
                }
                else
                {
                    // Two zero bytes go to the device on every check, and any send error counts as
                    // disconnected.
                    byte[] sendBuffer = { 0 };
                    _socket.Send(sendBuffer);
                    _socket.Send(sendBuffer);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Connect to the BRIRARIA clock.
        /// </summary>
        public override void Connect()
        {
            try
            {
                //در مورد اولین استفاده از سوکت و یا عدم برقراری ارتباط با ساعت این موارد مورد بررسی قرار می گیرد
                if (_socket == null || !IsSocketConnected())
                {
                    // Runs on first use or when the probe fails; otherwise the current socket is
                    // kept.
                    CreateAndConnectSocket();
                }

                //در مورد نحوه اتصال، با استفاده از تیپو
                if (IsProtected && NetworkModuleType == NetworkModuleType.Tibbo)
                {
                    //اتصال به تیپو
                    if (!TibboDS.Login(this, Password))
                    {
                        // A failed login releases this connection before the exception is thrown.
                        Disconnect();
                        throw new TibboDSLoginException();
                    }
                    else
                    {
                        //فراخوانی لاگ اوت
                        TibboDS.Logout(this);
                    }
                }

                Logger.Log("Debug", TraceEventType.Information, 1, "TCPIPConnection Connected Successfully");
            }
            #region Specific Expection Handling
            catch (SocketException ex)
            {
                // Each listed exception type is logged and rethrown to the caller.
                Logger.Log("Debug", TraceEventType.Information, 1, "TCPIPConnection Connection Faild ,Connect method:" + Environment.NewLine + ex);
                throw;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "TCPIPConnection Connection Faild ,Connect method:" + Environment.NewLine + ex);
                throw;
            }
            catch (ArgumentException ex)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "TCPIPConnection Connection Faild ,Connect method:" + Environment.NewLine + ex);
                throw;
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "TCPIPConnection Connection Faild ,Connect method:" + Environment.NewLine + ex);
                throw;
            }
            catch (InvalidOperationException ex)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "TCPIPConnection Connection Faild ,Connect method:" + Environment.NewLine + ex);
                throw;
            }
            catch (TibboDSLoginException ex)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "TCPIPConnection Connection Faild ,TibboDS Login:" + Environment.NewLine + ex);
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception, such as the one from a null socket after a failed
                // connection, is only logged. Connect then returns normally, so callers must check
                // Connected.
                Logger.Log("Debug", TraceEventType.Information, 1, "TCPIPConnection Connection Faild ,Connect method:" + Environment.NewLine + ex);
            }
            #endregion
        }

        /// <summary>
        /// Disconnect from the BRIRARIA clock.
        /// </summary>
        public override void Disconnect()
        {
            if (_portData != null)
            {
                // Removing this object first lets the count reach zero when it was the last user.
                _portData.RemoveActiveConnections(this);
                lock (SocketsListLock)
                {
                    // The check runs under the list lock, so no other object can look the entry up
                    // while its socket is being closed.
                    if (_portData.ActiveConnectionsCount == 0)
                    {
                        _socket.Close();
                        SocketsList.Remove(_portData);
                        _portData = null;
                    }
                }
            }

            // This object drops its socket reference even when others keep the shared socket open.
            _socket = null;
        }

        public override bool Connected
        {
            get
            {
                // Reports the socket's last known state without probing it; Connect is what tests
                // the link.
                return _socket != null && _socket.Connected;
            }
        }

        public override int RetryCount
        {
            get
            {
                // Fixed at three; WaitForTibboDsToBeReady uses it as its number of rounds.
                return 3;
            }
        }

        protected override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                // Example: 1100 bytes go out as 512, 512 and 76 bytes, with 20 ms pauses between
                // sends. Exactly 1024 bytes sends two full chunks, pauses, and then a zero-length
                // send ends the loop.
                if (count < MaxPacketSize)
                {
                    _socket.Send(buffer, offset, count, SocketFlags.None);
                }
                else
                {
                    int totalSend = 0;
                    while (true)
                    {
                        if (totalSend + MaxPacketSize <= count)
                        {
                            _socket.Send(buffer, offset + totalSend, MaxPacketSize, SocketFlags.None);
                            totalSend += MaxPacketSize;
                        }
                        else
                        {
                            _socket.Send(buffer, offset + totalSend, count - totalSend, SocketFlags.None);
                            break;
                        }

                        System.Threading.Thread.Sleep(20);
                    }
                }

                Logger.Log("Debug", TraceEventType.Information, 1, "Successfully write data in TCPIPConnection class, Write method");
            }
            #region Specific Expection Handling
            catch (SocketException ex)
            {
                // Every failure is logged and rethrown.
                Logger.Log("Debug", TraceEventType.Information, 1, "Exception Generated in TCPIPConnection class, Write method: " + Environment.NewLine + ex.Message);
                throw;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "Exception Generated in TCPIPConnection class, Write method: " + Environment.NewLine + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "Exception Generated in TCPIPConnection class, Write method: " + Environment.NewLine + ex.Message);
                throw;
            }
            #endregion
        }

        protected override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // Returns 0 at once when nothing has arrived, so callers must poll; Receive may
                // fill fewer than count bytes.
                if (_socket.Available > 0)
                {
                    int readCount = _socket.Receive(buffer, offset, count, SocketFlags.None);
                    Logger.Log("Debug", TraceEventType.Information, 1, "Successfully read data in TCPIPConnection class, read method");
                    return readCount;
                }
            }
            #region Specific Expection Handling
            catch (SocketException ex)
            {
                Logger.Log("Error", TraceEventType.Information, 1, "Exception generated in TCPIPConnection class, Read method :" + Environment.NewLine + ex.Message);
                throw;
            }
            catch (ObjectDisposedException ex)
            {
                Logger.Log("Error", TraceEventType.Information, 1, "Exception generated in TCPIPConnection class, Read method :" + Environment.NewLine + ex.Message);
                throw;
            }
            catch (System.Security.SecurityException ex)
            {
                Logger.Log("Error", TraceEventType.Information, 1, "Exception generated in TCPIPConnection class, Read method :" + Environment.NewLine + ex.Message);
                throw;
            }
            #endregion
            // Reached only when no data was waiting.
            return 0;
        }

        public override int BaudRate
        {
            get
            {
                // Only Tibbo modules report a baud rate; every other module type reads 0.
                if (NetworkModuleType == NetworkModuleType.Tibbo)
                {
                    // The rate is queried once and then cached. A failed connect or login, or an
                    // unrecognized mode, leaves 0, so the next read queries again.
                    if (_baudRate == 0)
                    {
                        // A separate TibboDS object connects to the module's IP for the query.
                        var tibboDS = new TibboDS(string.Empty);
                        if (tibboDS.Connect(IP) && tibboDS.Login(Password))
                        {
                            switch (tibboDS.GetBaudrate())
                            {
                                case BaudrateMode.B115200:
                                    _baudRate = 115200;
                                    break;
                                case BaudrateMode.B57600:
                                    _baudRate = 57600;
                                    break;
                                case BaudrateMode.B38400:
                                    _baudRate = 38400;
                                    break;
                                case BaudrateMode.B19200:
                                    _baudRate = 19200;
                                    break;
                                case BaudrateMode.B9600:
                                    _baudRate = 9600;
                                    break;
                                default:
                                    break;
                            }

                            tibboDS.Logout();
                        }
                    }

                    return _baudRate;
                }

                return 0;
            }
            set
            {
                // Rounds down to a supported rate: 50000 becomes 38400, anything under 19200
                // becomes 9600, and anything over 115200 becomes 115200.
                int tempBaudRate = value;
                if (tempBaudRate >= 115200)
                {
                    tempBaudRate = 115200;
                }
                else if (tempBaudRate >= 57600)
                {
                    tempBaudRate = 57600;
                }
                else if (tempBaudRate >= 38400)
                {
                    tempBaudRate = 38400;
                }
                else if (tempBaudRate >= 19200)
                {
                    tempBaudRate = 19200;
                }
                else
                {
                    tempBaudRate = 9600;
                }

                // در مورد در دسترس بودن تجهیز تیپو
                if (NetworkModuleType == NetworkModuleType.Tibbo)
                {
                    // Only Tibbo modules apply the rounded rate; for other module types the set
                    // has no effect.
                    SetTibboDsBaudRate(tempBaudRate);
                }
            }
        }

        private void SetTibboDsBaudRate(int newBaudrate)
        {
            // Drops this connection's use of the shared socket first; the socket is closed only if
            // no other object still uses it.
            Disconnect();

            var tibboDS = new TibboDS(string.Empty);
            // If connecting or logging in fails, nothing is sent, the cached rate stays and no
            // reset happens.
            if (tibboDS.Connect(IP) && tibboDS.Login(Password))
            {
                switch (newBaudrate)
                {
                    case 115200:
                        // Each rate is sent once more if the first attempt returns false. The
                        // second result is not checked, and _baudRate is updated either way.
                        if (!tibboDS.SetBaudrate(BaudrateMode.B115200))
                        {
                            tibboDS.SetBaudrate(BaudrateMode.B115200);
                        }

                        break;
                    case 57600:
                        if (!tibboDS.SetBaudrate(BaudrateMode.B57600))
                        {
                            tibboDS.SetBaudrate(BaudrateMode.B57600);
                        }

                        break;
                    case 38400:
                        if (!tibboDS.SetBaudrate(BaudrateMode.B38400))
                        {
                            tibboDS.SetBaudrate(BaudrateMode.B38400);
                        }

                        break;
                    case 19200:
                        if (!tibboDS.SetBaudrate(BaudrateMode.B19200))
                        {
                            tibboDS.SetBaudrate(BaudrateMode.B19200);
                        }

                        break;
                    case 9600:
                        if (!tibboDS.SetBaudrate(BaudrateMode.B9600))
                        {
                            tibboDS.SetBaudrate(BaudrateMode.B9600);
                        }

                        break;
                    // Not reached from the setter, which passes only supported rates.
                    default:
                        break;
                }

                _baudRate = newBaudrate;

                //فراخوانی ریست در مورد اعمال نرخ بادریت جدید
                tibboDS.Reset();

                //برای آن که تجهیز تیپو آماده به کار شود
                WaitForTibboDsToBeReady();
            }
        }

        /// <summary>
        /// در مورد تعویض نرخ بادریت، دستگاه تیپو نیازمند وقفه زمانی است
        /// </summary>
        /// <returns></returns>
        private bool WaitForTibboDsToBeReady()
        {
            var tibboDS = new TibboDS(string.Empty);

            bool isOk = false;
            // Runs up to RetryCount rounds, each polling Connect every 50 ms for ReadTimeout ms,
            // and an exception from Connect counts as not ready. With the defaults that is three
            // rounds of 3000 ms.
            for (int i = 0; i < RetryCount; i++)
            {
                int startTime = Environment.TickCount;
                while (true)
                {
                    try
                    {
                        isOk = tibboDS.Connect(IP);
                        if (isOk) break;
                    }
                    catch
                    {
                    }

                    bool timeIsOver = false;
                    int endTime = Environment.TickCount;
                    // Environment.TickCount wraps from int.MaxValue to int.MinValue, and the
                    // unchecked difference still gives the elapsed time. For example, a start of
                    // int.MaxValue - 100 and an end of int.MinValue + 99 give 200. Equal ticks
                    // count as no time passed.
                    if (endTime > startTime)
                    {
                        timeIsOver = ((endTime - startTime) >= ReadTimeout);
                    }
                    else if (endTime < startTime)
                    {
                        timeIsOver = unchecked(endTime - startTime) >= ReadTimeout;
                    }

                    if (timeIsOver)
                    {
                        break;
                    }

                    Thread.Sleep(50);
                }

                if (isOk)
                {
                    break;
                }
            }

            return isOk;
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        /// <returns></returns>
        public override bool Initialize()
        {
            // Nothing to set up here, since the socket work happens in Connect, so this reports
            // success.
            return true;
        }

        /// <summary>
        /// Finalize.
        /// </summary>
        /// <returns></returns>
        public override bool FinalizeConnection()
        {
            // Nothing to release here; Disconnect closes the socket.
            return true;
        }

    }
}
