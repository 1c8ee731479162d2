/*
 * Serial-port transport for RS232/RS485 devices in which several connection objects can share one
 * physical COM port. A static list maps each port name to a PortData. Connect reuses an entry or
 * opens a new SerialPort, registers itself, and takes the shared lock objects and initialized
 * flag. Disconnect deregisters and closes the port only when no connection is left. Write splits
 * large buffers into 512-byte pieces, and Read turns every failure into a zero count.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO.Ports;
using System.Collections.Generic;

namespace TorleTor
{
    /// <summary>
    /// Performs connection with RS232/RS485 devices
    /// </summary>
    public class SerialConnection : Connection
    {
        #region Fields

        /// <summary>
        /// Process-wide registry of open ports keyed by PortData.Data, the "COM" + number name;
        /// every lookup, addition and removal holds _serialPortsListLock.
        /// </summary>
        private static Object _serialPortsListLock = new Object();
        private static List<PortData> _serialPortsList = new List<PortData>();

        /// <summary>
        /// Writes of this many bytes or more are sent in chunks of this size.
        /// </summary>
        private const int MaxPacketSize = 512;
        #endregion

        #region Properties

        protected SerialPort _serialPort;

        private int _portNumber;
        /// <summary>
        /// Port number of connection
        /// </summary>
        public int PortNumber
        {
            get { return _portNumber; }
            set { _portNumber = value; }
        }

        private int _baudRate;
        /// <summary>
        /// BaudRate For serial connection communication
        /// </summary>
        public override int BaudRate
        {
            get { return _baudRate; }
            set
            {
                // Only a real change disconnects, so the new rate is applied on the next Connect.
                // Errors from Disconnect are swallowed, so the setter never throws.
                if (_baudRate != value)
                {
                    _baudRate = value;
                    try
                    {
                        Disconnect();
                    }
                    catch { }
                }
            }
        }

        private Parity _parity;
        /// <summary>
        /// Parity
        /// </summary>
        public Parity Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }

        #endregion

        #region Private Method
        /// <summary>
        /// Linear search by port name; returns null when no connection has opened that port yet.
        /// </summary>
        private PortData GetFromActiveSerialPortsList(String portName)
        {
            lock (_serialPortsListLock)
            {
                PortData data = null;
                for (int i = 0; i < _serialPortsList.Count; i++)
                {
                    if (_serialPortsList[i].Data == portName)
                    {
                        data = _serialPortsList[i];
                        break;
                    }
                }
                return data;
            }
        }

        /// <summary>
        /// Updates the flag stored in the shared entry, which later connections copy when they
        /// connect; an unknown name does nothing.
        /// </summary>
        protected void SetInitializedStateInActiveSerialPortsList(String portName, bool initializedState)
        {
            lock (_serialPortsListLock)
            {
                for (int i = 0; i < _serialPortsList.Count; i++)
                {
                    if (_serialPortsList[i].Data == portName)
                    {
                        _serialPortsList[i].Initialized = initializedState;
                        break;
                    }
                }
            }
        }

        private void CreateAndOpenSerialPort()
        {
            string portName = "COM" + PortNumber;
            PortData data = GetFromActiveSerialPortsList(portName);
            if (data == null)
            {
                _serialPort = new SerialPort();

                _serialPort.PortName = "COM" + PortNumber.ToString();
                _serialPort.StopBits = StopBits.One;
                _serialPort.Handshake = Handshake.None;
                _serialPort.DataBits = 8;
                _serialPort.RtsEnable = true;
                _serialPort.DtrEnable = true;

                _serialPort.BaudRate = BaudRate;
                _serialPort.Parity = Parity;
                // The port's own read timeout is 1 ms, so Read returns promptly and reports 0 on
                // timeout. The ReadTimeout property is not passed to the port here.
                _serialPort.ReadTimeout = 1;
                _serialPort.WriteTimeout = WriteTimeout;
                _serialPort.ReadBufferSize = ReadBufferSize;
                _serialPort.WriteBufferSize = WriteBufferSize;

                _serialPort.Open();

                // New entries start with fresh lock objects and Initialized false.
                data = new PortData(new Object(), new Object(), new Object(), _serialPort, portName, false);

                lock (_serialPortsListLock)
                {
                    _serialPortsList.Add(data);
                }
            }
            else
            {
                // Reusing an open port applies this connection's baud rate, parity and write
                // timeout to it, which changes them for every connection sharing the port.
                _serialPort = (SerialPort)data.Port;
                _serialPort.BaudRate = BaudRate;
                _serialPort.Parity = Parity;
                _serialPort.WriteTimeout = WriteTimeout;
            }

            _portData = data;

            // This registration keeps Disconnect from closing the port while another connection
            // still uses it.
            _portData.AddActiveConnections(this);

            // Taking the shared objects means code locking on these fields excludes every
            // connection on the same COM port, not just this one.
            _sendCommandLock = data.SendCommandLock;
            _getResultLock = data.GetResultLock;
            _sendCommandAndGetResultLock = data.SendCommandAndGetResultLock;

            // A reused port brings over the initialized state recorded in the shared entry.
            Initialized = data.Initialized;
        }
        #endregion

        #region Constractors
       /// <summary>
        /// Construct a serial connection with default values
        /// </summary>
        public SerialConnection()
        {
            ReadTimeout = 3000; // 3 sec
            WriteTimeout = 1000;// 1 sec

            // Other defaults are COM1, 9600 baud and no parity.
            _portNumber = 1;
            _baudRate = 9600;
            _parity = Parity.None;
        }

        /// <summary>
        /// Construct a Serial connection with property values
        /// </summary>
        /// <param name="portNumber">Connection port</param>
        /// <param name="baudRate">"Rate of transmission (Baud rate), which in a serial connection defines the number of bytes per second</param>
        /// <param name="readTimeOut">Time Out for reading</param>
        /// <param name="writeTimeOut">Time Out for writeing</param>
        public SerialConnection(int portNumber, int baudRate, Parity parity, int readTimeOut, int writeTimeOut)
        {
            // Fields are set directly, so the BaudRate setter's disconnect does not run during
            // construction.
            ReadTimeout = readTimeOut;
            WriteTimeout = writeTimeOut;

            _portNumber = portNumber;
            _baudRate = baudRate;
            _parity = parity;
            Log("Debug", TraceEventType.Information,
                       1, "Create serial connention with this properties in SerialConnection class constructor: " + Environment.NewLine + "Port Name: " + _portNumber + Environment.NewLine + "BaudRate: " + _baudRate + Environment.NewLine + "Parity: " + _parity + Environment.NewLine + "ReadTimeout: " + ReadTimeout + Environment.NewLine + "WriteTimeout: " + WriteTimeout + Environment.NewLine);
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Connect to target Connection system
        /// </summary>
        public override void Connect()
        {
            try
            {
                // A null port means this object has not connected or has disconnected, so it goes
                // through the shared registry; a port that exists but is closed is reopened
                // instead.
                if (_serialPort == null)
                {
                    CreateAndOpenSerialPort();
                }

                if (_serialPort != null && !_serialPort.IsOpen)
                {
                    _serialPort.Open();
                }
                Log("Debug", TraceEventType.Information, 1, "Connection is Connected, in SerialConnection class,Connect method");
            }
            catch (System.IO.IOException ex)
            {
                // Every failure is logged and rethrown unchanged; the three catch clauses differ
                // only in the exception type they match.
                Log("Error", TraceEventType.Information, 1,
                           "Exception during openning connection in SerialConnection class,Connect method:" +
                           Environment.NewLine + ex.Message);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                Log("Error", TraceEventType.Information, 1,
                           "Exception during openning connection in SerialConnection class,Connect method:" +
                           Environment.NewLine + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Log("Error", TraceEventType.Information, 1,
                           "Exception during openning connection in SerialConnection class,Connect method:" +
                           Environment.NewLine + ex.Message);
                throw;
            }

        }

        /// <summary>
        /// Disconnect from Connection system
        /// </summary>
        public override void Disconnect()
        {
            // Deregisters first, then closes and forgets the port only if this was the last user.
            // When other users remain, _portData keeps pointing at the shared entry.
            if (_portData != null)
            {
                _portData.RemoveActiveConnections(this);

                lock (_serialPortsListLock)
                {
                    if (_portData.ActiveConnectionsCount == 0)
                    {
                        _serialPort.Close();
                        _serialPortsList.Remove(_portData);
                        _portData = null;
                    }
                }
            }
            // Cleared in every case, so Connected reports false and the next Connect goes back
            // through CreateAndOpenSerialPort.
            _serialPort = null;
        }

        /// <summary>
        /// Is Connected to Connection?
        /// </summary>
        public override bool Connected
        {
            get
            {
                if (_serialPort == null) return false;
                return _serialPort.IsOpen;
            }
        }

        /// <summary>
        /// How many times must retry connection
        /// </summary>
        public override int RetryCount
        {
            get
            {
                return 5;
            }
        }

        /// <summary>
        /// Send Data To Connection System
        /// </summary>
        protected override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                // Example: 1200 bytes go out as 512 at offset 0, 512 at 512, then 176 at 1024,
                // with a 5 ms pause after each full chunk. Exactly 512 bytes sends one full chunk
                // followed by a zero-length write.
                if (count < MaxPacketSize)
                {
                    _serialPort.Write(buffer, offset, count);
                }
                else
                {
                    int index = 0;
                    while (true)
                    {
                        if (index + MaxPacketSize <= count)
                        {
                            _serialPort.Write(buffer, offset + index, MaxPacketSize);
                            index += MaxPacketSize;
                        }
                        else
                        {
                            _serialPort.Write(buffer, offset + index, count - index);
                            break;
                        }

                        Thread.Sleep(5);
                    }
                }
                Log("Debug", TraceEventType.Information, 1, "Successfully write data in SerialConnection class, Write method");

            }
            catch (TimeoutException ex)
            {
                // Only a timeout is logged before rethrowing; other exceptions propagate without a
                // log entry.
                Log("Debug", TraceEventType.Information,
                          1, "Exception Generated in SerialConnection class, Write method: " +
                           Environment.NewLine + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Receive Data From Connection System
        /// </summary>
        /// <returns>count of returned bytes</returns>
        protected override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // Any exception, timeout or otherwise, is logged and turned into a count of 0, so
                // callers see a failure the same way as no data.
                int retValue = _serialPort.Read(buffer, offset, count);

                Log("Debug", TraceEventType.Information, 1, "Successfully read data in SerialConnection class, Read method");
                return retValue;
            }
            catch (TimeoutException ex)
            {
                
                Log("Debug", TraceEventType.Information,
                          1, "Exception Generated in SerialConnection class, Read method: " +
                           Environment.NewLine + ex.Message);
                return 0;
            }
            catch (Exception ex)
            {
               Log("Debug", TraceEventType.Information,
                       1, "Exception Generated in SerialConnection class, Read method" +
                       Environment.NewLine + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Initialize and FinalizeConnection do nothing and report success.
        /// </summary>
        public override bool Initialize()
        {
            return true;
        }

        public override bool FinalizeConnection()
        {
            return true;
        }
        #endregion
    }
}
