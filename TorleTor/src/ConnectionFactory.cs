using System;
using System.Diagnostics;
using System.IO.Ports;

namespace TorleTor
{
    /// <summary>
    /// Static class of connections
    /// </summary>
    public static class ConnectionFactory
    {
        #region Creation Serial
        /// <summary>
        /// Creates serial connection
        /// </summary>
        /// <param name="portNumber">Port number</param>
        /// <param name="baudRate">Rate of transmission (Baud rate), which in a serial connection defines the number of bytes per second</param>
        /// <param name="parity">Used for Error checking</param>
        /// <returns>Serial connection instance</returns>
        public static Connection CreateSerialConnection(int portNumber, int baudRate, Parity parity)
        {
            return CreateSerialConnection(portNumber, baudRate, parity, 10000, 2000, 0);
        }

        /// <summary>
        /// Creates serial connection
        /// </summary>
        /// <param name="portNumber">Port number</param>
        /// <param name="baudRate">Rate of transmission (Baud rate), which in a serial connection defines the number of bytes per second</param>
        /// <param name="parity">Used for Error checking</param>
        /// <param name="readTimeOut">Time Out for reading</param>
        /// <param name="writeTimeOut">Time Out for writeing</param>
        /// <returns>Serial connection instance</returns>
        public static Connection CreateSerialConnection(int portNumber, int baudRate, Parity parity,
                                                        int readTimeOut, int writeTimeOut, int waitBeforeRead)
        {
            SerialConnection connection = new SerialConnection(portNumber,baudRate,parity,readTimeOut,writeTimeOut);
            connection.WaitBeforeRead = waitBeforeRead;
            Logger.Log("Debug", TraceEventType.Information,
                                    1, "WaitBeforRead set to: " + 
                                    waitBeforeRead);

            return connection;
        }
        #endregion

        #region Creation Modem
        /// <summary>
        /// Create Modem Connection
        /// </summary>
        /// <param name="portNumber">Serial port number</param>
        /// <param name="baudRate">Rate of transmission (Baud rate), which in a serial connection defines the number of bytes per second</param>
        /// <param name="parity">Used for Error checking</param>
        public static Connection CreateModemConnection(int portNumber, int baudRate, Parity parity, 
                                                       string telephoneNumber, bool isPulseDialing)
        {
            return CreateModemConnection(portNumber, baudRate, parity, 10000, 2000, 50, telephoneNumber, isPulseDialing);
        }

        /// <param name="baudRate">Rate of transmission (Baud rate), which in a serial connection defines the number of bytes per second</param>
        /// <param name="parity">Used for Error checking</param>
        /// <param name="readTimeOut">Time Out for reading</param>
        /// <param name="writeTimeOut">Time Out for writeing</param>
        /// <param name="waitBeforeRead">The read Mode</param>
        public static Connection CreateModemConnection(int portNumber, int baudRate, Parity parity,
                                              int readTimeOut, int writeTimeOut, int waitBeforeRead,
                                              string telephoneNumber, bool isPulseDialing)
        {
            ModemConnection connection = new ModemConnection(portNumber, baudRate, parity, readTimeOut, writeTimeOut);
            connection.WaitBeforeRead = waitBeforeRead;
            connection.TelephoneNumber = telephoneNumber;
            connection.IsPulseDialing = isPulseDialing;
            
            Logger.Log("Debug", TraceEventType.Information,
                                   1, "WaitBeforRead set to: " +
                                   waitBeforeRead + Environment.NewLine +
                                   "TelephoneNumber set to: " +
                                   telephoneNumber + Environment.NewLine +
                                   "IsPulseDialing Read set to: " +
                                   isPulseDialing);

            return connection;
        }

        #endregion

        #region Creation TCP/IP
        /// <summary>
        /// Create TCP/IP Connection
        /// </summary>
        public static Connection CreateTCPIPConnection(string ip, int port)
        {
            return CreateTCPIPConnection(ip, port, 0, 10000, 2000);
        }

        public static Connection CreateTCPIPConnection(string ip, int port,
                                              int waitBeforeRead, int readTimeOut, int writeTimeOut)
        {
            return CreateTCPIPConnection(ip, port, waitBeforeRead,readTimeOut, writeTimeOut, false, string.Empty, string.Empty, NetworkModuleType.Tibbo);
        }

        public static Connection CreateTCPIPConnection(string ip, int port,
                                               int waitBeforeRead, int readTimeOut, int writeTimeOut,
                                               bool isProtected, string login, string password, NetworkModuleType moduleType)
        {
            TCPIPConnection connection = new TCPIPConnection(ip, port, readTimeOut, writeTimeOut);
            connection.WaitBeforeRead = waitBeforeRead;
            connection.IsProtected = isProtected;
            connection.Login = login;
            connection.Password = password;
            connection.NetworkModuleType = moduleType;

            Logger.Log("Debug", TraceEventType.Information,
                                    1, "WaitBeforRead set to: " +
                                    waitBeforeRead + Environment.NewLine +"IP set to: " +
                                    ip + Environment.NewLine + "Port Read set to: "+
                                    port);
            return connection;
        }
        #endregion

        #region Creation Connection
        public static Connection CreateConnection(Connection connection)
        {
            if (connection is SerialConnection)
            {
                SerialConnection connectionTemp = (SerialConnection)connection;
                return CreateSerialConnection(connectionTemp.PortNumber, connectionTemp.BaudRate, connectionTemp.Parity, connectionTemp.ReadTimeout,
                    connectionTemp.WriteTimeout, connectionTemp.WaitBeforeRead);
            }
            if (connection is ModemConnection)
            {
                ModemConnection connectionTemp = (ModemConnection)connection;
                return CreateModemConnection(connectionTemp.PortNumber, connectionTemp.BaudRate, connectionTemp.Parity, connectionTemp.ReadTimeout,
                    connectionTemp.WriteTimeout, connectionTemp.WaitBeforeRead, connectionTemp.TelephoneNumber, connectionTemp.IsPulseDialing);
            }
            if (connection is TCPIPConnection)
            {
                TCPIPConnection connectionTemp = (TCPIPConnection)connection;
                return CreateTCPIPConnection(connectionTemp.IP, connectionTemp.Port,
                    connectionTemp.WaitBeforeRead, connectionTemp.ReadTimeout, connectionTemp.WriteTimeout, connectionTemp.IsProtected,
                    connectionTemp.Login, connectionTemp.Password, connectionTemp.NetworkModuleType);
            }
            return null;
        }
        #endregion
    }
}
